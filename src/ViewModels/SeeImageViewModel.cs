/*
 * Backs a page that shows one image and can delete it. The constructor picks a rotation by
 * platform, records whether the page was opened for upload, and sets the delete icon, whose name
 * later doubles as the switch that enables deletion. DeleteImage asks for confirmation and removes
 * either a general image or a sample image through DataService, then pops the page and has
 * MainViewModel's EditAssessment rebuild its carousel. A sample image that already carries an
 * evaluation is deleted through a popup instead, whose accept and cancel commands are exposed here
 * and reuse the path DeleteImage stored in _imgSourceFull.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using MiroLix.Views;
using MiroLix.Helpers;
using MiroLix.Views.ForModals;
using OxyPlot;
using Mopups.Services;
using System.Linq;

namespace MiroLix.ViewModels
{
    public class SeeImageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared DataService instance, taken in the constructor and used for every lookup and
        /// delete below.
        /// </summary>
        private DataService dataService;

        private ApiService apiService;
        

        #region Events

        /// <summary>
        /// The property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Assigned near the end of the constructor, so it remains null if an earlier step there
        /// throws.
        /// </summary>
        public ICommand DeleteImageCommand { get; }
        /// <summary>
        /// Bound to the back action; it pops the current page without animation.
        /// </summary>
        public ICommand commBack { get; }


       
        #endregion

        #region Atributtes

        string _imageSource;
        string _degreesImage;
        public string ImageSource
        {
            get { return _imageSource; }
            set
            {
                if (_imageSource != value)
                {
                    _imageSource = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ImageSource)));
                }
            }
        }

       
        public string DegreesImage
        {
            get { return _degreesImage; }
            set
            {
                if (_degreesImage != value)
                {
                    _degreesImage = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DegreesImage)));
                }
            }
        }


        private int _rotation;
        /// <summary>
        /// Set once by the constructor: 90 on Android when the page is not for upload, otherwise 0.
        /// </summary>
        public int Rotation
        {
            get { return _rotation; }
            set
            {
                if (_rotation != value)
                {
                    _rotation = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Rotation)));
                }
            }
        }

        bool _isUpload;
        /// <summary>
        /// Holds the inverse of the constructor's forUpload flag, so it is true when the page is
        /// only for viewing.
        /// </summary>
        public bool IsUpload
        {
            get { return _isUpload; }
            set
            {
                if (_isUpload != value)
                {
                    _isUpload = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpload)));
                }
            }
        }


        private bool _deleteEvaluationCheked;

        /// <summary>
        /// Raises PropertyChanged on every set, even when unchanged; its value is passed to
        /// DeleteImageSampleWithData when the popup is accepted.
        /// </summary>
        public bool DeleteEvaluationCheked
        {
            get => _deleteEvaluationCheked;
            set
            {
                _deleteEvaluationCheked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DeleteEvaluationCheked)));
            }
        }

        private string _srcIconDelete;

        /// <summary>
        /// Besides choosing the icon, the value acts as a mode flag: DeleteImage does nothing when
        /// it is empty or contains ic_fullscreen. PropertyChanged is raised on every set.
        /// </summary>
        public string SrcIconDelete
        {
            get { return _srcIconDelete; }
            set
            {
                if (_srcIconDelete != value)
                {
                    _srcIconDelete = value;

                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SrcIconDelete)));
            }
        }

        private Command _deleteSampleImageWithDataAcceptCommand;
        /// <summary>
        /// Created on first access and reused afterwards, so bindings always get the same Command
        /// instance.
        /// </summary>
        public ICommand DeleteSampleImageWithDataAcceptCommand
        {
            get
            {
                if (_deleteSampleImageWithDataAcceptCommand == null)
                {
                    _deleteSampleImageWithDataAcceptCommand = new Command(DeleteSampleImageWithDataAcceptCommandExecute);
                }

                return _deleteSampleImageWithDataAcceptCommand;
            }
        }

        private Command _deleteSampleImageWithDataCancelCommand;
        /// <summary>
        /// Cancel only closes the popup; nothing is deleted.
        /// </summary>
        public ICommand DeleteSampleImageWithDataCancelCommand
        {
            get
            {
                if (_deleteSampleImageWithDataCancelCommand == null)
                {
                    _deleteSampleImageWithDataCancelCommand = new Command(DeleteSampleImageWithDataCancelCommandExecute);
                }

                return _deleteSampleImageWithDataCancelCommand;
            }
        }

        /// <summary>
        /// Path handed to DataService; written by DeleteImage and read later by the popup's accept
        /// command, so that command depends on DeleteImage running first.
        /// </summary>
        string _imgSourceFull;
        private readonly ICustomPlatformService _platformService;
        #endregion

        #region Constructors
        /// <summary>
        /// Any exception during setup is shown as an alert instead of propagating, leaving the
        /// instance partly initialised.
        /// </summary>
        public SeeImageViewModel(string imgSource, bool forUpload,string varDegreesImage, bool isFromGallery = false)
        {
            try
            {

                _platformService = ServiceHelper.GetService<ICustomPlatformService>();
                var rotation =_platformService.GetSampleImagePhotoRotationToApply(imgSource);

                // Example: on Android with forUpload false the rotation becomes 90; with forUpload
                // true, or on any other platform, it is 0.
                if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                {
                    if (forUpload)
                    { 
                        rotation = 0;
                    }
                    else
                    {
                        rotation = 90;
                    }
                }
                else
                {
                    rotation = 0;
                }
                
                Rotation = rotation;
                IsUpload = !forUpload;
                ImageSource = imgSource;
                DegreesImage = varDegreesImage;
                apiService = new ApiService();
                dataService = DataService.Instance;
                // The icon name chosen here decides whether DeleteImage proceeds: delete.png
                // enables it, ic_fullscreen.png makes it return at once.
                if (forUpload)
                {
                    SrcIconDelete = "delete.png";
                }
                else
                {
                    SrcIconDelete = "ic_fullscreen.png";
                }

                DeleteImageCommand = new Command(DeleteImage);
                commBack = new Command(goBack);
            }
            catch (Exception e)
            {
                Application.Current.MainPage.DisplayAlert("Error", e.Message, "Accept");
            }
        }
        #endregion

        #region Commands
        public async void goBack()
        {
            await Application.Current.MainPage.Navigation.PopAsync(false);
        }

        /// <summary>
        /// Metodo que borra la imagen seleccionada
        /// </summary>
        public async void DeleteImage()
        {
            try
            {
                // Covers the view-only mode set by the constructor, where the button shows the
                // fullscreen icon instead of delete.
                if (SrcIconDelete == "" || SrcIconDelete.Contains("ic_fullscreen"))
                {
                    return;
                }
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                // General images skip the evaluation check and go straight to a confirmation
                // dialog.
                if (mainViewModel.EditAssessment.IsGeneralImage)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Delete  image", "Are you sure you want to delete this image?", "Yes", "No");
                    if (answer)
                    {

                        _imgSourceFull = ImageSource;
                        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                        {
                            // On Android the low/AF_ segment of the path is reduced to AF_ before
                            // deletion; for example .../low/AF_x.jpg becomes .../AF_x.jpg.
                            _imgSourceFull = ImageSource.Replace("low/AF_", "AF_");
                        }
                        await dataService.DeleteImageGeneral(_imgSourceFull, true);
                        await Application.Current.MainPage.Navigation.PopAsync(false);
                        // The carousel is rebuilt only after the page is popped, so the assessment
                        // view reflects the removal.
                        mainViewModel.EditAssessment.AddDataCarosuel();
                    }
                }
                else
                {
                    _imgSourceFull = ImageSource;
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        _imgSourceFull = ImageSource.Replace("low/AF_", "AF_");
                    }
                    // Decides the route: images with an evaluation go through the popup, others
                    // through a simple Yes/No dialog.
                    var existsEvaluationOnImage = await dataService.ImageSampleHasEvaluation(_imgSourceFull);

                    if (existsEvaluationOnImage)
                    {
                        // Deletion then continues in
                        // DeleteSampleImageWithDataAcceptCommandExecute, which uses the
                        // _imgSourceFull set just above.
                        MopupService.Instance.PushAsync(new PopupDeleteSampleImageWithData(), true);
                    }
                    else
                    {
                        var answer =
                            await Application.Current.MainPage.DisplayAlert("Delete Sample image", "Are you sure you want to delete this sample image?", "Yes",
                                "No");

                        if (answer)
                        {
                            await dataService.DeleteImageSample(_imgSourceFull, true);
                            await Application.Current.MainPage.Navigation.PopAsync(false);
                            mainViewModel.EditAssessment.AddDataCarosuel();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "Accept");
            }
        }

        /// <summary>
        /// Runs when the popup is accepted: closes the popup first, deletes the sample image
        /// together with its data, with DeleteEvaluationCheked as the second argument, then pops
        /// the page and refreshes the carousel. An error at any step shows an alert.
        /// </summary>
        private async void DeleteSampleImageWithDataAcceptCommandExecute()
        {
            try
            {
                await TryPopAsyncMopupService();

                MainViewModel mainViewModel = MainViewModel.GetInstance();
                await dataService.DeleteImageSampleWithData(_imgSourceFull, DeleteEvaluationCheked);
                await Application.Current.MainPage.Navigation.PopAsync(false);
                mainViewModel.EditAssessment.AddDataCarosuel();
            }
            catch (Exception e)
            {
                await Application.Current.MainPage.DisplayAlert("Error", e.Message, "Accept");
            }
        }

        private async void DeleteSampleImageWithDataCancelCommandExecute()
        {
            await TryPopAsyncMopupService();
        }

        /// <summary>
        /// Pops the top popup only when the stack is not empty, so calling it with no popup open
        /// does nothing.
        /// </summary>
        private async Task TryPopAsyncMopupService()
        {
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync(true);
            }
        }
        #endregion

    }
}
