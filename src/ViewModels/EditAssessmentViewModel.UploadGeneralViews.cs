/*
 * Uploads an assessment's media to the REST server as multipart form posts: general-view images
 * and videos, and sample images with their plot, part-rated and combination data. Each upload
 * entry point checks the same things first: the server must be reachable, the Wi-Fi-only setting
 * must be met, and a session cookie must exist. It then pushes pending assessment changes so they
 * reach the server before any media. For every item posted successfully, the local forUpload flag
 * is cleared and stored, so a later run or a retry skips it. The class fields work as shared
 * state: IsEnable and IsRunning mark a run in progress, PenUpload shows progress as "n / total",
 * and a true boolCancelUpload stops any further item from being sent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using MiroLix.Common.Interfaces;
using MiroLix.Common.Services;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using CommunityToolkit.Mvvm.Input;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Mopups.Services;
using OxyPlot.Annotations;
using SkiaSharp;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Uploads the general images of the current Assesment first, then its general videos. A
        /// failed post asks the user whether to go on with the remaining items. Any exception is
        /// tracked, and the user is offered a retry, which runs this method again from the start.
        /// </summary>
        public async Task UploadGeneralImage()
        {
            try
            {
                // A true IsEnable means a run is already under way, so a second call ends here.
                // Every exit path below sets IsEnable back to false, so the next call gets
                // through.
                if (IsEnable == true)
                {
                    return;
                }
                // Cleared at the start, so a cancellation from an earlier run does not skip this
                // run's items.
                boolCancelUpload = false;
                IsEnable = true;
                IsRunning = true;
                // Starts blank and is filled in as "cont / total" once the first item is sent.
                PenUpload = "";
                String url = Application.Current.Resources["UrlAPI"].ToString();

                // The reachability check is made against the UrlAPI application resource, the same
                // base address used for login below.
                var connection = await apiService.CheckConnectionAsync(url);

                if (!connection)
                {
                    await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }
                var appSetting = await _appSettingsService.GetAppSettings();
                // The check passes whenever any active connection profile is WiFi, so a device on
                // both cellular and WiFi may upload.
                if (appSetting.UploadImagesOnlyWithWifi && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await Application.Current.MainPage.DisplayAlert("Upload only with wifi", "You have configured the upload only with wifi connection", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }

                // With no session cookies, the method logs in again. It uses the last user name
                // from Preferences and the password from SecureStorage, or an empty string if none
                // is stored. The multipart posts below then go out under that session.
                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string urllc = Application.Current.Resources["UrlAPI"].ToString();
                    string pref = Application.Current.Resources["PrefAPI"].ToString();
                    var username = Preferences.Get("LastUserName", "");
                    var pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(urllc, pref, "/auth/login/", username, pass);
                    var uri = new Uri(urllc + pref + "/auth/login/");
                    var uriResponse2 = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
                }

                List<Assesment> listAssessment = null;
                //FIRST UPLOAD PENDING ASSESMENT!!
                listAssessment = await dataService.UpdateAssessmentPendingUpload();
                // Pending changes to each assessment (evaluation number, date and comment) are
                // saved to the server first. The first failure shows an alert and ends the whole
                // run before any media is read or sent.
                if (listAssessment != null)
                {
                    if (listAssessment.Count > 0)
                    {
                        foreach (var item in listAssessment)
                        {
                            bool saveAssessment = await goSaveAssessmentUp(item.Id, item.EvNumber, item.EvDate, item.Comment);
                            if (!saveAssessment)
                            {
                                await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                                IsEnable = false;
                                IsRunning = false;
                                return;
                            }
                        }
                    }
                }

                // bUpload turns true after the first successful post and decides whether the
                // success alert is shown. cont is the 1-based position of the item being sent;
                // total is the number of eligible images plus eligible videos.
                bool bUpload = false;
                int cont = 0;
                int total = 0;

                // Images are loaded by LoadGeneralImageFromBD with no arguments. Videos are loaded
                // for trial.Id and Assesment.Id.
                List<GeneralImage> generalImages = await LoadGeneralImageFromBD();
                List<GeneralVideo> generalVideos = await dataService.GetGeneralVideoBD(trial.Id, Assesment.Id);

                // An image counts when it is flagged forUpload and its ImageLocal is not the
                // "noimages.png" placeholder, compared in lower case. ToLower needs ImageLocal to
                // be non-null for flagged images.
                foreach (var itemImage in generalImages)
                {
                    if (itemImage.forUpload == true && itemImage.ImageLocal.ToLower() != "noimages.png")
                    {
                        total++;
                    }
                }

                // A video counts when it is flagged and its ImageLocal path is not null; videos
                // have no placeholder check.
                foreach (var itemVideo in generalVideos)
                {
                    if (itemVideo.forUpload == true && itemVideo.ImageLocal != null)
                    {
                        total++;
                    }
                }

                // With nothing to send, only an alert is shown. Both loops then send nothing, and
                // the method reaches the common flag reset with bUpload false, so no success alert
                // appears.
                if (total == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
                }

                // Uses the same eligibility test as the count above, plus the cancel flag. Once
                // boolCancelUpload turns true, the loop keeps going over the list but sends
                // nothing more.
                foreach (var gImage in generalImages)
                {
                    if (gImage.forUpload == true && gImage.ImageLocal.ToLower() != "noimages.png"
                        && boolCancelUpload == false)
                    {
                        HttpContent asId = new StringContent(gImage.AssessmentId.ToString());
                        HttpContent longitude = null;
                        HttpContent latitute = null;
                        HttpContent altitude = null;
                        HttpContent degrees = null;

                        // A coordinate of exactly 0 counts as absent and is not sent. The
                        // "0.#######" format keeps up to seven decimals and drops trailing zeros.
                        // Replacing commas makes the value use a dot on comma-decimal cultures:
                        // 2.1734 formats as "2,1734" there and is sent as "2.1734".
                        if (gImage.Longitude != 0)
                        {
                            longitude = new StringContent(gImage.Longitude.ToString("0.#######").Replace(",", "."));

                        }
                        if (gImage.Latitud != 0)
                        {
                            latitute = new StringContent(gImage.Latitud.ToString("0.#######").Replace(",", "."));
                        }
                        // Altitude is nullable and is sent only when it has a value other than 0.
                        if (gImage.Altitude != null)
                        {
                            if (gImage.Altitude != 0)
                            {
                                altitude = new StringContent(gImage.Altitude.Value.ToString("0.#######").Replace(",", "."));
                            }
                        }
                        // The degree sign is removed from the angle text, so "45º" is sent as
                        // "45".
                        if (gImage.DegreesImage != null)
                        {
                            var dg = gImage.DegreesImage.Replace("º", "");
                            degrees = new StringContent(gImage.DegreesImage.Replace("º", ""));
                        }
                        // The counter goes up before the file is read, so an empty file still
                        // moves the "n / total" progress on even though nothing is posted for it.
                        cont++;
                        PenUpload = cont.ToString() + " / " + total.ToString();
                        // The whole file is read into memory and becomes the multipart "file"
                        // part.
                        byte[] img = File.ReadAllBytes(gImage.ImageLocal == null ? " " : gImage.ImageLocal);

                        // A zero-length file is not posted and its forUpload flag stays set, so it
                        // remains pending for the next run.
                        if (img.Length != 0)
                        {
                            String urlApi = Application.Current.Resources["UrlAPI"].ToString();
                            String pref = Application.Current.Resources["PrefAPI"].ToString();
                            var request = new ByteArrayContent(img);
                            var form = new MultipartFormDataContent();
                            // The file part is named after the record id, so image 17 is sent as
                            // "image17.jpg" next to the "assessment" field. Longitude, latitude,
                            // altitude and angle are added only when the parts above were built.
                            form.Add(request, "file", "image" + gImage.Id + ".jpg");
                            form.Add(asId, "assessment");
                            if (gImage.Longitude != 0 && longitude != null)
                            {
                                form.Add(longitude, "longitude");
                            }
                            if (gImage.Latitud != 0 && latitute != null)
                            {
                                form.Add(latitute, "latitude");
                            }
                            if (gImage.Altitude != null)
                            {
                                if (gImage.Altitude != 0 && altitude != null)
                                {
                                    form.Add(altitude, "altitude");
                                }
                            }
                            if (gImage.DegreesImage != null && degrees != null)
                            {
                                form.Add(degrees, "angle");
                            }
                            // response.Entity.success reports whether the server accepted the
                            // image. Exceptions from the post are not caught here; they go to the
                            // outer catch.
                            var response = await _restClientService.PostAsync<Response>("/import/general_image/", form);

                            // On rejection, "Yes" moves to the next image and leaves this one
                            // flagged for upload. "No" clears the busy flags and leaves the image
                            // loop; the video loop below still runs.
                            if (!response.Entity.success)
                            {
                                var answer = await Application.Current.MainPage.DisplayAlert("Upload general image error: there is a problem with the image", "Do you want to try with the rest of images?", "Yes", "No");
                                if (answer == true)
                                {
                                    continue;
                                }
                                else
                                {
                                    this.IsRunning = false;
                                    this.IsEnable = false;
                                    break;
                                }
                            }

                            //CHANGE FOR UPLOAD
                            gImage.forUpload = false;
                            // The flag is cleared in memory and stored locally, so this image is
                            // not counted or sent again.
                            dataService.UpdateGeneralImageForUpload(gImage);
                            bUpload = true;
                        }
                    }
                }

                // Videos share the counter with images, so progress goes on from the last image
                // number, for example "4 / 6" after three images.
                foreach (var gVideo in generalVideos)
                {

                    if (gVideo.forUpload == true && gVideo.ImageLocal != null && boolCancelUpload == false)
                    {
                        HttpContent asId = new StringContent(gVideo.AssessmentId.ToString());
                        cont++;
                        PenUpload = cont.ToString() + " / " + total.ToString();
                        DependencyService.Get<IApiService>();
                        byte[] img = File.ReadAllBytes(gVideo.ImageLocal == null ? " " : gVideo.ImageLocal);
                        var request = new ByteArrayContent(img, 0, img.Length);

                        if (img.Length != 0)
                        {
                            var form = new MultipartFormDataContent();
                            form.Add(request, "file", "image" + gVideo.Id + ".jpg");
                            form.Add(asId, "assessment");
                            // Video posts go to "/import/general_video/" with only the file and
                            // assessment fields; no location or angle is sent.
                            var response = await _restClientService.PostAsync<Response>("/import/general_video/", form);
                            if (!response.Entity.success)
                            {
                                // The same Yes/No choice as for images: skip this video and leave
                                // it pending, or stop the video loop.
                                var answer = await Application.Current.MainPage.DisplayAlert("Upload general video error: there is a problem with the video", "Do you want to try with the rest of images/videos?", "Yes", "No");
                                if (answer == true)
                                {
                                    continue;
                                }
                                else
                                {
                                    this.IsRunning = false;
                                    this.IsEnable = false;
                                    break;
                                }
                            }

                            //CHANGE FOR UPLOAD

                            gVideo.forUpload = false;
                            // Here the local update is awaited before bUpload is set.
                            await dataService.UpdateGeneralVideoForUpload(gVideo);
                            bUpload = true;
                        }
                    }
                }

                // Every normal path that reaches this point releases the busy state, including the
                // no-items case and the "No" answers above.
                this.IsRunning = false;
                this.IsEnable = false;
                // The success alert needs local media to exist and at least one post to have
                // succeeded. AddDataCarosuel runs only after that alert.
                if ((generalImages != null && generalImages.Count() > 0) || (generalVideos != null && generalVideos.Count() > 0))
                {
                    if (bUpload == true)
                    {
                        await MiroLix.Common.PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Upload General Views", "The photos/videos has been uploaded into the remote database", "ACCEPT");
                        AddDataCarosuel();
                    }
                }


            }
            catch (Exception ex)
            {
                // The busy flags are reset first, so the retry below is not stopped by the
                // IsEnable guard. The error goes to App Center's Crashes.TrackError, and the
                // message text picks which alert is shown.
                IsRunning = false;
                IsEnable = false;
                AddDataCarosuel();
                Crashes.TrackError(ex);
                // HttpClient reports a timeout as a task cancellation whose message contains this
                // text.
                if (ex.Message.Contains("A task was canceled"))
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Network error", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        // A retry repeats every step, including the connection check, login and
                        // pending-assessment push. Items whose flag was already cleared are not
                        // sent again.
                        UploadGeneralImage();
                    }
                }
                else if (ex.Message.Contains("Cannot access a disposed object"))
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Server is not responding", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        UploadGeneralImage();
                    }
                }
                else if (ex.Message.Contains("An error ocurred"))
                {
                    // Two alerts appear one after the other: first a notice, then the retry
                    // question.
                    await Application.Current.MainPage.DisplayAlert("Error Upload", "Internet connection failed", "ACCEPT");
                    var answer = await Application.Current.MainPage.DisplayAlert("Internet connection failed", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        UploadGeneralImage();
                    }
                }
                else
                {
                    // The exception message is joined straight onto the question with no
                    // separator.
                    var answer = await Application.Current.MainPage.DisplayAlert("Upload error", ex.Message + "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        UploadGeneralImage();
                    }
                }
            }
        }

        /// <summary>
        /// Uploads the sample images for idAssessment. Before that it creates pending copied
        /// assessments on the server, saves pending assessment edits, and sends combinations that
        /// have no image. listSamples is changed in place: assessment ids are remapped and new
        /// samples are appended. Unlike UploadGeneralImage, this method does not set IsEnable or
        /// IsRunning.
        /// </summary>
        public async Task UploadAll(long idAssessment, List<Sample> listSamples)
        {
            // Holds the exception from the last failed sample post so it can be reported after the
            // inner catch. It is set back to null after each successful post.
            Exception exCrash = null;
            try
            {
                boolCancelUpload = false;
                PenUpload = "";
                String url = Application.Current.Resources["UrlAPI"].ToString();

                var connection = await apiService.CheckConnectionAsync(url);

                if (!connection)
                {
                    await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                    return;
                }
                var appSetting = await _appSettingsService.GetAppSettings();
                if (appSetting.UploadImagesOnlyWithWifi && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await Application.Current.MainPage.DisplayAlert("Upload only with wifi", "You have configured the upload only with wifi connection", "Accept");
                    return;
                }

                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    string urllc = Application.Current.Resources["UrlAPI"].ToString();
                    string pref = Application.Current.Resources["PrefAPI"].ToString();
                    var username = Preferences.Get("LastUserName", "");
                    var pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(urllc, pref, "/auth/login/", username, pass);
                    var uri = new Uri(urllc + pref + "/auth/login/");
                    var uriResponse2 = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
                }

                //FIRST: CREATE ASSESMENT PENDING !!
                List<Assesment> listAssessmentCreatePC;
                // Each pending copy not marked CancelAssessment gets an evaluation number from
                // ExitEvalNumber and is copied on the server from CopyId. The new server record is
                // then fetched by trial and evaluation number. If ExitEvalNumber returns null, the
                // copy is skipped and stays pending for this run.
                listAssessmentCreatePC = await dataService.GetAssessmentPendingCopy();
                if (listAssessmentCreatePC != null)
                {
                    if (listAssessmentCreatePC.Count > 0)
                    {

                        var mainViewModal = MainViewModel.GetInstance();
                        foreach (var assessPC in listAssessmentCreatePC)
                        {
                            if (assessPC.CancelAssessment != true)
                            {
                                Assesment assesmentNum = await mainViewModal.TrialAssessments.ExitEvalNumber(assessPC);

                                if (assesmentNum != null)
                                {
                                    assessPC.EvNumber = assesmentNum.EvNumber; //NEW EVALUATION
                                    mainViewModal.TrialAssessments ??= new TrialAssessmentsViewModel(trial);
                                    if (await mainViewModal.TrialAssessments.GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true))
                                    {
                                        //GO TO GET ASSESS NEW ID
                                        var assessNew = await mainViewModal.TrialAssessments.GetAssessNew(assessPC.TrialId, assessPC.EvNumber);

                                        //GO TO DELETE THE AssessmentPending && SAVE ASSESMENT FROM SERVER
                                        if (!await dataService.SaveAssessChangeIdSample(assessPC.Id, assessNew.Id, assessPC, assessNew))
                                        {
                                            // If the local record cannot be switched to the server
                                            // id, the whole run stops before any combination or
                                            // image is sent.
                                            return;
                                        }
                                        // Samples that point at the old local id are moved to the
                                        // new server id, so their posts below carry the server's
                                        // assessment. For example, local id 5 that becomes 812
                                        // turns every AssessmentId 5 in listSamples into 812.
                                        for (int i = 0; i < listSamples.Count; i++)
                                        {
                                            if (listSamples[i].AssessmentId == assessPC.Id)
                                            {
                                                listSamples[i].AssessmentId = assessNew.Id;
                                            }


                                        }
                                    }

                                }
                            }

                        }

                    }
                }
                //END CREATE ASSESMENT PENDING!!

                List<Assesment> listAssessment = null;
                //SECOND: UPLOAD PENDING ASSESMENT!!
                listAssessment = await dataService.UpdateAssessmentPendingUpload();
                // As in UploadGeneralImage, the first failure to save a pending assessment ends
                // the run.
                if (listAssessment != null)
                {
                    if (listAssessment.Count > 0)
                    {
                        foreach (var item in listAssessment)
                        {
                            bool saveAssessment = await goSaveAssessmentUp(item.Id, item.EvNumber, item.EvDate, item.Comment);
                            if (!saveAssessment)
                            {
                                await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                                return;
                            }
                        }
                    }
                }
                //END UPLOAD ASSESSMENT PENDING

                //SAVE GOOD COMBINATIONS
                bool bUpload = false;
                // Combinations with IsUpload false and IsImage false are saved through
                // GoSaveCombinationUp, and the first failure ends the run. Each success is marked
                // uploaded and stored right away, so a retry does not send it again.
                List<CombinationsBD> listComb = await dataService.GetCombinationBD(idAssessment);
                if (listComb != null && listComb.Count > 0)
                {
                    foreach (var item in listComb)
                    {
                        if (item.IsUpload == false && item.IsImage == false)
                        {
                            if (!await GoSaveCombinationUp(item))
                            {
                                await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                                return;
                            }
                            //CHANGE STATUS COMBINATION
                            item.IsUpload = true;
                            await dataService.UpdateCombinationUpload(item);
                            bUpload = true;
                            //CREATE SAMPLE IF DOESN´T EXIST
                            foreach (var itemS in listSamples)
                            {
                                // The first existing sample with the same assessment and plot
                                // lends its treatment, trial and NumSamplePr to a new local
                                // sample. That new sample is not flagged forUpload and has no
                                // image, so the image loop below skips it.
                                if (itemS.AssessmentId == item.AssessmentId && itemS.PlotNumber == item.NumPlot)
                                {
                                    // The combination text is normalized, so "3:.0" becomes "3:0".
                                    // PartRateId is converted to int through its string form.
                                    Sample newSample = new Sample
                                    {
                                        AssessmentId = item.AssessmentId,
                                        ImageUpload = "ic_upload_car.png",
                                        PartRated = item.PartRated,
                                        Combinations = item.Combination.Replace(":.0", ":0"),
                                        PartRatedId = int.Parse(item.PartRateId.ToString()),
                                        forUpload = false,
                                        TreatNumber = itemS.TreatNumber,
                                        TrialId = itemS.TrialId,
                                        PlotNumber = item.NumPlot,
                                        PlotId = item.PlotId,
                                        SampleNumber = item.NumSample,
                                        NumSamplePr = itemS.NumSamplePr,
                                        ImageLocal = "",
                                        ImageLocalLow = "noimages.png"
                                    };
                                    // listSamples is being enumerated by the foreach above. Adding
                                    // to it makes the enumerator invalid, and the break right
                                    // after stops another MoveNext from throwing.
                                    listSamples.Add(newSample);
                                    await dataService.InserOrReplaceSample(newSample);
                                    break;
                                }
                            }


                        }
                    }
                }
                //END SAVE GOOD COMBINATIONS

                int cont = 0;
                int total = 0;

                // A sample counts with the same rule as general images: flagged forUpload and not
                // the "noimages.png" placeholder.
                foreach (var item in listSamples)
                {
                    if (item.forUpload == true && item.ImageLocal.ToLower() != "noimages.png")
                    {
                        total++;
                    }
                }

                // The result is total/10, raised to at least 10, and otherwise plus one. For
                // example, 45 samples give 4, raised to 10; 250 samples give 25, which becomes 26.
                int division = total / 10;
                if (division < 10)
                {
                    division = 10;
                }
                else
                {
                    division++;
                }



                // Uses the same per-item pattern as the general images, with extra fields for the
                // plot, assessment, part rated and combinations.
                foreach (var sample in listSamples)
                {

                    if (sample.forUpload == true && sample.ImageLocal.ToLower() != "noimages.png"
                        && boolCancelUpload == false)
                    {
                        HttpContent plotId = new StringContent(sample.PlotId.ToString());
                        HttpContent asId = new StringContent(sample.AssessmentId.ToString());
                        HttpContent partRatedId = new StringContent(sample.PartRatedId.ToString());
                        HttpContent combinations = new StringContent(sample.Combinations);
                        HttpContent longitude = null;
                        HttpContent latitute = null;
                        HttpContent altitude = null;
                        HttpContent degrees = null;

                        if (sample.Longitude != 0)
                        {
                            longitude = new StringContent(sample.Longitude.ToString("0.#######").Replace(",", "."));

                        }
                        if (sample.Latitud != 0)
                        {
                            latitute = new StringContent(sample.Latitud.ToString("0.#######").Replace(",", "."));
                        }
                        if (sample.Altitude != null)
                        {
                            if (sample.Altitude != 0)
                            {
                                altitude = new StringContent((sample.Altitude.Value).ToString("0.#######").Replace(",", "."));

                            }
                        }
                        if (sample.DegreesImage != null)
                        {
                            var dg = sample.DegreesImage.Replace("º", "");
                            degrees = new StringContent(sample.DegreesImage.Replace("º", ""));
                        }
                        String asId2 = sample.AssessmentId.ToString();
                        cont++;
                        PenUpload = cont.ToString() + " / " + total.ToString();
                        byte[] img = File.ReadAllBytes(sample.ImageLocal == null ? " " : sample.ImageLocal);

                        if (img.Length != 0)
                        {
                            String urlApi = Application.Current.Resources["UrlAPI"].ToString();
                            String pref = Application.Current.Resources["PrefAPI"].ToString();
                            var request = new ByteArrayContent(img);
                            var form = new MultipartFormDataContent();
                            form.Add(request, "file", "image" + sample.Id + ".jpg");
                            form.Add(plotId, "plot");
                            form.Add(asId, "assessment");
                            form.Add(partRatedId, "part_rated");
                            form.Add(combinations, "combinations");
                            // The sample comment is sent only when it is not empty.
                            if (!String.IsNullOrEmpty(sample.Comment))
                            {
                                form.Add(new StringContent(sample.Comment), "sample_comment");
                            }
                            if (sample.Longitude != 0 && longitude != null)
                            {
                                form.Add(longitude, "longitude");
                            }
                            if (sample.Latitud != 0 && latitute != null)
                            {
                                form.Add(latitute, "latitude");
                            }
                            if (sample.Altitude != null)
                            {
                                if (sample.Altitude != 0 && altitude != null)
                                {
                                    form.Add(altitude, "altitude");
                                }
                            }
                            if (sample.DegreesImage != null && degrees != null)
                            {
                                form.Add(degrees, "angle");
                            }

                            // Exceptions from this post are caught for this sample alone, so one
                            // failure does not abort the run. The user chooses whether to move on.
                            bool postFailed = false;
                            try
                            {
                                var response = await _restClientService.PostAsync<Response>("/import/image/", form);
                                // A rejection shows the same Yes/No choice as the general uploads.
                                // "Yes" skips the success handling, so the sample stays flagged
                                // for upload.
                                if (!response.Entity.success)
                                {
                                    var answer = await Application.Current.MainPage.DisplayAlert("Upload error: there is a problem with the image", "Do you want to try with the rest of images?", "Yes", "No");
                                    if (answer == true)
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (Exception exPost)
                            {
                                exCrash = exPost;
                                postFailed = true;
                            }

                            // A thrown post is tracked and its message shown. "Yes" goes on to the
                            // next sample with this one still pending; "No" stops the sample loop.
                            if (postFailed)
                            {
                                Crashes.TrackError(exCrash);
                                var jump = await Application.Current.MainPage.DisplayAlert("Upload Error: there is a problem to upload a Sample", exCrash.Message + "Do you want to jump to the next Sample?", "Yes", "No");
                                if (!jump)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // After a successful post, the sample's flag is cleared and
                                // stored. Any pending combination for idAssessment with the same
                                // plot and sample number is also marked uploaded, since the image
                                // post already carried its combinations.
                                exCrash = null;
                                //CHANGE FOR UPLOAD
                                sample.forUpload = false;
                                dataService.UpdateSampleForUpload(sample);
                                bUpload = true;
                                //Get Combination from PC
                                if (listComb != null && listComb.Count > 0)
                                {
                                    foreach (var item in listComb)
                                    {
                                        if (item.IsUpload == false && item.AssessmentId == idAssessment && item.NumPlot == sample.PlotNumber && item.NumSample == sample.SampleNumber)
                                        {
                                            item.IsUpload = true;
                                            await dataService.UpdateCombinationUpload(item);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // When at least one sample was posted and RepeatMessage is false, the popup is
                // closed, a success alert is shown, and IsYesEdit and IndListAss are set.
                // AddDataCarosuel runs for ASSESSMENT uploads after a success, and always when
                // nothing was posted.
                if (listSamples != null)
                {
                    if (listSamples.Count() > 0)
                    {
                        if (bUpload == true)
                        {

                            if (RepeatMessage == false)
                            {
                                await TryPopAsyncMopupService();
                                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Upload ok", "All Samples have been correctly uploaded", "ACCEPT");
                                IsYesEdit = true;
                                IndListAss = 0;
                            }

                            if (typeUploadIV == "ASSESSMENT")
                            {
                                await AddDataCarosuel();
                            }
                        }
                        else
                        {
                            await AddDataCarosuel();
                        }
                    }
                }
                #region GENERAL VIEWS

                // General views follow only when typeUploadIV is "ASSESSMENT", using the
                // typeUploadGB and idTrialUploadGB fields. The early returns above skip this step.
                if (typeUploadIV == "ASSESSMENT")
                {
                    await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, idAssessment, null);
                }


                #endregion

            }
            catch (Exception ex)
            {
                // Handles errors like UploadGeneralImage but resets no busy flags, and here the
                // retry is awaited. A retry reuses the same listSamples, which already holds the
                // remapped ids and the appended samples.
                Crashes.TrackError(ex);
                if (ex.Message.Contains("A task was canceled"))
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Network error", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        await UploadAll(idAssessment, listSamples);
                    }
                }
                else if (ex.Message.Contains("Cannot access a disposed object"))
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Server is not responding", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        await UploadAll(idAssessment, listSamples);
                    }
                }
                else if (ex.Message.Contains("An error ocurred"))
                {
                    await Application.Current.MainPage.DisplayAlert("Error Upload", "Internet connection failed", "ACCEPT");
                    var answer = await Application.Current.MainPage.DisplayAlert("Internet connection failed", "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        await UploadAll(idAssessment, listSamples);
                    }
                }
                else
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Upload error", ex.Message + "Do you want to retry?", "Yes", "No");
                    if (answer == true)
                    {
                        await UploadAll(idAssessment, listSamples);
                    }
                }
            }
        }


        /// <summary>
        /// Counts the general images and videos still pending for the given trial and assessment,
        /// using the same eligibility rules as UploadGeneralImage. Returns true when at least one
        /// exists and then also sets BoolUploadGeneral to true; it never sets that flag to false.
        /// </summary>
        public async Task<bool> ExitImgVidGeneral(long idTrial, long idAssessment)
        {
            int total = 0;

            List<GeneralImage> generalImages = await LoadGeneralImageFromBD(idTrial, idAssessment);
            List<GeneralVideo> generalVideos = await dataService.GetGeneralVideoBD(idTrial, idAssessment);

            foreach (var itemImage in generalImages)
            {
                if (itemImage.forUpload == true && itemImage.ImageLocal.ToLower() != "noimages.png")
                {
                    total++;
                }
            }

            foreach (var itemVideo in generalVideos)
            {
                if (itemVideo.forUpload == true && itemVideo.ImageLocal != null)
                {
                    total++;
                }
            }
            // Images and videos are counted together, so one pending video on its own is enough to
            // return true.
            if (total > 0)
            {
                BoolUploadGeneral = true;
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
