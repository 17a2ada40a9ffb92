/*
 * Pushes the current assessment's offline work to the server and then uploads its pending sample
 * images. Before anything is sent, the run checks gallery access, server reachability, the
 * Wi-Fi-only setting and the shared login cookies. It then sends assessments that were copied
 * offline, then pending assessment edits, then combinations without images, and finally each
 * pending image as a multipart form. The copy step comes first because it rewrites sample
 * assessment ids to the server's new ids, and later steps filter samples by id. The `_samples`
 * list and the `IsEnable`, `IsRunning`, `boolCancelUpload` and `bUpload` flags carry state across
 * these stages. Images whose files cannot be reached are collected and handed to
 * `CheckImageErrors` after the run.
 */
using System.ComponentModel;
using System.Linq;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Mopups.Services;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using File = System.IO.File;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Every failure ends in a dialog, and most of them offer a retry that calls this method
        /// again from the start. Any step may therefore run more than once across retries.
        /// </summary>
        public async Task UploadAll()
        {
            // Filled in the image loop and read only at the end of the method. An exception caught
            // by the outer catch still reaches that final report, but a `return` inside the try
            // skips it.
            var sampleImagesWithError = new List<Models.CheckFile.CheckFileExistModel>();
            try
            {
                // `IsEnable` works as a busy flag here. It is set when a run starts and cleared
                // when the run stops, so a call made while a run is in progress returns at once.
                if (IsEnable)
                {
                    return;
                }

                // This check sits before any flag is set, so refusing gallery access leaves the
                // page state unchanged. The user can only jump to the system settings.
                if (!await _platformService.HasGalleryFullAccess())
                {
                    if (await Application.Current.MainPage.CustomDisplayAlert("Allow access to your photos", "App need full access to the library, the Application will only access the photos taken from the App. Please go to your settings, tap \"Photos\" and enable full access.", "Open Settings", "Not now"))
                    {
                        _platformService.OpenSystemAppSettings();
                    }
                    return;
                }

                // The cancel flag is cleared so that a cancel from an earlier run does not skip
                // images in this one. The image loop reads it for each sample.
                boolCancelUpload = false;
                IsEnable = true;
                IsRunning = true;
                // `PenUpload` holds the "n / total" progress text that the image loop writes; it
                // is blanked here for the new run.
                PenUpload = "";
                // Comprobar si hay conexión con la API
                string servidor = (Application.Current.Resources["UrlAPI"]).ToString();

                // When the server at the `UrlAPI` resource is unreachable, the run ends here with
                // both busy flags cleared.
                if (!await apiService.CheckConnectionAsync(servidor))
                {
                    await Application.Current.MainPage.CustomDisplayAlert("App is working offline", "Uploading is disabled when there is no connection with the SelraVan server", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }

                var appSettings = await _appSettingsService.GetAppSettings();
                var hasWifi = Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);
                // The run is blocked only when the setting is on and no active connection profile
                // is Wi-Fi. For example, a device on both cellular and Wi-Fi passes this check.
                var wifiWarning = appSettings.UploadImagesOnlyWithWifi && !hasWifi;

                if (wifiWarning)
                {
                    await Application.Current.MainPage.CustomDisplayAlert("Upload only with wifi", "You have configured the upload only with wifi connection", "Accept");
                    IsEnable = false;
                    IsRunning = false;
                    return;
                }

                // Actualizar los cookies
                if (MainViewModel.GetInstance().cookies == null || (MainViewModel.GetInstance().cookies.Count < 1))
                {
                    var url = (Application.Current.Resources["UrlAPI"]).ToString();
                    var pref = (Application.Current.Resources["PrefAPI"]).ToString();
                    var us = Preferences.Get("LastUserName", "");
                    var pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                    // Logs in with the stored user name and password, using an empty string for
                    // either one when it is missing, to fill the cookie container shared on
                    // `MainViewModel`.
                    await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", us, pass);
                    var csrfUrl = new Uri(url + pref + "/auth/login/");
                    var csrfCookie = MainViewModel.GetInstance().cookies.GetCookies(csrfUrl).Cast<Cookie>();
                }

                // The same login is tried once more if the first attempt still left the container
                // null or empty.
                if (MainViewModel.GetInstance().cookies == null || (MainViewModel.GetInstance().cookies.Count < 1))
                {

                    var servidor1 = (Application.Current.Resources["UrlAPI"]).ToString();
                    var servidorp = (Application.Current.Resources["PrefAPI"]).ToString();
                    var us = Preferences.Get("LastUserName", "");
                    var pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";

                    await MainViewModel.GetInstance().Login.GetCookiesAsync(servidor1, servidorp, "/auth/login/", us, pass);
                    var csrfUrl = new Uri(servidor1 + servidorp + "/auth/login/");
                    var csrfCookie = MainViewModel.GetInstance().cookies.GetCookies(csrfUrl).Cast<Cookie>();
                }

                // Sincronizar las evaluaciones realizadas sin conexión
                var evnumberUpload = await dataService.GetAssessmentPendingCopy();

                if ((evnumberUpload != null) && (evnumberUpload.Count > 0))
                {
                    var mainViewM = MainViewModel.GetInstance();
                    foreach (Models.Assesment assessPC in evnumberUpload)
                    {
                        // Copies marked as cancelled are not sent.
                        if (!assessPC.CancelAssessment)
                        {
                            Assesment assess_e = await mainViewM.TrialAssessments.ExitEvalNumber(assessPC);
                            if (assess_e != null)
                            {
                                // When `ExitEvalNumber` returns an assessment, its `EvNumber`
                                // replaces the local one before the copy is requested.
                                assessPC.EvNumber = assess_e.EvNumber;
                                if (await mainViewM.TrialAssessments.GoCopyAssessment(assessPC.CopyId, assessPC.EvNumber, assessPC.EvDate, true))
                                {
                                    // After a successful copy, the new server assessment is looked
                                    // up by trial and evaluation number so that its id can replace
                                    // the local one.
                                    Models.Assesment assessNew = await mainViewM.TrialAssessments.GetAssessNew(assessPC.TrialId, assessPC.EvNumber);
                                    // If the local id swap fails, the whole run stops with the
                                    // flags cleared and no dialog is shown.
                                    if (!await dataService.SaveAssessChangeIdSample(assessPC.Id, assessNew.Id, assessPC, assessNew))
                                    {
                                        IsEnable = false;
                                        IsRunning = false;
                                        return;
                                    }
                                    // The in-memory samples are moved to the new id so that they
                                    // match the rows that were just rewritten in storage.
                                    for (int i = 0; (i < _samples.Count); i++)
                                    {
                                        if (_samples[i].AssessmentId == assessPC.Id)
                                        {
                                            _samples[i].AssessmentId = assessNew.Id;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Sincronizar los cambios realizados sin conexión
                var evaluationsUpload = await dataService.UpdateAssessmentPendingUpload();

                if ((evaluationsUpload != null) && (evaluationsUpload.Count > 0))
                {
                    foreach (Assesment assess in evaluationsUpload)
                    {
                        if (!await goSaveAssessmentUp(assess.Id, assess.EvNumber, assess.EvDate, assess.Comment))
                        {
                            await App.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                            IsEnable = false;
                            IsRunning = false;
                            return;
                        }
                    }
                }

                // Records whether anything reached the server during this run. It decides whether
                // the carousel is refreshed and whether the success message and the general-view
                // upload happen.
                var bUpload = false;
                // Comprobar combinaciones
                List<CombinationsBD> listComb = await dataService.GetCombinationBD(Assesment.Id);
                if (listComb != null)
                {
                    // Sorting by plot and then by sample means combinations are sent, and
                    // placeholders written, in plot order.
                    listComb = listComb.OrderBy(x => x.NumPlot).ThenBy(y => y.NumSample).ToList();
                }

                if ((listComb != null) && (listComb.Count > 0))
                {
                    // A snapshot of this assessment's samples, used to find a template sample for
                    // each combination.
                    var filteredSamples = _samples
                        .Where(s => s.AssessmentId == Assesment.Id)
                        .ToList();

                    foreach (CombinationsBD comb in listComb)
                    {
                        // Only combinations that are neither uploaded nor tied to an image are
                        // sent here. Image combinations are marked as uploaded later, once their
                        // image has been posted.
                        if (comb != null && !comb.IsUpload && !comb.IsImage)
                        {
                            if (!await GoSaveCombinationUp(comb))
                            {
                                await App.Current.MainPage.DisplayAlert("Error saving changes", "Changes have not been saved in the SelraVan server", "Accept");
                                IsEnable = false;
                                IsRunning = false;
                                return;
                            }

                            // The combination is marked as uploaded in memory and in storage right
                            // after the server accepts it, so a later failure will not send it
                            // again.
                            bUpload = true;
                            comb.IsUpload = true;
                            await dataService.UpdateCombinationUpload(comb);
                            // Rellenar la imagen upload

                            if (filteredSamples != null)
                            {
                                foreach (Sample sa in filteredSamples)
                                {
                                    // The first sample in the same plot serves as the template.
                                    // Its treatment, trial and `NumSamplePr` are copied into a new
                                    // sample that stands for the combination.
                                    if (sa != null && sa.AssessmentId == comb.AssessmentId && sa.PlotNumber == comb.NumPlot)
                                    {
                                        Sample sa_new = new();

                                        sa_new.AssessmentId = sa.AssessmentId;
                                        // The placeholder shows the upload icon and has no local
                                        // image. Because `forUpload` is false, the image loop will
                                        // never post it.
                                        sa_new.ImageUpload = "ic_upload_car.png";
                                        sa_new.PartRated = comb.PartRated;
                                        // Any ":.0" in the combination text becomes ":0". For
                                        // example, "2:.0" is stored as "2:0".
                                        sa_new.Combinations = comb.Combination.Replace(":.0", ":0");
                                        // `PartRateId` is parsed through its text. Text that is
                                        // not a whole number throws, which the outer catch
                                        // handles.
                                        sa_new.PartRatedId = int.Parse(comb.PartRateId.ToString());
                                        sa_new.forUpload = false;
                                        sa_new.TreatNumber = sa.TreatNumber;
                                        sa_new.TrialId = sa.TrialId;
                                        sa_new.PlotNumber = comb.NumPlot;
                                        sa_new.PlotId = comb.PlotId;
                                        sa_new.SampleNumber = comb.NumSample;
                                        sa_new.NumSamplePr = sa.NumSamplePr;
                                        sa_new.ImageLocal = "";
                                        sa_new.ImageLocalLow = "noimages.png";
                                        await dataService.InserOrReplaceSample(sa_new);
                                        // Only one placeholder is written per combination, even
                                        // when several samples share the plot.
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // Refreshes the carousel once all combinations have been handled.
                    await AddDataCarosuel();
                }

                // Subida de imagenes

                // Rellenar el _samples con los datos nuevos actualizados
                var cont = 0;
                var total = 0;

                if (_samples != null)
                {

                    // Samples are uploaded in plot and then sample order. `total` uses the same
                    // filter as the loop below, apart from the cancel check, so progress reads for
                    // example "3 / 10".
                    _samples = _samples.OrderBy(x => x.PlotNumber).ThenBy(y => y.SampleNumber).ToList();

                    foreach (Sample sub in _samples)
                    {
                        if ((sub != null) && (sub.forUpload == true) && (sub.ImageLocal.ToLower() != "noimages.png"))
                        {
                            total++;
                        }
                    }
                }

                foreach (var sample in _samples)
                {
                    // Solo subir las fotos que están pendientes, que tiene forUpload a true
                    if ((sample != null) && (sample.forUpload == true) && (sample.ImageLocal.ToLower() != "noimages.png") && !boolCancelUpload)
                    {
                        // The form parts are built before the file check. A sample that is skipped
                        // later never sends them.
                        HttpContent plotContent = new StringContent(sample.PlotId.ToString());
                        HttpContent assessmentContent = new StringContent(sample.AssessmentId.ToString());
                        HttpContent part_ratedContent = new StringContent(sample.PartRatedId.ToString());
                        HttpContent combinationsContent = new StringContent(sample.Combinations);
                        HttpContent longitudContent = null;
                        HttpContent latitudContent = null;
                        HttpContent altitudContent = null;
                        HttpContent angleContent = null;
                        HttpContent commentContent = null;

                        // Each coordinate is sent only when it is nonzero. The "0.#######" format
                        // keeps up to seven decimals, and commas are replaced by dots so that
                        // decimal-comma cultures also produce, for example, "40.4167754".
                        if (sample.Longitude != 0)
                        {
                            longitudContent = new StringContent(sample.Longitude.ToString("0.#######").Replace(",", "."));
                        }

                        if (sample.Latitud != 0)
                        {
                            latitudContent = new StringContent(sample.Latitud.ToString("0.#######").Replace(",", "."));
                        }

                        if ((sample.Altitude != null) && (sample.Altitude != 0))
                        {
                            altitudContent = new StringContent(sample.Altitude.Value.ToString("0.#######").Replace(",", "."));
                        }

                        if (sample.DegreesImage != null)
                        {
                            // The degree sign is stripped from the angle, so "45º" is sent as
                            // "45".
                            angleContent = new StringContent(sample.DegreesImage.Replace("º", ""));
                        }

                        // The counter goes up before the file checks, so the progress text also
                        // moves forward for samples that are skipped.
                        cont++;
                        PenUpload = cont.ToString() + " / " + total.ToString();
                        // A sample whose file cannot be reached is recorded for the final report
                        // and skipped without a dialog. It keeps `forUpload`, so a later run will
                        // try it again.
                        var checkImage = _platformService.CheckFileExist(sample.ImageLocal);
                        if (!checkImage.CanAccessOriginFile)
                        {
                            checkImage.CurrentSample = sample;
                            sampleImagesWithError.Add(checkImage);
                            continue; // cannot access the file
                        }

                        byte[] byteArray = null;

                        try
                        {
                            // An empty file is skipped silently and stays pending.
                            byteArray = File.ReadAllBytes(sample.ImageLocal == null ? " " : sample.ImageLocal);
                            if (byteArray.Length == 0)
                            {
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A read error is treated as a missing file when its message contains
                            // "find" or "found". Choosing retry clears the busy flags and starts a
                            // nested full run. When that run returns, this loop goes on with its
                            // next sample.
                            if (ex.Message.ToLower().Contains("find") || ex.Message.ToLower().Contains("found"))
                            {
                                // Only the file name after the last '/' is shown in the dialog; if
                                // the path has no '/', an empty name is shown.
                                var ultBar = sample.ImageLocal.LastIndexOf('/');
                                string imageUp = "";
                                if (ultBar >= 0)
                                {
                                    imageUp = sample.ImageLocal.Substring(ultBar + 1);
                                }
                                var ok = await App.Current.MainPage.DisplayAlert("Upload error:", "Image: " + imageUp + "  not found on device. Do you want to retry?", "Yes", "No");
                                if (ok)
                                {
                                    IsRunning = false;
                                    IsYesEdit = true;
                                    IsEnable = false;
                                    await UploadAll();
                                    Crashes.TrackError(ex);
                                }
                                continue;
                            }

                            // For any other read error, a retry also calls this method again, and
                            // the current loop then continues.
                            var ok1 = await App.Current.MainPage.DisplayAlert("Upload error", ex.Message + ". Do you want to retry?", "Yes", "No");
                            if (ok1)
                            {
                                await UploadAll();
                            }
                            continue;
                        }

                        var file = new ByteArrayContent(byteArray);

                        var parameters = new MultipartFormDataContent();

                        // The file part is named "image" followed by the sample id and ".jpg".
                        parameters.Add(file, "file", "image" + sample.Id + ".jpg");
                        parameters.Add(plotContent, "plot");
                        parameters.Add(assessmentContent, "assessment");
                        parameters.Add(part_ratedContent, "part_rated");
                        parameters.Add(combinationsContent, "combinations");

                        // The comment, coordinates and angle are optional form fields and are
                        // added only when they have values.
                        if (!string.IsNullOrEmpty(sample.Comment))
                        {
                            commentContent = new StringContent(sample.Comment);
                            parameters.Add(commentContent, "sample_comment");
                        }

                        if ((sample.Longitude != 0) && (longitudContent != null))
                        {
                            parameters.Add(longitudContent, "longitude");
                        }

                        if ((sample.Latitud != 0) && (latitudContent != null))
                        {
                            parameters.Add(latitudContent, "latitude");
                        }

                        if ((sample.Altitude != null) && (sample.Altitude != 0) && (altitudContent != null))
                        {
                            parameters.Add(altitudContent, "altitude");
                        }

                        if ((sample.DegreesImage != null) && (angleContent != null))
                        {
                            parameters.Add(angleContent, "angle");
                        }

                        try
                        {
                            // Posts the form to "/import/image/". Both a failed response and an
                            // exception leave the sample pending.
                            var responseAPI = await _restClientService.PostAsync<Models.Response>("/import/image/", parameters);
                            var response = responseAPI.Entity;
                            if (!response.success)
                            {
                                // On "Wrong parameters", the code checks whether the assessment
                                // still exists on the server. If it is gone, the run ends, and any
                                // open popup is closed.
                                if ((response.errors != null) && (response.errors == "Wrong parameters"))
                                {
                                    if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
                                    {
                                        await App.Current.MainPage.DisplayAlert("Assessment doesn't exist in the server database", "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded", "Accept");
                                        IsEnable = false;
                                        // Cerrar la página de carga.
                                        if (MopupService.Instance.PopupStack.Count > 0)
                                            await MopupService.Instance.PopAsync(true);

                                        return;
                                    }
                                }

                                if (bUpload)
                                {
                                    await AddDataCarosuel();
                                }

                                // For any other rejection, the user chooses between skipping to
                                // the next image and stopping. Stopping breaks out to the final
                                // block below.
                                var ok = await App.Current.MainPage.DisplayAlert("Upload error: there is a problem with the image", "Do you want to try with the rest of images?", "Yes", "No");
                                if (ok)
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
                        }
                        catch (Exception err)
                        {
                            // The exception is logged to AppCenter, and the user again chooses
                            // between skipping the sample and stopping.
                            Crashes.TrackError(err);
                            var ok = await App.Current.MainPage.DisplayAlert("Upload Error: there is a problem to upload a Sample", err.Message + "Do you want to jump to the next Sample?", "Yes", "No");
                            if (ok)
                            {
                                continue;
                            }
                            else
                            {
                                if (bUpload)
                                {
                                    await AddDataCarosuel();
                                }

                                IsRunning = false;
                                IsEnable = false;
                                break;
                            }
                        }

                        // Only a successful post reaches this point. The sample is then marked as
                        // uploaded in memory and in storage.
                        sample.forUpload = false;

                        dataService.UpdateSampleForUpload(sample);
                        bUpload = true;

                        // Stored combinations for this sample's plot and sample number are marked
                        // as uploaded. This covers the image combinations skipped earlier.
                        if ((listComb != null) && (listComb.Count > 0))
                        {
                            foreach (CombinationsBD comb in listComb)
                            {
                                if ((comb != null) && (comb.IsUpload == false) && (comb.AssessmentId == Assesment.Id) && (comb.NumPlot == sample.PlotNumber) && (comb.NumSample == sample.SampleNumber))
                                {
                                    comb.IsUpload = true;
                                    await dataService.UpdateCombinationUpload(comb);
                                }
                            }
                        }

                        // Liberar memoria
                        longitudContent = null;
                        latitudContent = null;
                        altitudContent = null;
                        angleContent = null;
                        commentContent = null;
                        byteArray = null;
                    }
                }

                // Reached when the loop finishes or stops by `break`. The busy flags are cleared
                // either way.
                IsRunning = false;
                IsEnable = false;

                //Actualizar imágenes de vista general
                if ((_samples != null) && (_samples.Count() > 0))
                {
                    if (bUpload)
                    {
                        await AddDataCarosuel();
                        // The progress popup is closed only when something was uploaded.
                        await TryPopAsyncMopupService();
                    }
                    // The success message and the general view upload happen only when this run
                    // sent at least one combination or image and was not cancelled.
                    if (bUpload && !boolCancelUpload)
                    {
                        await Application.Current.MainPage.DisplayAlert("Upload ok", "All Samples have been correctly uploaded", "ACCEPT");

                        // When no general-view upload type was set beforehand, it defaults to the
                        // assessment type with the current trial's id.
                        if (typeUploadGB == null)
                        {
                            typeUploadGB = "ASSESSMENT";
                            idTrialUploadGB = trial.Id;
                        }

                        // General-view images go up only after a successful, uncancelled run.
                        await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, Assesment.Id);
                    }
                }
                // Editing is re-enabled once the run is over.
                IsYesEdit = true;

            }
            catch (Exception ex)
            {
                // Every exception that escapes the steps above lands here. The flags are reset and
                // the carousel is refreshed before any dialog, so a retry starts a clean full run.
                IsRunning = false;
                IsYesEdit = true;
                IsEnable = false;
                await AddDataCarosuel();

                Crashes.TrackError(ex);
                // The dialog shown depends on the exception message text. Three known messages get
                // fixed wording, and any other message is shown as it is.
                if (ex.Message.Contains("A task was canceled"))
                {
                    var ok = await App.Current.MainPage.DisplayAlert("Upload error", "A task was canceled. Do you want to retry?", "Yes", "No");
                    if (ok)
                    {
                        await UploadAll();
                    }
                }
                else
                {
                    if (ex.Message.Contains("Cannot access a disposed object"))
                    {
                        var ok = await App.Current.MainPage.DisplayAlert("Upload error", "Cannot access a disposed object. Do you want to retry?", "Yes", "No");
                        if (ok)
                        {
                            await UploadAll();
                        }
                    }
                    else
                    {
                        if (ex.Message.Contains("An error ocurred"))
                        {
                            // For this message, a connection notice comes first and the retry
                            // question follows it.
                            await App.Current.MainPage.DisplayAlert("Error Upload", "Internet connection failed", "ACCEPT");
                            var ok = await App.Current.MainPage.DisplayAlert("Upload error", "An error ocurred. Do you want to retry?", "Yes", "No");
                            if (ok)
                            {
                                await UploadAll();
                            }
                        }
                        else
                        {

                            var ok = await App.Current.MainPage.DisplayAlert("Upload error", ex.Message + ". Do you want to retry?", "Yes", "No");
                            if (ok)
                            {
                                await UploadAll();
                            }
                        }
                    }
                }
            }

            // Runs after the try/catch, so a run that ended on a caught exception still reports
            // any inaccessible images it gathered.
            CheckImageErrors(sampleImagesWithError);
        }

        /// <summary>
        /// Declared `async void`, so `UploadAll` does not wait for this dialog or the navigation it
        /// starts. Nothing happens when the list is empty. Otherwise the user may open a fix
        /// screen: a view model initialised with the list is stored on `MainViewModel` before the
        /// page is pushed.
        /// </summary>
        private async void CheckImageErrors(List<Models.CheckFile.CheckFileExistModel> sampleImagesWithError)
        {
            if (sampleImagesWithError.Any())
            {
                var ok = await Application.Current.MainPage.DisplayAlert("Images not found", $"Some images ({sampleImagesWithError.Count}) could not be found. Please, try to fix the issue and you'll be able to confirm each image and try to upload it.", "Fix issue", "Cancel");
                if (ok)
                {
                    var viewModel = new FixImages.FixImagesViewModel();
                    viewModel.Init(sampleImagesWithError);
                    MainViewModel.GetInstance().FixImages = viewModel;
                    App.Current.MainPage.Navigation.PushAsync(new Views.FixImages.FixImagesPage());
                }
            }
        }
    }
}
