/*
 * Backs a page that plays one video and, when opened for upload, lets the user delete it. The
 * constructor stores the source and sets the delete icon to delete.png or an empty string;
 * DeleteVideo treats the empty string as view-only mode. After a confirmed delete it removes the
 * matching sample image record and the video through DataService, pops the page and asks
 * MainViewModel's EditAssessment to rebuild its carousel.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using MiroLix.Common.Services;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
namespace MiroLix.ViewModels
{
    public class SeeVideoViewModel : INotifyPropertyChanged
    {
        private DataService dataService;

        private ApiService apiService;

        #region Events

        /// <summary>
        /// The property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        public ICommand DeleteVideoCommand { get; }
        public ICommand PlayStopCommand { get; }
        public ICommand commBack { get; }



        #endregion

        #region Atributtes

        string _VideoSource;

        public string VideoSource
        {
            get { return _VideoSource; }
            set
            {
                if (_VideoSource != value)
                {
                    _VideoSource = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(VideoSource)));
                }
            }
        }
        private string _srcIconDelete;

        /// <summary>
        /// An empty string means view-only: DeleteVideo returns immediately. PropertyChanged is
        /// raised on every set.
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

        #endregion
        #region Constructors
        /// <summary>
        /// Setup errors are shown as an alert rather than thrown, so the commands may stay null.
        /// </summary>
        public SeeVideoViewModel(string imgSource, bool forUpload)
        {
            try
            {
                VideoSource = imgSource;
                apiService = new ApiService();
                dataService = DataService.Instance;
                if (forUpload)
                {
                    SrcIconDelete = "delete.png";
                }
                else
                {
                    SrcIconDelete = "";
                }

                DeleteVideoCommand = new Command(DeleteVideo);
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

        public async void DeleteVideo()
        {
            try
            {
                if (SrcIconDelete == "")
                {
                    return;
                }
                var answer =  await Application.Current.MainPage.DisplayAlert("Delete Video", "You are sure you want to delete the Video?", "Yes", "No");
                if(answer)
                {
                    // Drops the low/ segment before AF_V_ on every platform, unlike the image
                    // page; for example low/AF_V_x becomes AF_V_x. This derived name goes to
                    // DeleteImageSample, while DeleteVideo gets the original VideoSource.
                    string imgName = VideoSource.Replace("low/AF_V_", "AF_V_");

                    await dataService.DeleteImageSample(imgName, false);
                    await dataService.DeleteVideo(VideoSource);
                    // The page is popped and the carousel rebuilt only after both deletions
                    // finish.
                    await Application.Current.MainPage.Navigation.PopAsync(false);
                    MainViewModel.GetInstance().EditAssessment.AddDataCarosuel();
                }
            }
            catch(Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error",ex.Message,"Accept");
            }
        }
        #endregion
    }
}
