/*
 * Uploads an assessment's locally stored data to a REST server and records general videos for it.
 * UploadGeneralImage checks the server, the Wi-Fi setting and the login cookies, and pushes
 * pending assessment edits. It then posts each pending general image and video as multipart form
 * data and clears its forUpload flag when the post succeeds. GoUploadSamplesAssessment walks
 * ListAssessment through the shared IndListAss index and calls itself for the next assessment.
 * When the samples are done it moves to the general-views phase through ExitImgVidGeneral and
 * goUploadImaVidGenAssessment, and it ends with NextTrialUpload or SeeUploadMen. goCombination
 * opens the combination editor or, depending on IconCombination, hands over to GoVideo, which
 * stores a new video under the lowest free video number.
 */
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.EditCombinations;
using Microsoft.Maui.Platform;
using MiroLix.Views;
using MiroLix.Views.EditCombinations;
using Mopups.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using static Microsoft.Maui.ApplicationModel.Permissions;
using System.Threading.Tasks;
using Application = Microsoft.Maui.Controls.Application;
using Microsoft.AppCenter.Crashes;
using static MiroLix.Common.PageExtensions;
using Microsoft.Maui.Controls;
using System.Net.NetworkInformation;
using Plugin.Media;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel: INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the whole general-media upload for one assessment: guards, pending edits, images,
        /// then videos. Any exception lands in the catch block, which can start the upload again
        /// from the top.
        /// </summary>
        public async Task UploadGeneralImage( long idTrial, long idAssessment, string codeTrial)
        {
            try
            {
                // The target goes into view-model state. boolCancelUpload is reset so both upload
                // loops run unless it turns true during one of the awaits below. PenUpload, the "n
                // / total" progress text, starts empty.
                IdTrial = idTrial;
                IdAssessment = idAssessment;
                CodePopup = codeTrial;
                boolCancelUpload = false;
                PenUpload = "";

                var UrlAPI = ((string)Application.Current.Resources["UrlAPI"]).ToString();

                // When the server check fails, the method shows an alert and returns before any
                // data is read or sent.
                if (!await apiService.CheckConnectionAsync(UrlAPI))
                {
                    await Application.Current.MainPage.DisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                    return;
                }

                var appSettings = await _appSettingsService.GetAppSettings();
                // The upload is refused only when the setting is on and no connection profile is
                // WiFi, for example a phone on cellular data alone.
                if (appSettings.UploadImagesOnlyWithWifi && !Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi))
                {
                    await Application.Current.MainPage.DisplayAlert("Upload only with wifi", "You have configured the upload only with wifi connection", "Accept");
                    return;
                }

                // Log in again only when no cookies are held, using the last user name and
                // password stored in secure storage.
                if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
                {
                    var url = ((string)Application.Current.Resources["UrlAPI"]).ToString();
                    var Prefix = ((string)Application.Current.Resources["PrefAPI"]).ToString();
                    var UserLogin = Microsoft.Maui.Storage.Preferences.Get("LastUserName", "");
                    var Password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url, Prefix, "/auth/login/", UserLogin, Password);

                    var uri = new Uri(url + Prefix + "/auth/login/");
                    MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
                }

                // Pending assessment edits go up before any media. The first edit that
                // goUploadSamplesAssessment cannot save stops the whole method, so no image or
                // video is posted in that run.
                List<Assesment> listAssessmentUpdate = await dataService.UpdateAssessmentPendingUpload();

                if (listAssessmentUpdate != null && listAssessmentUpdate.Count > 0)
                {
                    foreach (Assesment ea2 in listAssessmentUpdate)
                    {
                        bool boolRepeat = await goSaveAssessmentUp(ea2.Id, ea2.EvNumber, ea2.EvDate, ea2.Comment);
                        if (!boolRepeat)
                        {
                            await Application.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                            return;
                        }
                    }
                }

                bool bUpload = false;

                int cont = 0;

                int total = 0;

                List<GeneralImage> generalImages;

                generalImages = await LoadGeneralImageFromBD(idTrial, idAssessment);

                List<GeneralVideo> generalVideos;

                generalVideos = await dataService.GetGeneralVideoBD(idTrial, idAssessment);

                // total uses the same filters as the two upload loops, so 3 pending images and 2
                // pending videos show progress from "1 / 5" to "5 / 5".
                foreach (GeneralImage gI in generalImages)
                {
                    if (gI.forUpload && gI.ImageLocal.ToLower() != "noimages.png")
                    {
                        total++;
                    }
                }

                foreach (GeneralVideo gV in generalVideos)
                {
                    if (gV.forUpload && gV.ImageLocal != null)
                    {
                        total++;
                    }
                }

                // boolCancelUpload is checked per item, so a cancel skips the items still waiting
                // but does not interrupt a post already in flight.
                foreach (GeneralImage gI in generalImages)
                {
                    if (gI.forUpload && gI.ImageLocal.ToLower() != "noimages.png" && boolCancelUpload == false)
                    {
                        long idAssess = gI.AssessmentId;
                        HttpContent strContentIdAssessment = new StringContent(idAssess.ToString());
                        HttpContent strLong = null;
                        HttpContent strLat = null;
                        HttpContent strAlt = null;
                        HttpContent strDeg = null;

                        // A coordinate of exactly 0 counts as absent and is not sent. Values keep
                        // up to seven decimals with trailing zeros dropped, and any comma becomes
                        // a period, so 2.50 under a comma-decimal culture is sent as "2.5".
                        if (gI.Longitude != 0)
                        {
                            strLong = new StringContent((gI.Longitude).ToString("0.#######").Replace(",", "."));
                        }
                        if (gI.Latitud != 0)
                        {
                            strLat = new StringContent((gI.Latitud).ToString("0.#######").Replace(",", "."));
                        }
                        if (gI.Altitude != null && gI.Altitude != 0)
                        {
                            strAlt = new StringContent(((double)gI.Altitude).ToString("0.#######").Replace(",", "."));
                        }
                        // The degree sign is stripped before sending, so "270º" goes up as "270"
                        // in the angle field.
                        if (gI.DegreesImage != null)
                        {
                            var strdeg = gI.DegreesImage.Replace("º", "");
                            strDeg = new StringContent(gI.DegreesImage.Replace("º", ""));
                        }

                        // cont counts items as they are attempted, not only successful ones, so
                        // the progress text still advances past a failed item.
                        cont++;

                        PenUpload = cont.ToString() + " / " + total.ToString();

                        // A null path is replaced by " ". A missing or unreadable file throws and
                        // ends in the catch block, which offers a retry of the whole upload.
                        var file = File.ReadAllBytes(gI.ImageLocal == null ? " " : gI.ImageLocal);
                        // An empty file is skipped without a post and keeps forUpload set, so a
                        // later run tries it again.
                        if (file.Length > 0)
                        {
                            var byteContent1 = new ByteArrayContent(file);
                            var content = new MultipartFormDataContent();
                            // The server receives the bytes in the "file" part, named image plus
                            // the record Id plus .jpg, and the assessment Id in the "assessment"
                            // part.
                            content.Add(byteContent1, "file", "image" + gI.Id + ".jpg");
                            content.Add(strContentIdAssessment, "assessment");

                            // Optional location fields are added only when their content was built
                            // above, so a record without coordinates sends just the file and the
                            // assessment.
                            if (gI.Longitude != 0 && strLong != null)
                            {
                                content.Add(strLong, "longitude");
                            }
                            if (gI.Latitud != 0 && strLat != null)
                            {
                                content.Add(strLat, "latitude");
                            }
                            if (gI.Altitude != null && gI.Altitude != 0 && strAlt != null)
                            {
                                content.Add(strAlt, "altitude");
                            }
                            if (gI.DegreesImage != null && strDeg != null)
                            {
                                content.Add(strDeg, "angle");
                            }

                            // PostAsync returns a wrapper, and Entity.success decides whether this
                            // image counts as uploaded.
                            var addSample = await _restClientService.PostAsync<Response>("/import/general_image/", content);

                            // On failure the user chooses. Yes moves on to the next image and
                            // leaves this one pending. No clears IsRunning and IsEnable and leaves
                            // the image loop, but the video loop below still runs.
                            if (!addSample.Entity.success)
                            {
                                if (await Application.Current.MainPage.DisplayAlert("Upload general image error: there is a problem with the image", "Do you want to try with the rest of images?", "Yes", "No"))
                                {
                                    continue;
                                }
                                else
                                {
                                    IsRunning = false;
                                    IsEnable = false;
                                    break;
                                }
                            }
                            else
                            {
                                // Clearing forUpload and saving it keeps this image out of both
                                // later counts and later uploads. bUpload records that at least
                                // one item went up.
                                gI.forUpload = false;
                                dataService.UpdateGeneralImageForUpload(gI);
                                bUpload = true;
                            }
                        }
                    }
                }

                // Videos follow the same flow as images. Only the assessment Id goes with the
                // file, and no location or angle fields are sent.
                foreach (GeneralVideo gV in generalVideos)
                {
                    if (gV.forUpload && gV.ImageLocal != null && boolCancelUpload == false)
                    {
 
                        long idAssess = gV.AssessmentId;
                        HttpContent strContentIdAssessment = new StringContent(idAssess.ToString());

                        cont++;

                        PenUpload = cont.ToString() + " / " + total.ToString();

                        // The posted bytes are those of this first read. The second read only
                        // decides, by its length, whether the video is sent at all.
                        byte[] bytes = File.ReadAllBytes(gV.ImageLocal == null ? " " : gV.ImageLocal);

                        var content2 = new ByteArrayContent(bytes, 0, bytes.Length);
                        byte[] fileVideo = File.ReadAllBytes(gV.ImageLocal == null ? " " : gV.ImageLocal);
                        if (fileVideo.Length > 0)
                        {
                            var byteContent2 = new ByteArrayContent(fileVideo);
                            var content = new MultipartFormDataContent();
                            // The video part uses the same field name and naming pattern as
                            // images: image plus Id plus .jpg.
                            content.Add(content2, "file", "image" + gV.Id + ".jpg");
                            content.Add(strContentIdAssessment, "assessment");
                            var addSample = await _restClientService.PostAsync<Response>($"/import/general_video/", content);

                            if (!addSample.Entity.success)
                            {
                                if (await Application.Current.MainPage.DisplayAlert("Upload general video error: there is a problem with the video", "Do you want to try with the rest of images/videos?", "Yes", "No"))
                                {
                                    continue;
                                }
                                else
                                {
                                    // Choosing No here only leaves the video loop. Unlike the
                                    // image branch, IsRunning and IsEnable are not changed.
                                    break;
                                }
                            }
                            else
                            {
                                gV.forUpload = false;
                                await dataService.UpdateGeneralVideoForUpload(gV);
                                bUpload = true;
                            }
                        }
                    }
                }
                // Since && binds tighter than ||, this asks whether either list has entries. The
                // success alert and carousel refresh then appear only if at least one item was
                // actually uploaded.
                if (generalImages != null && generalImages.Count > 0 || generalVideos != null && generalVideos.Count > 0)
                {
                    if (bUpload)
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Upload General Views", "The photos/videos has been uploaded into the remote database", "ACCEPT"); 

                        await AddDataCarosuel();
                    }
                }
            }
            catch (Exception ex)
            {
                // The carousel is refreshed and the error reported before the user is asked
                // anything, so the displayed media match the local records even after a failure.
                await AddDataCarosuel();
                Crashes.TrackError(ex);

                // The exception message picks the prompt. An HttpClient timeout, for example,
                // surfaces as a task-canceled exception whose message contains "A task was
                // canceled".
                if (ex.Message.Contains("A task was canceled"))
                {
                    // A retry calls UploadGeneralImage and starts over at the guards. Items
                    // already uploaded have forUpload cleared, so they are not sent again.
                    if (await Application.Current.MainPage.DisplayAlert("Network error", "Do you want to retry?", "Yes", "No"))
                        await UploadGeneralImage();
                }
                else if (ex.Message.Contains("Cannot access a disposed object"))
                {
                    if (await Application.Current.MainPage.DisplayAlert("Server is not responding", "Do you want to retry?", "Yes", "No"))
                        await UploadGeneralImage();
                }
                else if (ex.Message.Contains("An error ocurred"))
                {
                    // This branch shows two dialogs in a row: a notice first, then the retry
                    // question.
                    await Application.Current.MainPage.DisplayAlert("Error Upload", "Internet connection failed", "ACCEPT");
                    if (await Application.Current.MainPage.DisplayAlert("Internet connection failed", "Do you want to retry?", "Yes", "No"))
                        await UploadGeneralImage();
                }
                else
                {
                  if (await Application.Current.MainPage.DisplayAlert("Upload error", "Do you want to retry?", "Yes", "No"))
                    await UploadGeneralImage();
                }
            }

        }

        /// <summary>
        /// Handles the sample upload of the assessment at IndListAss, then calls itself for the
        /// next one. The call depth therefore grows with the number of assessments left in
        /// ListAssessment.
        /// </summary>
        public async Task GoUploadSamplesAssessment(long idTrial, long idAssessment, string codeTrial, string evNumber)
        {
            try
            {
                IsYesEdit = true;
                IsOkEdit = false;
                // Once the samples phase has been switched off, the method only continues in "ALL"
                // mode, moving to the next trial. Otherwise it returns.
                if (IsSamplesUpload == false)
                {
                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {
                        await NextTrialUpload();
                    }
                    return;
                }
                IdTrial = idTrial;
                IdAssessment = idAssessment;
                CodePopup = codeTrial;

                // A null code is looked up in the local database. When that also fails, the API
                // lookup further down takes over.
                if (codeTrial==null)
                {
                    Trial tr = await dataService.GetTrailId(idTrial);

                    if (tr != null)
                    {
                        CodePopup = tr.Code;
                    }
                }
                EvNumberPopup = evNumber;

                List<Sample> sampleUpload = new List<Sample>();
                List<Sample> samplesAssessment;

                samplesAssessment = await dataService.GetSamplesBD(idTrial, idAssessment);

                List<Sample> sampleResult = new List<Sample>();

                // A sample is a candidate when it is pending with an image other than
                // noimages.png, or when its Combinations has length 4 or more, whatever its flag.
                // The titles below treat length 4 or more as completed.
                foreach (Sample sa in samplesAssessment)
                {
                    if ((sa.forUpload && sa.ImageLocal.ToLower() != "noimages.png") || sa.Combinations.Length >= 4)
                    {
                        sampleUpload.Add(sa);
                    }
                }

                List<CombinationsBD> combinationsEdit = await dataService.GetCombinationBD(idAssessment);

                // Picks the first stored combination that is not an image, not yet uploaded, and
                // longer than 3. Its presence raises the second warning.
                CombinationsBD combinationEdit = combinationsEdit.Find(x => x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);

                // When this assessment has neither candidate samples nor such a combination,
                // IndListAss advances to the next assessment.
                if (sampleUpload == null || sampleUpload.Count < 1)
                {
                    if (combinationEdit == null)
                    {
                            IndListAss = IndListAss + 1;
                            if (IndListAss < ListAssessment.Count)
                            {
                                await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id,
                                    ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                            }
                            else
                            {
                                // After the last assessment, the general-views phase begins. The
                                // scan restarts at index 0, and the first assessment with general
                                // images or videos gets the upload popup.
                                IsSamplesUpload = false;
                                IndListAss = 0;
                                while (ListAssessment.Count > IndListAss)
                                {
                                    if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                                    {
                                        await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                                        return;
                                    }
                                    IndListAss++;
                                }

                                // When no assessment has general media, "ALL" mode moves to the
                                // next trial and any other mode shows the summary.
                                if (AllListAssessment != null && typeUploadIV == "ALL")
                                    {
                                        await NextTrialUpload();
                                    }
                                    else
                                    {
                                        await SeeUploadMen();
                                    }
                            }

                        return;
                    }
                }
                // Warning 1: a pending sample of this assessment that has an image but a
                // Combinations shorter than 4.
                var samplesUploadUncomp = sampleUpload.Find(x => x.forUpload == true && x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length < 4 && x.AssessmentId == idAssessment);

                if (samplesUploadUncomp != null)
                {
                    IsVisibleMenssage1 = true;
                }
                else
                {
                    IsVisibleMenssage1 = false;
                }
                if (combinationEdit != null)
                {
                    IsVisibleMenssage2 = true;
                }
                else
                {
                    IsVisibleMenssage2 = false;
                }

                // Warning 3 comes from SeeMensajeNoImageNoValue over all of the assessment's
                // samples, not only the candidates.
                bool isMessageNoImage = await SeeMensajeNoImageNoValue(idAssessment, samplesAssessment);

                IsVisibleMenssage3 = isMessageNoImage;

                // sampleComplet is a pending sample of this assessment with an image and a full
                // Combinations. It chooses the popup title below, and warning 3 alone opens the
                // popup only when such a sample exists.
                var sampleComplet = sampleUpload.Find(x => x.forUpload == true && x.ImageLocal.ToLower() != "noimages.png" && x.Combinations.Length >= 4 && x.AssessmentId == idAssessment);
                if (CodePopup == null)
                {
                    // The API result is also kept in this.trial.
                    Trial trial = await LoadTrialIdFromAPI(idTrial);
                    this.trial = trial;
                    if (this.trial != null)
                    {
                        if (this.trial.Code != null)
                        {
                            CodePopup = this.trial.Code;
                        }
                    }
                }

                // Any warning opens the message popup and returns without advancing IndListAss, so
                // the next assessment is not started from here. When RepeatMessage is set, the Yes
                // command runs at once.
                if (IsVisibleMenssage1 == true || IsVisibleMenssage2 == true || (IsVisibleMenssage3 == true && sampleComplet != null))
                {
                    BoolUploadSample = true;
                    if (sampleComplet != null)
                    {
                        TitleUpload = "There are completed Samples, but there are also uncompleted Samples:";
                    }
                    else
                    {
                        TitleUpload = "There are uncompleted Samples:";
                    }
                    isPopopUploadDelete = true;

                    await MopupService.Instance.PushAsync(new PopupUploadMessageEdit(), true);

                    if (RepeatMessage)
                    {
                        await CommandYesUploadEdit();
                    }

                    return;
                }
                else
                {
                    // With no warnings and at least one pending sample, a progress popup with both
                    // buttons hidden stays open while UploadAll runs. It is then closed and the
                    // buttons restored.
                    if (sampleUpload.Find(x => x.forUpload == true) != null)
                    {
                        BoolUploadSample = true;
                        IsYesEdit = false;
                        IsOkEdit = false;
                        IndicatorMessageEdit = true;
                        TitleUpload = "All Samples have been completed";
                        await MopupService.Instance.PushAsync(new PopupUploadMessageEdit(), true);

                        await UploadAll(idAssessment, sampleUpload);
                        await TryPopAsyncMopupService();
                        IsYesEdit = true;
                        IndicatorMessageEdit = false;
                    }
                }
                // Advancing here also covers the case where nothing was pending but no warning
                // applied. The last assessment ends in NextTrialUpload for "ALL" mode or in the
                // summary.
                IndListAss = IndListAss + 1;
                if (IndListAss < ListAssessment.Count())
                {
                    await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id,
                        ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                }
                else
                {
                    if (AllListAssessment != null && typeUploadIV == "ALL")
                    {
                        await NextTrialUpload();
                    }
                    else
                    {
                        await SeeUploadMen();
                    }
                }
            

            }
            catch (Exception ex)
            {
                // Errors are logged and reported but not shown to the user, and the walk through
                // the remaining assessments stops at this point.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Crashes.TrackError(ex);
            }

        }

        /// <summary>
        /// Skips the samples phase and goes straight to general views. It scans ListAssessment from
        /// index 0 and opens the general upload popup for the first assessment that has general
        /// images or videos.
        /// </summary>
        public async Task goUploadGeneralViewsAssessment(long idTrial, long idAssessment, string codeTrial, string evNumber)
        {
            try
            {
                IsSamplesUpload = false;
                IndListAss = 0;
                IndicatorMessageEdit = true;
                while (ListAssessment.Count() > IndListAss)
                {
                    if (await ExitImgVidGeneral(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id))
                    {
                        await goUploadImaVidGenAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
                        return;
                    }
                    IndListAss++;
                }
                // When no assessment has general media, "ALL" mode moves to the next trial.
                // Otherwise the user is told there is nothing to upload and the top popup, if any,
                // is closed.
                if (AllListAssessment != null && typeUploadIV == "ALL")
                {
                    await NextTrialUploadGeneralViews();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
                    if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                    {
                        await Mopups.Services.MopupService.Instance.PopAsync(true);
                    }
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
        /// Fetches trials filtered by Id, for example "/info/trials/?trial=12", and returns the
        /// first entry whose Id equals trialId, or null when none matches.
        /// </summary>
        private async Task<Trial> LoadTrialIdFromAPI(double trialId)
        {
            var url = "/info/trials/";
            url = url + "?trial=" + trialId.ToString();

            var response = await _restClientService.GetAsync<TrialResponse>(url);
            Response responseTrials = new Response
            {
                IsSuccess = true,
                Result = response.Entity,
            };

            if (!responseTrials.IsSuccess)
            {
                await Application.Current.MainPage.DisplayAlert("Error", responseTrials.Message, "Accept");
                return null;
            }

            TrialResponse TrialResult = (TrialResponse)responseTrials.Result;

            Trial trialMock = new Trial();

            // Sorts by the date part of the latest assessment date and then by Id, both
            // descending. The entry returned is therefore the first match in that order.
            TrialResult.Trials = TrialResult.Trials.OrderByDescending(ev => 
                 (ev.Latest_assessment_date_ignoring_samples.Date.Ticks, Convert.ToInt64(ev.Id))).ToList(); //Order by latest assessment date.

            foreach (Trial item in TrialResult.Trials)
            {
                if (item.Id == trialId)
                    return item;
            }
            return null ;
        }

        /// <summary>
        /// Prepares the general-views popup for one assessment: the evaluation number, the trial
        /// code (from the local database when none is given) and the question text. It then pushes
        /// the popup with the busy indicator off.
        /// </summary>
        public async Task goUploadImaVidGenAssessment(long idTrial, string codeTrial, string evNumber)
        {
            EvNumberPopup = evNumber;

            CodePopup = codeTrial;
            if (codeTrial == null)
            {
                Trial tr = await dataService.GetTrailId(idTrial);

                if (tr != null)
                {
                    CodePopup = tr.Code;
                }
            }
            
            if (typeUploadIV == "ALL")
            {
                TextUpdateGeneral = "Do you want to upload the General Images and Videos of the Assessment?";
            }
            else if (typeUploadIV == "TRIAL")
            {
                TextUpdateGeneral = "Do you want to upload the General Images and Videos of the Assessment?";
            }
            else
            {
                TextUpdateGeneral = "Do you want to upload the General Images and Videos of the Assessment?";
            }
            isPopopUploadDelete = true;
            IndicatorMessageEdit = false;
            await MopupService.Instance.PushAsync(new PopupUploadMessageGeneral(), true);
        }

        /// <summary>
        /// Picks the lowest video number from 1 upward that no stored video of this assessment
        /// uses. With numbers {1, 2, 4} the search stops at 3, with {1, 2, 3} it reaches 4, and
        /// with no videos it keeps 1.
        /// </summary>
        public async Task GoVideo()
        {
            try
            {
                List<GeneralVideo> generalVideos = await dataService.GetGeneralVideoBD(trial.Id, Assesment.Id);

                int numVideo = 1;

                bool breakV = false;

                while (numVideo <= generalVideos.Count && breakV == false)
                {
                    breakV = true;
                    foreach (GeneralVideo genV in generalVideos)
                    {
                        if (genV.VideoNumber == numVideo)
                        {
                            breakV = false;
                            break;
                        }
                    }
                    if (breakV)
                    {
                        break;
                    }
                    numVideo++;
                }

                // The file name combines trial Id, assessment Id and video number, for example
                // AF_V_12_34_3. Any slash becomes an underscore so the name stays one path
                // segment.
                string nameVideo = "AF_V_" + trial.Id.ToString() + "_" + Assesment.Id.ToString() + "_" + numVideo.ToString();
                nameVideo = nameVideo.Replace('/', '_');

                // When the device reports no capture support, nothing happens, not even the
                // gallery choice.
                if (MediaPicker.Default.IsCaptureSupported)

                {
                    string selCamGal = "Cancel";
                    // While isSampleImages is true, no choice is offered and selCamGal stays
                    // "Cancel", so the method returns.
                    if (isSampleImages == false)
                    {
                        selCamGal = await Application.Current.MainPage.CustomDisplayActionSheet("General video", "Cancel", "", "Do you want to record new video or select video from gallery?", "Record video", "Select from gallery");
                    }

                    if (selCamGal == null || selCamGal == "Cancel")
                    {
                        return;
                    }


                    FileResult? video = null;
                    if (selCamGal == "Record video")
                    {
                        video = await MediaPicker.Default.CaptureVideoAsync();
                    }
                    else
                    {
                        video = await MediaPicker.Default.PickVideoAsync();
                    }



                    if (video != null)
                    {
                        var folder = FileSystem.AppDataDirectory;
                        Directory.CreateDirectory(folder);
                        // The video is copied into app data as .mp4, replacing any file of the
                        // same name. The source is then deleted if possible, and a failed delete
                        // is ignored.
                        var imagePath = folder + "/" + nameVideo + ".mp4";

                        if (File.Exists(imagePath))
                        {
                            File.Delete(imagePath);
                        }

                        File.Copy(video.FullPath, imagePath);

                        try
                        {
                            File.Delete(video.FullPath);
                        }
                        catch (Exception)
                        {
                        }

                        string path = folder;
                        Directory.CreateDirectory(folder);
                        // Any existing file at this .jpg path is removed before the record is
                        // written.
                        string localFilePath = path + nameVideo + ".jpg";

                        if (File.Exists(localFilePath))
                        {
                            File.Delete(localFilePath);
                        }

                        // The record is saved with forUpload set, so the next UploadGeneralImage
                        // counts it and posts it. The carousel is then refreshed to show it.
                        GeneralVideo gVideo = new GeneralVideo()
                        {
                            AssessmentId = this.Assesment.Id,
                            TrialId = this.trial.Id,
                            ImageLocal = imagePath,
                            ImageUpload = "",
                            forUpload = true,
                            VideoNumber = numVideo
                        };

                        await dataService.Insert(gVideo);

                        await AddDataCarosuel();
                    }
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
        /// Entry point of the combination button. An empty IconCombination does nothing, any icon
        /// other than the list icon records a video instead, and IsWaiting blocks a second run
        /// while one is in progress.
        /// </summary>
        public async Task goCombination()
        {
            try
            {
                VisibleKey = false;

                if (IconCombination == "")
                {
                    return;
                }
                if (IconCombination != "ic_list_alt.png")
                {
                    await GoVideo();
                    return;
                }

                if (IsWaiting)
                {
                    return;
                }

                var UrlAPI = ((string)Application.Current.Resources["UrlAPI"]).ToString();

                var statusServer = await apiService.CheckConnectionAsync(UrlAPI);
                var accessNetwork = Connectivity.NetworkAccess == NetworkAccess.Internet;

                // The wait for previous values applies only when both the server and the internet
                // are reachable. It polls once a second, at most 60 times, then goes on even if
                // gettingPrevValues is still set.
                if (statusServer && accessNetwork)
                {
                    IsWaiting = true;

                    if (gettingPrevValues)
                    {
                        await Application.Current.MainPage.DisplayAlert("", "Please wait until the reception of the evaluations of the previous Assessment has been completed", "Continue");
                        var cont = 0;

                        while (gettingPrevValues && cont < 60)
                        {
                            await Task.Delay(1000);
                            cont++;
                        }
                        IsWaiting = false;
                    }
                }

                _mensajeCompletedPlots = false;

                // When the trial still needs a position, the user's answer is stored for it
                // through SetTrialNeedPosition.
                if (await _trialPositionService.TrialNeedSetPosition(trial.Id))
                {
                    var answer = await Application.Current.MainPage.CustomDisplayAlert("Trial Location", "The Trial Location is going to be set to your current location, do you agree?", "YES", "NO");
                    _trialPositionService.SetTrialNeedPosition(trial.Id, answer);
                }

                // The data is loaded first, filters are built from it, and only then is the first
                // element selected, so that selection sees the initialised filters.
                var EditCombinationsData = await LoadEditCombinationsData();
                this.EditCombinationsData = EditCombinationsData;
                InitFiltersEditCombination(this.EditCombinationsData);
                await SetCombinationDataToFirstElement(this.EditCombinationsData);

                // Any open popup is closed before the editor is pushed, so the editor ends up as
                // the only popup. IsWaiting is released only after the push.
                if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
                {
                    await Mopups.Services.MopupService.Instance.PopAsync(true);
                }
                await MopupService.Instance.PushAsync(new EditCombinationView(), true);
                isPopupEditCombination = true;
                IsWaiting = false;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);

                Crashes.TrackError(ex);
                // IsWaiting is cleared on failure as well, otherwise every later tap would return
                // at the IsWaiting check.
                IsWaiting = false;
            }
        }


    }
}
