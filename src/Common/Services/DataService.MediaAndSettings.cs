/*
 * Removes locally captured sample images, general images and videos, and evaluations that were
 * never uploaded from the SQLite store, for either a trial or an assessment, and reads and writes
 * single-row settings records. The delete methods share one pattern: they query rows still flagged
 * forUpload, confirm through alerts on the main page, delete each row by its ImageLocal path, and
 * delete the file only on Android. Most of them return a status string for the caller to branch
 * on, and the trial and assessment variants spell these strings differently ("NoImage" versus
 * "No_Image"). Deleting a sample shifts higher SampleNumber values down by one. Every method uses
 * the shared connection field of this partial class. The delete methods catch exceptions, log them
 * with Crashes.TrackError and turn them into a status, while the Exit* and settings methods let
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Devices;
using MiroLix.Models;
using MiroLix.Models.Database;
using SQLite;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Deletes a trial's unuploaded sample images and returns "NoImage" when none qualify,
        /// "NoDelete" when the user answers No, "Delete" after the loop, or "Error" when any step
        /// throws. When bMessage is false, no alert is shown and deletion goes ahead; message is
        /// the alert body.
        /// </summary>
        public async Task<string> DeleteImagesTrial(long trialId, string message, bool bMessage)
        {
            try
            {
                // Only rows still flagged forUpload whose ImageLocal is not the placeholder name
                // qualify. LOWER makes the placeholder check case-insensitive, so 'NoImages.PNG'
                // is excluded as well.
                var sampleItems = await connection.QueryAsync<Sample>("Select * from [Sample] where ((TrialId == ?) AND (forUpload == true) AND (LOWER(ImageLocal) != 'noimages.png'))", trialId);
                if (sampleItems.Count > 0)
                {
                    // Starts as true so that callers passing bMessage false delete without being
                    // asked.
                    var bDelete = true;
                    if (bMessage)
                    {
                        var response = await App.Current.MainPage.DisplayAlert("Delete all Samples", message, "Yes", "No");
                        bDelete = response;
                    }
                    if (bDelete)
                    {
                        foreach (var item in sampleItems)
                        {
                            // Matches on ImageLocal alone, so every Sample row sharing this path
                            // is removed, not just one.
                            await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", item.ImageLocal);

                            var lFirst = sampleItems.Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            // Loads detached copies of the Sample rows in the same assessment,
                            // plot and part whose SampleNumber is higher than the key taken from
                            // lFirst[0].
                            var lResult = (await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId==?) AND (PlotNumber==?) AND (SampleNumber > ?) AND (PartRatedId==?))", lFirst[0].AssessmentId, lFirst[0].PlotNumber, lFirst[0].SampleNumber, lFirst[0].PartRatedId)).Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            foreach (var item2 in lResult)
                            {
                                // Each of those rows moves down one place. For example, with rows
                                // 3 and 4 above key 2, row 3 becomes 2 and row 4 becomes 3. The
                                // update finds each row by the old number read before the change.
                                var lNewValSamp = item2.SampleNumber - 1;
                                await connection.QueryAsync<Sample>("update [Sample] set  SampleNumber = ? where ((AssessmentId==?) AND (PartRatedId==?) AND (PlotNumber==?) AND (SampleNumber==?))", lNewValSamp, item2.AssessmentId, item2.PartRatedId, item2.PlotNumber, item2.SampleNumber);

                                // The CombinationsBD row with the same old sample number is
                                // renumbered the same way. This table names its columns
                                // PartRateId, NumPlot and NumSample.
                                await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set NumSample = ? where ((AssessmentId==?) AND (PartRateId==?) AND (NumPlot==?) AND (NumSample==?))", lNewValSamp, item2.AssessmentId, item2.PartRatedId, item2.PlotNumber, item2.SampleNumber);

                            }

                            // Files are removed only on Android and only when they exist, so a
                            // missing file does not throw. On other platforms the file stays on
                            // disk.
                            if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(item.ImageLocal)))
                            {
                                File.Delete(item.ImageLocal);
                            }

                            // Receives the item's key as it was loaded, before any renumbering
                            // done in this pass.
                            await CombinationNoImage(item.AssessmentId, item.PartRatedId, item.PlotNumber, item.SampleNumber);
                        }
                    }
                    else
                    {
                        return "NoDelete";
                    }
                    return "Delete";
                }
                else
                {
                    return "NoImage";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return "Error";
            }
        }

        /// <summary>
        /// Deletes a trial's unuploaded general images and then its general videos under one
        /// confirmation. Returns "NoImage" when neither exists, "NoDelete" if the user declines,
        /// "Delete" when anything was removed, and "Error" on an exception.
        /// </summary>
        public async Task<string> DeleteImagesVideosGenTrial(long trialId, string message, bool bMessage)
        {
            try
            {
                var sReturned = "NoImage";
                // Records that general images were found, so the video step knows whether the
                // prompt has already been handled.
                var bMen = false;
                var generalImagesItems = await connection.QueryAsync<GeneralImage>("Select * from [GeneralImage] where ((TrialId=?) AND (forUpload == true))", trialId);
                if (generalImagesItems.Count > 0)
                {
                    bMen = true;
                    var bDelete = true;
                    if (bMessage)
                    {
                        var response = await App.Current.MainPage.DisplayAlert("Delete All General Views", message, "Yes", "No");
                        bDelete = response;
                        // Clearing bMessage after the first prompt means the video step cannot ask
                        // a second time.
                        bMessage = false;
                    }

                    if (bDelete)
                    {
                        foreach (var item in generalImagesItems)
                        {
                            await connection.ExecuteAsync("delete from [GeneralImage] where ImageLocal=?", item.ImageLocal);

                            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                            {
                                if (File.Exists(item.ImageLocal))
                                {
                                    File.Delete(item.ImageLocal);
                                }

                                if (File.Exists(item.ImageLocalLow))
                                {
                                    File.Delete(item.ImageLocalLow);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Declining here returns before the videos are queried, so neither images
                        // nor videos are deleted.
                        return "NoDelete";
                    }
                    sReturned = "Delete";
                }

                var generalVidesoItems = await connection.QueryAsync<GeneralVideo>("Select * from [GeneralVideo] where ((TrialId=?) AND (forUpload == true))", trialId);
                if (generalVidesoItems.Count > 0)
                {
                    // Videos prompt only when no images were found. Otherwise the earlier answer,
                    // which must have been Yes to get this far, covers them too.
                    if (!bMen)
                    {
                        var bDelete = true;
                        if (bMessage)
                        {
                            var response = await App.Current.MainPage.DisplayAlert("Delete All General Views", message, "Yes", "No");
                            bDelete = response;
                        }
                        if (!bDelete)
                        {
                            return "NoDelete";
                        }
                    }

                    foreach (var item in generalVidesoItems)
                    {
                        // Video rows are also deleted by ImageLocal. On Android, the ImageLocalLow
                        // file is deleted along with the main file.
                        await connection.ExecuteAsync("delete from [GeneralVideo] where ImageLocal=?", item.ImageLocal);

                        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                        {
                            if (File.Exists(item.ImageLocal))
                            {
                                File.Delete(item.ImageLocal);
                            }

                            if (File.Exists(item.ImageLocalLow))
                            {
                                File.Delete(item.ImageLocalLow);
                            }
                        }
                    }
                    sReturned = "Delete";
                }
                // For example, 2 images and 0 videos gives "Delete", while 0 and 0 gives "NoImage"
                // without any alert.
                return sReturned;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return "Error";
            }
        }

        /// <summary>
        /// Clears an assessment in two confirmed stages: sample images first, then evaluations that
        /// have no image and were never uploaded. Nothing is returned; the outcome appears only as
        /// alerts, and errors go only to Crashes.TrackError.
        /// </summary>
        public async Task DeleteAllSamplesAssessment(long assessmentId)
        {
            try
            {
                // Stays "NoDelete" unless one of the stages deletes something, and decides whether
                // the closing "no Samples" alert is shown.
                var statusDel = "NoDelete";
                var sampleItems = await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId=?) AND (forUpload == true) AND (LOWER(ImageLocal) != 'noimages.png'))", assessmentId);
                if (sampleItems.Count > 0)
                {
                    // The alert text is fixed here, unlike the image-delete methods that take
                    // their message from the caller.
                    var response = await App.Current.MainPage.DisplayAlert("Delete all Samples", "Are you sure you want to delete all Sample images in this Assessment? (Already uploaded images will still be shown in the carrussel) (Be aware that not uploaded images will be lost)", "Yes", "No");
                    if (response)
                    {
                        foreach(var item in sampleItems)
                        {
                            await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", item.ImageLocal);
                            
                            var lFirst = sampleItems.Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            var lResult = (await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId==?) AND (PlotNumber==?) AND (SampleNumber > ?) AND (PartRatedId==?))", lFirst[0].AssessmentId, lFirst[0].PlotNumber, lFirst[0].SampleNumber, lFirst[0].PartRatedId)).Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            // Only Sample rows are renumbered in this loop; CombinationsBD rows
                            // are not updated here.
                            foreach (var item2 in lResult)
                            {
                                var lNewValSamp = item2.SampleNumber - 1;
                                await connection.QueryAsync<Sample>("update [Sample] set  SampleNumber = ? where ((AssessmentId==?) AND (PartRatedId==?) AND (PlotNumber==?) AND (SampleNumber==?))", lNewValSamp, item2.AssessmentId, item2.PartRatedId, item2.PlotNumber, item2.SampleNumber);
                            }

                            if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(item.ImageLocal)))
                            {
                                File.Delete(item.ImageLocal);
                            }

                            await CombinationNoImage(item.AssessmentId, item.PartRatedId, item.PlotNumber, item.SampleNumber);
                        }
                        statusDel = "DeleteSamples";
                    }
                    else
                    {
                        // Answering No to the image prompt returns at once, so the evaluation
                        // stage is never offered.
                        return;
                    }
                }

                // An evaluation qualifies only if it is not linked to an image and not uploaded.
                // Rows with IsImage or IsUpload true are kept.
                var combinationsBDItems = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId=?) AND (IsImage == false) AND (IsUpload == false))", assessmentId);
                if (combinationsBDItems.Count > 0)
                {

                    var response = await App.Current.MainPage.DisplayAlert("Delete all Samples", "Are you sure you want to delete all Sample evaluations in this Assessment?", "Yes", "No");
                    if (response)
                    {
                        // The delete is sent through QueryAsync; the mapped result is thrown away
                        // and only the statement's effect matters.
                        await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] where ((AssessmentId==?) AND (IsImage == false) AND (IsUpload == false))", assessmentId);
                        statusDel = "DeleteSamples";
                    }
                }

                // Reached with "NoDelete" when nothing qualified, or when no images existed and
                // the evaluation prompt was declined.
                if (statusDel == "NoDelete")
                {
                    await App.Current.MainPage.DisplayAlert("Delete all Samples", "There are no Samples to delete", "Accept");
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Deletes an assessment's unuploaded sample images after confirmation and, if a second
        /// prompt is accepted, also the evaluations tied to each image. Returns "No_Image",
        /// "No_Delete" or "Delete", and turns exceptions into "No_Delete" instead of "Error".
        /// </summary>
        public async Task<string> DeleteImagesAssessment(long assessmentId, string message)
        {
            try
            {
                var sampleItems = await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId=?) AND (forUpload == true) AND (LOWER(ImageLocal) != 'noimages.png'))", assessmentId);
                if (sampleItems.Count > 0)
                {
                    var response = await App.Current.MainPage.DisplayAlert("Delete images", message, "Yes", "No");
                    if (response)
                    {
                        var response2 = false;
                        // Asked once before the loop, so the answer applies to every image.
                        response2 = await App.Current.MainPage.DisplayAlert("Delete combinations", "Do you want to delete also the evaluations associated with the image?", "Yes", "No");

                        foreach (var item in sampleItems)
                        {
                            await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", item.ImageLocal);
                            
                            var lFirst = sampleItems.Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            var lResult = (await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId==?) AND (PlotNumber==?) AND (SampleNumber > ?) AND (PartRatedId==?))", lFirst[0].AssessmentId, lFirst[0].PlotNumber, lFirst[0].SampleNumber, lFirst[0].PartRatedId)).Select(t => new Sample { TrialId = t.TrialId, AssessmentId = t.AssessmentId, ImageLocal = t.ImageLocal, ImageLocalLow = t.ImageLocalLow, ImageUpload = t.ImageUpload, PartRated = t.PartRated, PlotId = t.PlotId, PlotNumber = t.PlotNumber, SampleNumber = t.SampleNumber, TreatNumber = t.TreatNumber, Block = t.Block, ColumnNumber = t.ColumnNumber, Combinations = t.Combinations, PartRatedId = t.PartRatedId, forUpload = t.forUpload, DegreesImage = t.DegreesImage, Altitude = t.Altitude, Longitude = t.Longitude, Latitud = t.Latitud, Comment = t.Comment }).ToList();
                            foreach (var item2 in lResult)
                            {
                                var lNewValSamp = item2.SampleNumber - 1;
                                await connection.QueryAsync<Sample>("update [Sample] set  SampleNumber = ? where ((AssessmentId==?) AND (PartRatedId==?) AND (PlotNumber==?) AND (SampleNumber==?))", lNewValSamp, item2.AssessmentId, item2.PartRatedId, item2.PlotNumber, item2.SampleNumber);
                            }

                            if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(item.ImageLocal)))
                            {
                                File.Delete(item.ImageLocal);
                            }

                            if (response2)
                            {
                                // Uses the item's sample key as first loaded, which is the number
                                // from before the renumbering above in the same pass.
                                await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] where ((AssessmentId==?) AND (PartRateId==?) AND (NumPlot==?) AND (NumSample==?))", item.AssessmentId, item.PartRatedId, item.PlotNumber, item.SampleNumber);
                            }
                        }
                    }
                    else
                    {
                        // Declining the first prompt returns before the second prompt, so nothing
                        // is deleted.
                        return "No_Delete";
                    }
                    return "Delete";
                }
                else
                {
                    return "No_Image";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return "No_Delete";
            }
        }

        /// <summary>
        /// Returns true when any general image or video anywhere is still flagged forUpload. Images
        /// are checked first, and the video query is skipped if images already exist. There is no
        /// try/catch, so query errors reach the caller.
        /// </summary>
        public async Task<Boolean> ExitImagVideGeneral()
        {
            var generalVidesoItems = await connection.QueryAsync<GeneralImage>("Select * from [GeneralImage] where (forUpload == true)");
            if (generalVidesoItems.Count > 0)
            {
                return true;
            }
            // GeneralVideo rows are read into GeneralImage objects, but only the count is used, so
            // the mapped type does not change the result.
            var generalVidesoItems2 = await connection.QueryAsync<GeneralImage>("Select * from [GeneralVideo] where (forUpload == true)");
            if (generalVidesoItems2.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when any sample image awaiting upload exists, or any evaluation with no
        /// image that is not uploaded, across all trials and assessments.
        /// </summary>
        public async Task<Boolean> ExitImagVideForUploaad()
        {
            // The placeholder name is compared exactly as stored, without LOWER.
            var generalVidesoItems = await connection.QueryAsync<Sample>("Select * from [Sample] where (forUpload == true AND ImageLocal != 'noimages.png')");
            if (generalVidesoItems.Count > 0)
            {
                return true;
            }
            // Checked only when no pending sample image was found.
            var generalVidesoItems2 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((IsImage == false) AND (IsUpload == false))");
            if (generalVidesoItems2.Count > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Assessment version of the general-view delete, which always prompts. Returns "No_Image"
        /// when nothing exists (after an alert saying so), "No_Delete" if declined, "Delete" after
        /// deleting, and "Error" on an exception.
        /// </summary>
        public async Task<string> DeleteImagesVideosGenAssessment(long assessmentId, string message)
        {
            try
            {
                // Set once the user has agreed, either at the image prompt or at the video prompt.
                bool refresh = false;
                // Changes to "Delete" only inside the delete loops, so a run that removes nothing
                // keeps "No_Image".
                string result = "No_Image";
                var generalVidesoItems = await connection.QueryAsync<GeneralImage>("Select * from [GeneralImage] where ((AssessmentId=?) AND (forUpload == true))", assessmentId);
                if (generalVidesoItems.Count > 0)
                {
                    refresh = true;
                    var response = await App.Current.MainPage.DisplayAlert("Delete All General Views", message, "Yes", "No");
                    if (response)
                    {
                        foreach (var item in generalVidesoItems)
                        {
                            await connection.ExecuteAsync("delete from [GeneralImage] where ImageLocal=?", item.ImageLocal);

                            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                            {
                                if (File.Exists(item.ImageLocal))
                                {
                                    File.Delete(item.ImageLocal);
                                }

                                if (File.Exists(item.ImageLocalLow))
                                {
                                    File.Delete(item.ImageLocalLow);
                                }
                            }
                            result = "Delete";
                        }
                    }
                    else
                    {
                        // Declining the image prompt ends the call before videos are looked at.
                        return "No_Delete";
                    }
                }

                var generalVidesoItems2 = await connection.QueryAsync<GeneralVideo>("Select * from [GeneralVideo] where ((AssessmentId=?) AND (forUpload == true))", assessmentId);
                if (generalVidesoItems2.Count > 0)
                {
                    // Prompts for videos only when no images were found. With images present,
                    // getting here means the first prompt was accepted.
                    if (!refresh)
                    {
                        var response = await App.Current.MainPage.DisplayAlert("Delete All General Views", message, "Yes", "No");
                        if (response)
                        {
                            refresh = true;
                        }
                        else
                        {
                            return "No_Delete";
                        }
                    }

                    if (refresh)
                    {
                        foreach (var item in generalVidesoItems2)
                        {
                            await connection.ExecuteAsync("delete from [GeneralVideo] where ImageLocal=?", item.ImageLocal);

                            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                            {
                                if (File.Exists(item.ImageLocal))
                                {
                                    File.Delete(item.ImageLocal);
                                }

                                if (File.Exists(item.ImageLocalLow))
                                {
                                    File.Delete(item.ImageLocalLow);
                                }
                            }
                            result = "Delete";
                        }
                    }
                }

                // When both lists are empty no prompt was shown, so this alert tells the user why
                // nothing happened.
                if ((generalVidesoItems.Count == 0) && (generalVidesoItems2.Count == 0))
                {
                    await App.Current.MainPage.DisplayAlert("Delete All General Views", "There are no General Images or Videos to delete", "Accept");
                }
                return result;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return "Error";
            }
        }

        /// <summary>
        /// Deletes an assessment's evaluations that have no image and are not uploaded, after a
        /// prompt. Returns "Delete" followed by a confirmation alert, "Cancel" when declined, and
        /// "No_Delete" when none exist or an exception was caught.
        /// </summary>
        public async Task<string> DeleteCombinationsNoImageAssessment(long assessmentId, string message)
        {
            try
            {
                var combinationsBDItems = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId=?) AND (IsImage == false) AND (IsUpload == false))", assessmentId);
                if (combinationsBDItems.Count > 0)
                {
                    var response = await App.Current.MainPage.DisplayAlert("Delete all Samples", message, "Yes", "No");
                    if (response)
                    {
                        await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] where ((AssessmentId==?) AND (IsImage == false) AND (IsUpload == false))", assessmentId);
                        await App.Current.MainPage.DisplayAlert("Delete all Samples", "Delete all Sample evaluations in this Assessment", "Accept");
                        return "Delete";
                    }
                    else
                    {
                        return "Cancel";
                    }
                }
                else
                {
                    return "No_Delete";
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return "No_Delete";
            }
        }

        /// <summary>
        /// Each settings table is kept to one row. Returns that row, or the default value when the
        /// table is empty.
        /// </summary>
        public async Task<SpeechSettingsDb> SpeechSettingsGetDbSettingsAsync()
        {
            var dbModelList = await connection.Table<SpeechSettingsDb>().ToListAsync();
            return dbModelList.FirstOrDefault();
        }

        /// <summary>
        /// Clears the table before inserting, so the saved model becomes the only row whatever its
        /// primary key. Returns true when the insert reports at least one affected row. The two
        /// calls share no transaction, so a failed insert leaves the table empty.
        /// </summary>
        public async Task<Boolean> SpeechSettingsInsertOrUpdateAsync(SpeechSettingsDb dbModel)
        {
            await connection.DeleteAllAsync<SpeechSettingsDb>();
            var result = await connection.InsertOrReplaceAsync(dbModel);
            return result > 0;
        }

        /// <summary>
        /// Same single-row read as the speech settings, for AppSettingsDb.
        /// </summary>
        public async Task<AppSettingsDb> GetAppSettingsAsync()
        {
            var dbModelList = await connection.Table<AppSettingsDb>().ToListAsync();
            return dbModelList.FirstOrDefault();
        }

        /// <summary>
        /// Same clear-then-insert write as the speech settings, so only one AppSettingsDb row
        /// remains.
        /// </summary>
        public async Task<Boolean> AppSettingsInsertOrUpdateAsync(AppSettingsDb dbModel)
        {
            await connection.DeleteAllAsync<AppSettingsDb>();
            var result = await connection.InsertOrReplaceAsync(dbModel);
            return result > 0;
        }

        /// <summary>
        /// Single-row read of the speech action dictionaries; returns the default value when
        /// nothing is stored.
        /// </summary>
        public async Task<SpeechActionDictionariesDb> SpeechGetDbDictionarySettingsAsync()
        {
            var dbModelList = await connection.Table<SpeechActionDictionariesDb>().ToListAsync();
            return dbModelList.FirstOrDefault();
        }

        /// <summary>
        /// Replaces the stored dictionaries row by clearing the table first; returns true when a
        /// row was written.
        /// </summary>
        public async Task<Boolean> SpeechDictionarySettingsInsertOrUpdateAsync(SpeechActionDictionariesDb dbModel)
        {
            await connection.DeleteAllAsync<SpeechActionDictionariesDb>();
            var result = await connection.InsertOrReplaceAsync(dbModel);
            return result > 0;
        }

        /// <summary>
        /// Single-row read of the keyboard settings; returns the default value on an empty table.
        /// </summary>
        public async Task<KeyboardSettingsDb> KeyboardSettingsGetAsync()
        {
            var dbModelList = await connection.Table<KeyboardSettingsDb>().ToListAsync();
            return dbModelList.FirstOrDefault();
        }

        /// <summary>
        /// Clear-then-insert write that leaves exactly the given keyboard settings row on success.
        /// </summary>
        public async Task<Boolean> KeyboardSettingsInsertOrUpdateAsync(KeyboardSettingsDb dbModel)
        {
            await connection.DeleteAllAsync<KeyboardSettingsDb>();
            var result = await connection.InsertOrReplaceAsync(dbModel);
            return result > 0;
        }

        /// <summary>
        /// Finds the evaluation for one assessment, part, plot and sample, matching the partRatedId
        /// argument against the PartRateId column. Returns the default value when no row matches.
        /// </summary>
        public async Task<CombinationsBD> GetCombinationFromParams(long assessmentId, long partRatedId, long numPlot, long numSample)
        {
            return await connection.Table<CombinationsBD>().FirstOrDefaultAsync(c => c.AssessmentId == assessmentId && c.PartRateId == partRatedId 
                && c.NumPlot == numPlot && c.NumSample == numSample);
        }
    }
}
