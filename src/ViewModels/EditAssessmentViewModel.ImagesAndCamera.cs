/*
 * Handles the image, camera and popup actions of the assessment editing screen. The organism
 * popups reset a chain of selection buttons and look up the crop id before opening the popup. The
 * upload methods check the server connection first and use IsEnable as a busy flag so that only
 * one upload runs at a time. The camera method checks location, busy state, the camera icon and
 * completed plots before building a CameraViewModel. Gallery images are copied to a full-size file
 * and a resized "low" file, then saved as a GeneralImage under the lowest free image number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui;
using Mopups.Services;
using MiroLix.Common.Services;
using Microsoft.Maui.Graphics;
using MiroLix.Models.AppSettings;
using SkiaSharp;
using System.ComponentModel;
using OxyPlot;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Devices.Sensors;
using MiroLix.Common;
using MiroLix.Interfaces;
using MiroLix.Models;


namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Prepares and opens the popup for adding an organism that is not predefined. The popup
        /// flags are set even when IsEnable is true, but the field reset, crop lookup and popup
        /// only happen when no operation is running.
        /// </summary>
        public void AddNonPredefinedEvaluantion(string cropsName, string varietyName)
        {
            try
            {
                ValueClass = 1;
                this.isPopupAddOrganism = true;
                this.VisibleAddOrganism = false;
                this.VisibleGsAddOrganism = false;

                this.VisibleOrganismType = false;
                // Only an empty string hides the variety row. A null varietyName makes the row
                // visible and is stored as the Variety.
                if (varietyName == "")
                {
                    this.IsVisibleVariety = false;
                }
                else
                {
                    this.IsVisibleVariety = true;
                }
                this.Variety = varietyName;
                if (!IsEnable)
                {
                    this.NameCrop = "Select organism:";
                    if (cropsName != null && cropsName.Length > 0)
                    {
                        this.NameCrop = cropsName;
                    }
                    this.NameIndication = "Select Indication:";
                    this.NameOrganismo = "Select Organism:";
                    this.NameOrganismoType = "Select Organism Type:";
                    this.NameType = "Select Rating Type:";
                    this.NameCalc = "Select CALC Method:";
                    this.NamePart = "Select Part Rated";
                    this.SampleSizeUnit = "Select Sample Size Unit:";

                    // Resets the selection cascade so only the crop button is active and
                    // indication shows as selected. Every later selector stays off until the step
                    // before it is chosen.
                    this.EnabledCrop = buttonON;
                    this.EnabledInd = buttonSel;
                    this.EnabledBut = buttonOFF;
                    this.EnabledOrg = buttonOFF;
                    this.EnabledOrgType = buttonOFF;
                    this.EnabledType = buttonOFF;
                    this.EnabledCalc = buttonOFF;
                    this.EnabledPart = buttonOFF;
                    this.EnableSampleSizeUnit = buttonOFF;
                    
                    var crops = Assesment.Crops;
                    // Finds the crop id by crop type name. With no variety, the first crop whose
                    // name matches wins and the loop stops. With a variety, the loop keeps going,
                    // so the last crop matching both name and variety wins. If nothing matches,
                    // IdCrop keeps its previous value.
                    foreach (Crop c in crops)
                    {
                        if (c.CropType.Name == cropsName)
                        {
                            if (varietyName == null || varietyName == "")
                            {
                                this.IdCrop = c.Id;
                                break;
                            }
                            else
                            {
                                if (c.Variety == varietyName)
                                {
                                    this.IdCrop = c.Id;
                                }
                            }
                           
                        }
                    }

                    MopupService.Instance.PushAsync(new Views.PopupAddOrganismPage(), true);
                }
            }
            catch(Exception ex)
            {
                // All exceptions are logged to the console and reported to App Center Crashes, so
                // the method never throws to its caller.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);


                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Predefined-evaluation version of AddNonPredefinedEvaluantion. It also sets
        /// isPopupPrefEva, hides VisibleAddValueSample and clears DescriptionEvalution. It resets
        /// the evaluation-name and predefined-organism buttons instead of the organism-type,
        /// rating-type and calc names.
        /// </summary>
        public void AddPredefinedEvaluantion(string cropsName, string varietyName)
        {
            try
            {
                this.isPopupAddOrganism = true;
                this.isPopupPrefEva = true;
                this.VisibleAddOrganism = false;
                this.VisibleGsAddOrganism = false;
                this.VisibleOrganismType = false;
                this.VisibleAddValueSample = false;
                if (varietyName == "")
                {
                    this.IsVisibleVariety = false;
                }
                else
                {
                    this.IsVisibleVariety = true;
                }
                this.Variety = varietyName;

                if (!IsEnable)
                {
                    this.NameCrop = "Select organism:";
                    if (cropsName != null && cropsName.Length > 0)
                    {
                        this.NameCrop = cropsName; 
                    }
                    this.NameIndication = "Select Indication:";
                    this.NameOrganismo = "Select Organism:";
                    this.EvalName = "Select Organism Type:";
                    this.DescriptionEvalution = "";
                   
                    this.EnabledCrop = buttonON;
                    this.EnabledInd = buttonSel;
                    this.EnabledEvalName = buttonOFF;
                    this.EnabledOrgPred = buttonOFF;
                    this.EnabledCalc = buttonOFF;
                    this.EnabledPart = buttonOFF;
                    this.EnableSampleSizeUnit = buttonOFF;
                    var crops = Assesment.Crops;
                    // Uses the same crop lookup as the non-predefined popup: the first name match
                    // is taken when there is no variety, and the last name-and-variety match is
                    // taken otherwise.
                    foreach (Crop c in crops)
                    {
                        if (c.CropType.Name == cropsName)
                        {
                            if (varietyName == null || varietyName == "")
                            {
                                this.IdCrop = c.Id;
                                break;
                            }
                            else
                            {
                                if (c.Variety == varietyName)
                                {
                                    this.IdCrop = c.Id;
                                }
                            }
                        }
                    }
                    MopupService.Instance.PushAsync(new Views.PopupAddPredefinedEvaluations(), true);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Asks the user to confirm cancelling the upload. Only a "Yes" answer sets
        /// boolCancelUpload; "No" leaves it as it was.
        /// </summary>
        public async Task goCancelUpload()
        {
            bool answer = await Application.Current.MainPage.DisplayAlert("Cancellation upload", "you want to cancel the upload?", "Yes", "No");
            if (answer == true)
            {
                boolCancelUpload = true;
            }
        }

        /// <summary>
        /// Hands the wording of a confirmation question to the data service together with the
        /// assessment id, then reloads the carousel. IsRunning stays true for the whole call.
        /// </summary>
        public async Task DeleteGeneralView()
        {
            this.IsRunning = true;
            
            await this.dataService.DeleteImagesVideosGenAssessment(this.Assesment.Id, "Are you sure you want to delete all General Images and Videos in this Assessment? (Already uploaded images and videos will still be shown in the carrussel) (Be aware that not uploaded images will be lost)"); 
            await this.AddDataCarosuel();

            this.IsRunning = false;
        }

        /// <summary>
        /// Deletes all samples first and refreshes the carousel, then runs DeleteGeneralView.
        /// IsRunning briefly goes false between the two steps and then true again inside
        /// DeleteGeneralView.
        /// </summary>
        public async Task DeleteAllSampleAssessment()
        {
            this.IsRunning = true;
            await this.dataService.DeleteAllSamplesAssessment(this.Assesment.Id);
            await this.AddDataCarosuel();
            this.IsRunning = false;
            await this.DeleteGeneralView();
        }
        /// <summary>
        /// Uploads all sample images of the assessment. The server named by the "UrlAPI"
        /// application resource must answer; otherwise the user is told the app is offline and the
        /// method returns.
        /// </summary>
        public async Task UpdateImagesAssessment()
        {
            this.IsYesEdit = true;
            this.IndicatorMessageEdit = false;
            string urlAPI = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(urlAPI);
            if (!connection)
            {
                await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                this.IsRunning = false;
                return;
            }


            // IsEnable acts as a busy flag. While it is true, a second upload is skipped, and
            // GoToCamera and the add-organism popups return early.
            if (!this.IsEnable)
            {
                this.IsEnable = true;
                this.IsRunning = true;
                await UploadAllSamples("ASSESSMENT", Assesment.TrialId, Assesment.Id, null, null);
                this.IsEnable = false;
                this.IsRunning = false;
            }
        }
        /// <summary>
        /// Same connection check and IsEnable guard as UpdateImagesAssessment, but it uploads
        /// general views. It does not set IsYesEdit.
        /// </summary>
        public async Task UpdateGeneralViewsAssessment()
        {
            this.IndicatorMessageEdit = false;
            string urlAPI = Application.Current.Resources["UrlAPI"].ToString();
            var connection = await apiService.CheckConnectionAsync(urlAPI);
            if (!connection)
            {
                await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                this.IsRunning = false;
                return;
            }
            if (!this.IsEnable)
            {
                this.IsEnable = true;
                this.IsRunning = true;
                await UploadAllGeneralViews("ASSESSMENT", Assesment.TrialId, Assesment.Id, null);
                this.IsEnable = false;
                this.IsRunning = false;
            }
        }
        /// <summary>
        /// Switches between sample-image and general-image mode by writing the two preference
        /// strings as opposites. The settings are then reapplied and MyPosition goes back to 0.
        /// </summary>
        public async Task GoChangeSampleGeneral()
        {

            if (IsSampleImages)
            {
                Preferences.Set("SampleImages", "False");
                Preferences.Set("GeneralImages", "True");
            }
            else
            {
                Preferences.Set("SampleImages", "True");
                Preferences.Set("GeneralImages", "False");
            }
            await this.UpdateSettingAssessment(true);
            this.MyPosition = 0;
        }

        /// <summary>
        /// The new SettingAssessmentViewModel is assigned to the shared MainViewModel in the same
        /// main-thread callback, just before the settings page is pushed.
        /// </summary>
        public async Task GoCommSetting()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                mainViewModel.SettingAssessment = new SettingAssessmentViewModel();
                Application.Current.MainPage.Navigation.PushAsync(new Views.SettingAssessmentView());
            });
        }
        /// <summary>
        /// Opens the samples detail page with the combination values of this assessment. Plot
        /// numbers, ordered by plot Number only, are passed only in sample-image mode; in general
        /// mode the list is empty.
        /// </summary>
        private async void GoSamplesDetails()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
            List<CombinationsBD> listValueComb = await this.dataService.GetValuesCombination(this.assesment.Id);
            List<long> nPlots = new List<long>();
            if (this.isSampleImages)
            {
                var plots = this.trial.Plots.OrderBy(p => p.Number).ToList();
                foreach (var p in plots)
                {
                    nPlots.Add(p.Number);
                }
            }
            MainThread.BeginInvokeOnMainThread(() =>
            {
                mainViewModel.SamplesDetails = new SamplesDetailsViewModel(this.MyDataSource , this.Assesment, listValueComb, this.numMaxSample, nPlots);
                Application.Current.MainPage.Navigation.PushAsync(new Views.SamplesDetailsView());
            });
        }
        /// <summary>
        /// Opens the camera, or the gallery for general images, after several guards. It returns if
        /// a wait is in progress or an upload is running (IsEnable). It returns if the camera icon
        /// is not "ic_camera". It also stops when automatic control is on, every plot is complete
        /// and the screen is in sample mode. IsWaiting is always cleared in the finally block.
        /// </summary>
        public async Task GoToCamera()
        {
            try
            {
                if (IsWaiting)
                {
                    return;
                }
                // Only on Android is a location required before taking pictures. A cached position
                // is tried first, then a fresh fix. A disabled location service throws
                // FeatureNotEnabledException, which the catch below turns into the same alert.
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location == null)
                    {
                        location = await Geolocation.GetLocationAsync();

                    }
                    if (location == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Location data is required to take pictures.", "Please activate Location option in your mobile phone", "Accept");
                        IsWaiting = false;
                        return;
                    }
                }
                if (IsEnable)
                {
                    IsWaiting = false;
                    return;
                }
                if (IconCamara != "ic_camera")
                {
                    IsWaiting = false;
                    return;
                }
                AppSettingsDataModel settingsDataModel = await _appSettingsService.GetAppSettings();
                isAuto = settingsDataModel.AutomaticControlSamplesPerPlot;
                if(isAuto == true && IsComplentsSamplesPlots() == true && IsSampleImages == true)
                {
                    await Application.Current.MainPage.DisplayAlert("Plots completed", "All the samples in all SSU/ PR options are completed", "Accept");
                    IsWaiting = false;
                    return;
                }
                MainViewModel mainViewModel = MainViewModel.GetInstance();


                // numPlot stays 0 when the carousel shows the "__" placeholder. Otherwise the
                // carousel text is parsed as the plot number to start from.
                int numPlot = 0;
                List<string> nPlots = new List<string>();
                if (this.isSampleImages == true)
                {
                    if (PlotCarrusel != "__")
                    {
                        numPlot = int.Parse(PlotCarrusel);
                    }
                    var plots = this.trial.Plots.OrderBy(p => p.Number).ToList();
                    // Plots are listed by plot Number by default. When data entry is ordered by
                    // treatment, they are sorted by TreatNumber and then Number; for example,
                    // plots 101 (treatment 2) and 102 (treatment 1) are listed as 102, 101.
                    if(settingsDataModel.OrderDataEntry == Models.Enum.OrderDataEntryEnum.GrowingTreatmentNumber) 
                    {
                        plots = this.trial.Plots.OrderBy(p => p.TreatNumber).
                            ThenBy(p => p.Number).ToList();
                    }

                    foreach (var i in plots)
                    {
                        nPlots.Add(i.Number.ToString());
                    }
                }
                string selection = "Cancel";
                // General-image mode offers a choice between camera and gallery. Cancel or a
                // dismissed sheet returns at once, and the finally block still clears IsWaiting.
                if (this.isSampleImages == false)
                {
                    selection = await Application.Current.MainPage.CustomDisplayActionSheet("General image", "Cancel", "", "Do you want to take new picture or select image from gallery?", "Take picture", "Select from gallery");
                    if (selection == null || selection == "Cancel")
                    {
                        return;
                    }
                    else
                    {
                        switch (selection)
                        {
                            case "Take picture":
                                if (mainViewModel.Camera == null)
                                {
                                    mainViewModel.Camera = new CameraViewModel();
                                }
                                await Task.Delay(10);
                                // Asks once per trial whether the trial location should be set
                                // from the current position, and stores the answer through the
                                // trial position service.
                                if (await _trialPositionService.TrialNeedSetPosition(trial.Id))
                                {
                                    bool setLocation = await Application.Current.MainPage.CustomDisplayAlert("Trial Location", "The Trial Location is going to be set to your current location, do you agree?", "YES", "NO");
                                    _trialPositionService.SetTrialNeedPosition(trial.Id, setLocation);
                                }
                                // Replaces the placeholder camera view model with one built from
                                // the assessment, samples, trial, ordered plot list, starting plot
                                // and current PR. The method then waits 1000 ms, or 5000 ms on
                                // iOS, before it returns.
                                mainViewModel.Camera = new CameraViewModel(Assesment, this._samples, trial, nPlots, numPlot, this.PRCarrusel, this.IsSampleImages);
                                int value = 1000;
                                if(DeviceInfo.Platform == DevicePlatform.iOS)
                                {
                                    value = 5000;
                                }
                                await Task.Delay(value);
                                break;
                            case "Select from gallery":
                                // AddGeneralViewFromGallery is async void and is not awaited. The
                                // finally block clears IsWaiting while the pick and copy may still
                                // be running.
                                AddGeneralViewFromGallery();
                                break;

                        }
                    }
                }
                else
                {
                    // Sample mode skips the action sheet and always opens the camera, with the
                    // same trial-location prompt and delays as the "Take picture" branch.
                    if (mainViewModel.Camera == null)
                    {
                        mainViewModel.Camera = new CameraViewModel();
                    }
                    if (await _trialPositionService.TrialNeedSetPosition(trial.Id))
                    {
                        bool setLocation = await Application.Current.MainPage.CustomDisplayAlert("Trial Location", "The Trial Location is going to be set to your current location, do you agree?", "YES", "NO");
                        _trialPositionService.SetTrialNeedPosition(trial.Id, setLocation);
                    }
                    await Task.Delay(10);
                    mainViewModel.Camera = new CameraViewModel(Assesment, this._samples, trial, nPlots, numPlot, PRCarrusel, IsSampleImages);
                    int value = 1000;

                    if (DeviceInfo.Platform == DevicePlatform.iOS)
                    {
                        value = 5000;
                    }
                    await Task.Delay(value);
                }
            }
            catch(FeatureNotEnabledException)
            {
                await Application.Current.MainPage.DisplayAlert("Location data is required to take pictures.", "Please activate Location option in your mobile phone", "Accept");
                IsWaiting = false;
            }
            catch(Exception ex)
            {
                // Other exceptions are only reported to App Center Crashes. No alert is shown.
                Crashes.TrackError(ex);
            }
            finally
            {
                IsWaiting = false;
            }
        }

        /// <summary>
        /// Copies a picked photo into app storage as a general image. Picking runs only when the
        /// device reports capture support.
        /// </summary>
        private async void AddGeneralViewFromGallery()
        {
            try
            {
                if (MediaPicker.Default.IsCaptureSupported)
                {

                    FileResult photoFile = await MediaPicker.Default.PickPhotoAsync();
                    if (photoFile != null)
                    {

                        // The file name is built from the trial id, the assessment id and the next
                        // free image number. For example, trial 12, assessment 34 and image 3 give
                        // "AF_12_34_3.jpg". Any '/' is replaced with '_' so the name stays one
                        // path segment.
                        int nextGeneralImage = await this.GetNextNumGeneralImage();
                        var nameFile = trial.Id.ToString() + "_" + this.assesment.Id.ToString() + "_" + nextGeneralImage.ToString();
                        nameFile = nameFile.Replace('/', '_');
                        string file = "AF_" + nameFile + ".jpg";
                        string folderUrl = FileSystem.Current.AppDataDirectory;
                         
                        string targetFile = System.IO.Path.Combine(folderUrl, file);


                        // The resized copy uses the same file name inside the "low" subfolder.
                        // CreateDirectory does nothing when the folder already exists.
                        string path = folderUrl + "/low";
                        Directory.CreateDirectory(path);
                        string targetFileLow = System.IO.Path.Combine(path, file);

                        // The full image is copied byte for byte. The low copy comes from the
                        // platform service's resize of the same source file.
                        byte[] fileBytes = System.IO.File.ReadAllBytes(photoFile.FullPath);
                        await System.IO.File.WriteAllBytesAsync(targetFile, fileBytes);

                        var fileBytesLow = this._platformService.GetResizedImageBytesFromImageGallery(photoFile.FullPath);
                        await System.IO.File.WriteAllBytesAsync(targetFileLow, fileBytesLow);

                        // The database record is written only after both files are saved, and the
                        // carousel is reloaded afterwards to show the new image.
                        await this.SaveGeneralImage(targetFile, targetFileLow, nextGeneralImage, true);
                        await AddDataCarosuel();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Stores a general image record that points to the local full and low files. ImageUpload
        /// is empty and forUpload is true, so the record is waiting to be uploaded.
        /// </summary>
        internal async Task SaveGeneralImage(string urlImage, string urlImageLow, int numImage, bool fromGallery)
        {
            //Guardar foto BD
            GeneralImage generalImage = new GeneralImage();
            generalImage.AssessmentId = this.assesment.Id;
            generalImage.TrialId = trial.Id;
            generalImage.ImageLocal = urlImage;
            generalImage.ImageLocalLow = urlImageLow;
            generalImage.ImageUpload = "";
            generalImage.forUpload = true;
            generalImage.ImageNumber = numImage;
            generalImage.IsFromGallery = fromGallery;
            // Only the last known position is used, so no new location fix is requested. Longitude
            // and latitude are rounded to 7 decimals. If there is no cached position, the three
            // coordinate fields keep their defaults.
            Location location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                generalImage.Longitude = Math.Round(location.Longitude, 7);
                generalImage.Latitud = Math.Round(location.Latitude, 7);
                generalImage.Altitude = location.Altitude;
            }
            await this.dataService.InserOrReplaceGeneralImage(generalImage);
        }
        /// <summary>
        /// Returns the smallest image number from 1 upward that no stored general image uses.
        /// Numbers {1,2,4} give 3, and {1,2,3} run past the count and give 4. A null list gives 1,
        /// and so does a failure of the database call.
        /// </summary>
        internal async Task<int> GetNextNumGeneralImage()
        {
            int nextGeneralImage = 1;
            try
            {
                var genImages = await this.dataService.GetGeneralImageBD(this.trial.Id, this.assesment.Id);
                if (genImages != null)
                {
                    nextGeneralImage = 1;
                    bool findNum = false;
                    // The loop never needs to go past Count, because with n images at least one
                    // number in 1..n+1 must be free.
                    while ((nextGeneralImage <= genImages.Count()) && (!findNum))
                    {
                        findNum = true;
                        foreach (GeneralImage genImage in genImages)
                        {
                            if (genImage.ImageNumber == nextGeneralImage)
                            {
                                findNum = false;
                                break;
                            }
                        }
                        if (findNum == true)
                        {
                            break;
                        }
                        nextGeneralImage += 1;
                    }
                }
            }
            catch(Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return nextGeneralImage;
        }

        
    }
}
