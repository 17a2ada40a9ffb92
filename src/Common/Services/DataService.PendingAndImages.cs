/*
 * Data-access methods on the shared SQLite `connection` handle assessments waiting to be uploaded
 * or copied. They also remove or renumber image samples, general images and videos, together with
 * the combination rows linked to them. A `Sample` is tied to its `CombinationsBD` row by four
 * values: assessment id, part-rated id, plot number and sample number. Because of that, any delete
 * or renumber of samples is mirrored in `CombinationsBD` under the same four keys, though the
 * column names differ between the two tables. Every method catches its own exceptions, reports
 * them through AppCenter `Crashes.TrackError` and returns a fallback value instead of throwing.
 * Some methods also show a MAUI alert or, on Android, delete the media file from disk.
 */
using MiroLix.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Returns, as `Assesment` models, the stored assessments whose `SaveSer` flag is set,
        /// leaving out cancelled ones. For each returned row it also awaits `UpdateAssessment`,
        /// passing the row's id, number, date and comment, with false as the last argument. The
        /// result is an empty list when no row matches and null only when an exception was caught.
        /// </summary>
        public async Task<List<Assesment>> UpdateAssessmentPendingUpload()
        {
            try
            {
                // The filter is built by concatenating `true.ToString()`, so the SQL text reads
                // `SaveSer=True`. `SampleTypes` is passed through `JsonConvert.SerializeObject` in
                // this copy, which wraps the stored string in a JSON string literal. The
                // conversion below unwraps it again with `DeserializeObject<string>`.
                List<AssesmentBD> lAssesBD = ((await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where SaveSer=" + true.ToString()))
                      .ToArray()).Select(t => new AssesmentBD
                      {
                          CodeTrial = t.CodeTrial,
                          Comment = t.Comment,
                          Crops = t.Crops,
                          EvDate = t.EvDate,
                          EvNumber = t.EvNumber,
                          Id = t.Id,
                          NumImages = t.NumImages,
                          NumPlots = t.NumPlots,
                          NumPlotsWithImages = t.NumPlotsWithImages,
                          NumPlotsWithAssessments = t.NumPlotsWithAssessments,
                          CopyId = t.CopyId,
                          CancelAssessment = t.CancelAssessment,
                          PartsRated = t.PartsRated,
                          SampleTypes = JsonConvert.SerializeObject(t.SampleTypes),
                          State = t.State,
                          TrialId = t.TrialId,
                          Use = t.Use,
                          User = t.User,
                          SaveSer = t.SaveSer,
                      }).ToList();

                // Starts empty, so when no row matches, or all matching rows are cancelled, the
                // caller gets an empty list rather than null.
                List<Assesment> lAssess = new List<Assesment>();
                if (lAssesBD.Count > 0)
                {
                    foreach (AssesmentBD obj2 in lAssesBD)
                    {
                        // Cancelled assessments are skipped completely: they are neither returned
                        // nor passed to `UpdateAssessment`.
                        if (!obj2.CancelAssessment)
                        {
                            // `Crops` and `PartsRated` are held as JSON text in the row and are
                            // deserialized into arrays here. A malformed value throws and lands in
                            // the catch, so the method returns null. `UpdateAssessment` calls
                            // already made for earlier rows stay in effect. `SampleTypes` is
                            // unwrapped and split on commas: a stored `Leaf,Root` becomes the
                            // array `["Leaf","Root"]`. A null stored value serializes to `null`,
                            // deserializes back to null, and the `?.` keeps `SampleTypes` null
                            // instead of throwing.
                            Assesment model = new Assesment
                            {
                                CodeTrial = obj2.CodeTrial,
                                Comment = obj2.Comment,
                                Crops = JsonConvert.DeserializeObject<Crop[]>(obj2.Crops),
                                EvDate = obj2.EvDate,
                                EvNumber = obj2.EvNumber,
                                Id = obj2.Id,
                                NumImages = obj2.NumImages,
                                NumPlots = obj2.NumPlots,
                                NumPlotsWithImages = obj2.NumPlotsWithImages,
                                NumPlotsWithAssessments = obj2.NumPlotsWithAssessments,
                                CopyId = obj2.CopyId,
                                CancelAssessment = obj2.CancelAssessment,
                                PartsRated = JsonConvert.DeserializeObject<PartRated[]>(obj2.PartsRated),
                                SampleTypes = JsonConvert.DeserializeObject<string>(obj2.SampleTypes)?.Split(','),
                                State = obj2.State,
                                TrialId = obj2.TrialId,
                                Use = obj2.Use,
                                User = obj2.User,
                                SaveSer = obj2.SaveSer,
                            };
                            lAssess.Add(model);

                            // Runs once per kept row, in query order, and only after that row's
                            // model has been added to the result list.
                            await UpdateAssessment(obj2.Id, obj2.EvNumber, obj2.EvDate, obj2.Comment, false);
                        }
                    }
                }
                return lAssess;

            }
            catch (Exception ex)
            {
                // Returning null lets callers tell a failure apart from an empty result.
                Crashes.TrackError(ex);
                return null;
            }
        }
        /// <summary>
        /// Returns every stored assessment with a `CopyId` greater than zero, converted the same
        /// way as in `UpdateAssessmentPendingUpload`. Unlike that method, it does not skip
        /// cancelled assessments and does not update any row.
        /// </summary>
        public async Task<List<Assesment>> GetAssessmentPendingCopy()
        {
            try
            {
                List<AssesmentBD> lAssesBD = ((await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where CopyId > 0"))
                    .ToArray()).Select(t => new AssesmentBD
                    {
                        CodeTrial = t.CodeTrial,
                        Comment = t.Comment,
                        Crops = t.Crops,
                        EvDate = t.EvDate,
                        EvNumber = t.EvNumber,
                        Id = t.Id,
                        NumImages = t.NumImages,
                        NumPlots = t.NumPlots,
                        NumPlotsWithImages = t.NumPlotsWithImages,
                        NumPlotsWithAssessments = t.NumPlotsWithAssessments,
                        CopyId = t.CopyId,
                        CancelAssessment = t.CancelAssessment,
                        PartsRated = t.PartsRated,
                        SampleTypes = JsonConvert.SerializeObject(t.SampleTypes),
                        State = t.State,
                        TrialId = t.TrialId,
                        Use = t.Use,
                        User = t.User,
                        SaveSer = t.SaveSer,

                    }).ToList();

                // Stays empty when no row has a positive `CopyId`, and that empty list is what
                // gets returned.
                List<Assesment> lAssess = new();
                if (lAssesBD.Count > 0)
                {
                    foreach (AssesmentBD obj2 in lAssesBD)
                    {
                        // Same JSON handling as the pending-upload conversion: `Crops` and
                        // `PartsRated` are parsed from JSON, and `SampleTypes` is unwrapped and
                        // split on commas. A parse error returns null for the whole call.
                        Assesment model = new()
                        {
                            CodeTrial = obj2.CodeTrial,
                            Comment = obj2.Comment,
                            Crops = JsonConvert.DeserializeObject<Crop[]>(obj2.Crops),
                            EvDate = obj2.EvDate,
                            EvNumber = obj2.EvNumber,
                            Id = obj2.Id,
                            NumImages = obj2.NumImages,
                            NumPlots = obj2.NumPlots,
                            NumPlotsWithImages = obj2.NumPlotsWithImages,
                            NumPlotsWithAssessments = obj2.NumPlotsWithAssessments,
                            CopyId = obj2.CopyId,
                            CancelAssessment = obj2.CancelAssessment,
                            PartsRated = JsonConvert.DeserializeObject<PartRated[]>(obj2.PartsRated),
                            SampleTypes = JsonConvert.DeserializeObject<string>(obj2.SampleTypes)?.Split(','),
                            State = obj2.State,
                            TrialId = obj2.TrialId,
                            Use = obj2.Use,
                            User = obj2.User,
                            SaveSer = obj2.SaveSer,
                        };
                        lAssess.Add(model);
                    }
                }

                // Awaited after the list is built and its result is discarded. An exception thrown
                // here still reaches the catch, so the already built list is lost and null is
                // returned.
                await GetAllAssessments();

                return lAssess;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }
        /// <summary>
        /// Tells whether the sample stored for this image path has an evaluation, meaning a
        /// `CombinationsBD` row with the same four keys exists. Returns false when no sample
        /// matches, when no combination matches, or when an error was caught and reported.
        /// </summary>
        public async Task<bool> ImageSampleHasEvaluation(string imageSource)
        {
            bool bResult = false;
            try
            {
                var sample = (await connection.QueryAsync<Sample>("Select * from [Sample] where ImageLocal=?", imageSource));
                if (sample.Count > 0)
                {
                    // Only the first sample found for the path is checked, even when several
                    // `Sample` rows share the same `ImageLocal`.
                    Sample sampleInsert = sample.ToList().Select(t => new Sample
                    {
                        TrialId = t.TrialId,
                        AssessmentId = t.AssessmentId,
                        ImageLocal = t.ImageLocal,
                        ImageLocalLow = t.ImageLocalLow,
                        ImageUpload = t.ImageUpload,
                        PartRated = t.PartRated,
                        PlotId = t.PlotId,
                        PlotNumber = t.PlotNumber,
                        SampleNumber = t.SampleNumber,
                        TreatNumber = t.TreatNumber,
                        Block = t.Block,
                        ColumnNumber = t.ColumnNumber,
                        Combinations = t.Combinations,
                        PartRatedId = t.PartRatedId,
                        forUpload = t.forUpload,
                        DegreesImage = t.DegreesImage,
                        Altitude = t.Altitude,
                        Longitude = t.Longitude,
                        Latitud = t.Latitud,
                        Comment = t.Comment
                    }).FirstOrDefault();

                    if (sampleInsert != null)
                    {

                        // The keys are written into the SQL with `ToString()`.
                        // `Sample.PartRatedId`, `PlotNumber` and `SampleNumber` correspond to the
                        // `CombinationsBD` columns `PartRateId`, `NumPlot` and `NumSample`. Any
                        // change to the column names has to keep this mapping.
                        var comb = (await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId==" + (sampleInsert.AssessmentId).ToString() + ") AND (PartRateId==" + (sampleInsert.PartRatedId).ToString() +
                                        ") AND (NumPlot==" + (sampleInsert.PlotNumber).ToString() + ") AND (NumSample==" + (sampleInsert.SampleNumber).ToString() + "))"));

                        // Any matching row counts; the contents of the combination are not
                        // inspected.
                        if (comb.Count > 0)
                        {
                            bResult = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
            return bResult;
        }

        /// <summary>
        /// Removes every `Sample` row for the image path and then handles the linked combination
        /// without asking the user. With `deleteEvaluationData` true, the combination row is
        /// deleted. Otherwise it is kept and only its `IsImage` flag is cleared. The image file on
        /// disk is not touched.
        /// </summary>
        public async Task DeleteImageSampleWithData(string imageSource, bool deleteEvaluationData)
        {
            try
            {
                List<Sample> sample = new List<Sample>();

                sample = await connection.QueryAsync<Sample>("Select * from [Sample] where ImageLocal=?", imageSource);
                if (sample.Count > 0)
                {
                    List<Sample> listSamp = sample.ToList().Select(t => new Sample
                    {
                        TrialId = t.TrialId,
                        AssessmentId = t.AssessmentId,
                        ImageLocal = t.ImageLocal,
                        ImageLocalLow = t.ImageLocalLow,
                        ImageUpload = t.ImageUpload,
                        PartRated = t.PartRated,
                        PlotId = t.PlotId,
                        PlotNumber = t.PlotNumber,
                        SampleNumber = t.SampleNumber,
                        TreatNumber = t.TreatNumber,
                        Block = t.Block,
                        ColumnNumber = t.ColumnNumber,
                        Combinations = t.Combinations,
                        PartRatedId = t.PartRatedId,
                        forUpload = t.forUpload,
                        DegreesImage = t.DegreesImage,
                        Altitude = t.Altitude,
                        Longitude = t.Longitude,
                        Latitud = t.Latitud,
                        Comment = t.Comment
                    }).ToList();

                    // The keys are taken from the first row before anything is deleted, so they
                    // are still available after the `Sample` rows are gone.
                    Sample sampleColl = listSamp.FirstOrDefault();
                    if (sampleColl != null)
                    {
                        var comb = (await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId==" + (sampleColl.AssessmentId).ToString() + ") AND (PartRateId==" + (sampleColl.PartRatedId).ToString() +
                                                               ") AND (NumPlot==" + (sampleColl.PlotNumber).ToString() + ") AND (NumSample==" + (sampleColl.SampleNumber).ToString() + "))"));
                        // Both branches delete the `Sample` rows first. They differ only in
                        // whether the evaluation data in `CombinationsBD` is deleted or kept with
                        // `IsImage` set to false.
                        if (deleteEvaluationData)
                        {
                            await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", imageSource);
                            await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] where ((AssessmentId==" + (sampleColl.AssessmentId).ToString() + ") AND (PartRateId==" + (sampleColl.PartRatedId).ToString() +
                                                               ") AND (NumPlot==" + (sampleColl.PlotNumber).ToString() + ") AND (NumSample==" + (sampleColl.SampleNumber).ToString() + "))");

                        }
                        else
                        {
                            await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", imageSource);
                            await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = false where ((AssessmentId==" + (sampleColl.AssessmentId).ToString() + ") AND (PartRateId==" + (sampleColl.PartRatedId).ToString() +
                                                              ") AND (NumPlot==" + (sampleColl.PlotNumber).ToString() + ") AND (NumSample==" + (sampleColl.SampleNumber).ToString() + "))");

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Deletes the `Sample` rows for the image path and then settles the linked combination
        /// using the first row's keys. With `imageSample` true, an existing combination leads to a
        /// Yes/No prompt, and on Android the file itself is deleted. With `imageSample` false,
        /// `CombinationNoImage` is called for those keys without a prompt, and the file is left in
        /// place.
        /// </summary>
        public async Task DeleteImageSample(string imageSource, bool imageSample)
        {
            try
            {
                List<Sample> array = await connection.QueryAsync<Sample>("Select * from [Sample] where ImageLocal=?", imageSource);
                if (array.Count > 0)
                {
                    // The rows are deleted right away, but `array` still holds what was read, so
                    // `listSamp[0]` can supply the keys used afterwards.
                    await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", imageSource);
                    var listSamp = array.ToList().Select(t => new Sample
                    {
                        TrialId = t.TrialId,
                        AssessmentId = t.AssessmentId,
                        ImageLocal = t.ImageLocal,
                        ImageLocalLow = t.ImageLocalLow,
                        ImageUpload = t.ImageUpload,
                        PartRated = t.PartRated,
                        PlotId = t.PlotId,
                        PlotNumber = t.PlotNumber,
                        SampleNumber = t.SampleNumber,
                        TreatNumber = t.TreatNumber,
                        Block = t.Block,
                        ColumnNumber = t.ColumnNumber,
                        Combinations = t.Combinations,
                        PartRatedId = t.PartRatedId,
                        forUpload = t.forUpload,
                        DegreesImage = t.DegreesImage,
                        Altitude = t.Altitude,
                        Longitude = t.Longitude,
                        Latitud = t.Latitud,
                        Comment = t.Comment
                    }).ToList();

                    if (imageSample)
                    {
                        // The prompt is shown only when a combination row with the same
                        // assessment, part, plot and sample keys exists. Without one, the code
                        // goes straight to the file deletion below.
                        if ((await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId==" + (listSamp[0].AssessmentId).ToString() + ") AND (PartRateId==" + (listSamp[0].PartRatedId).ToString() +
                          ") AND (NumPlot==" + (listSamp[0].PlotNumber).ToString() + ") AND (NumSample==" + (listSamp[0].SampleNumber).ToString() + "))")).Count > 0)
                        {
                            // `DisplayAlert` returns true when the user taps "Yes", which deletes
                            // the evaluation. "No" keeps it and hands the keys to
                            // `CombinationNoImage` instead.
                            var res = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Delete Sample", "Do you want to delete also the sample evaluation?", "Yes", "No");
                            if (res)
                            {
                                await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] where ((AssessmentId==" + (listSamp[0].AssessmentId).ToString() + ") AND (PartRateId==" + (listSamp[0].PartRatedId).ToString() +
                                                                           ") AND (NumPlot==" + (listSamp[0].PlotNumber).ToString() + ") AND (NumSample==" + (listSamp[0].SampleNumber).ToString() + "))");
                            }
                            else
                            {
                                await CombinationNoImage(listSamp[0].AssessmentId, listSamp[0].PartRatedId, listSamp[0].PlotNumber, listSamp[0].SampleNumber);
                            }
                        }
                        // The file is deleted only on Android and only if it exists, after the
                        // database work has finished.
                        if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(imageSource)))
                        {
                            File.Delete(imageSource);
                        }
                    }
                    else
                    {
                        await CombinationNoImage(listSamp[0].AssessmentId, listSamp[0].PartRatedId, listSamp[0].PlotNumber, listSamp[0].SampleNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Deletes `GeneralImage` rows whose full-size or low-resolution path equals the given
        /// path. The existence check maps rows as `Sample`, but only their count is used. No file
        /// is deleted here.
        /// </summary>
        public async Task DeleteImageGeneral(string imageSource, bool imageSample)
        {
            try
            {
                if ((await connection.QueryAsync<Sample>("Select * from [GeneralImage] where ImageLocal=? or ImageLocalLow=?", imageSource, imageSource)).Count > 0)
                {
                    await connection.ExecuteAsync("delete from [GeneralImage] where ImageLocal=? or ImageLocalLow=?", imageSource, imageSource);
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Deletes the `GeneralVideo` rows whose `ImageLocal` column holds the video path. On
        /// Android it then also removes the file, if it exists.
        /// </summary>
        public async Task DeleteVideo(string videoSource)
        {
            try
            {
                // Nothing happens, not even the file deletion, unless at least one database row
                // matches the path.
                if ((await connection.QueryAsync<GeneralVideo>("Select * from [GeneralVideo] where ImageLocal=?", videoSource)).Count > 0)
                {
                    await connection.ExecuteAsync("delete from [GeneralVideo] where ImageLocal=?", videoSource);
                    if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(videoSource)))
                    {
                        File.Delete(videoSource);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Removes an image by its path. If it belongs to a `Sample`, the row is deleted and later
        /// samples of the same assessment, plot and part are shifted down by one. Otherwise, if a
        /// `GeneralImage` has that `ImageLocal`, that row is deleted. In both cases, on Android,
        /// the existing file is also deleted.
        /// </summary>
        public async Task UpdateImageSample(string imageSource)
        {
            try
            {
                List<Sample> array = await connection.QueryAsync<Sample>("Select * from [Sample] where ImageLocal=?", imageSource);
                if (array.Count > 0)
                {
                    // The deleted row's keys remain available through `array` and `listSamp` for
                    // the renumbering that follows.
                    await connection.ExecuteAsync("delete from [Sample] where ImageLocal=?", imageSource);
                    var listSamp = array.ToList().Select(t => new Sample
                    {
                        TrialId = t.TrialId,
                        AssessmentId = t.AssessmentId,
                        ImageLocal = t.ImageLocal,
                        ImageLocalLow = t.ImageLocalLow,
                        ImageUpload = t.ImageUpload,
                        PartRated = t.PartRated,
                        PlotId = t.PlotId,
                        PlotNumber = t.PlotNumber,
                        SampleNumber = t.SampleNumber,
                        TreatNumber = t.TreatNumber,
                        Block = t.Block,
                        ColumnNumber = t.ColumnNumber,
                        Combinations = t.Combinations,
                        PartRatedId = t.PartRatedId,
                        forUpload = t.forUpload,
                        DegreesImage = t.DegreesImage,
                        Altitude = t.Altitude,
                        Longitude = t.Longitude,
                        Latitud = t.Latitud,
                        Comment = t.Comment
                    }).ToList();

                    // Selects only the samples numbered after the deleted one within the same
                    // assessment, plot and part-rated id. Samples with a lower number keep their
                    // numbers.
                    var sampleList = (await connection.QueryAsync<Sample>("Select * from [Sample] where ((AssessmentId==" + (listSamp[0].AssessmentId).ToString() +
                        ") AND (PlotNumber==" + (listSamp[0].PlotNumber).ToString() + ") AND (SampleNumber > " + (listSamp[0].SampleNumber).ToString() +
                        ") AND (PartRatedId==" + (listSamp[0].PartRatedId).ToString() + "))")).ToList().Select(t => new Sample
                        {
                            TrialId = t.TrialId,
                            AssessmentId = t.AssessmentId,
                            ImageLocal = t.ImageLocal,
                            ImageLocalLow = t.ImageLocalLow,
                            ImageUpload = t.ImageUpload,
                            PartRated = t.PartRated,
                            PlotId = t.PlotId,
                            PlotNumber = t.PlotNumber,
                            SampleNumber = t.SampleNumber,
                            TreatNumber = t.TreatNumber,
                            Block = t.Block,
                            ColumnNumber = t.ColumnNumber,
                            Combinations = t.Combinations,
                            PartRatedId = t.PartRatedId,
                            forUpload = t.forUpload,
                            DegreesImage = t.DegreesImage,
                            Altitude = t.Altitude,
                            Longitude = t.Longitude,
                            Latitud = t.Latitud,
                            Comment = t.Comment
                        }).ToList();

                    // Closes the gap left by the deleted sample. With samples 1, 2, 3 and 4 in a
                    // plot, deleting 2 renames 3 to 2 and 4 to 3. The matching `CombinationsBD`
                    // rows are updated in the same way, so the two tables keep the same numbering.
                    foreach (Sample sampl in sampleList)
                    {
                        // The new number is computed from the value read before any update, and
                        // each update targets the old number exactly. For sample 3 that means 3 −
                        // 1 = 2, applied to the rows with `SampleNumber`/`NumSample` equal to 3.
                        long lNewValSamp = (long)(sampl.SampleNumber - 1);
                        await connection.QueryAsync<Sample>("update [Sample] set  SampleNumber = '" + (lNewValSamp).ToString() + "' where ((AssessmentId==" + (sampl.AssessmentId).ToString() +
                                                              ") AND (PartRatedId==" + (sampl.PartRatedId).ToString() + ") AND (PlotNumber==" + (sampl.PlotNumber).ToString() + ") AND (SampleNumber==" + (sampl.SampleNumber).ToString() + "))");
                        await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set NumSample = " + (lNewValSamp).ToString() + " where ((AssessmentId==" + (sampl.AssessmentId).ToString() +
                                                              ") AND (PartRateId==" + (sampl.PartRatedId).ToString() + ") AND (NumPlot==" + (sampl.PlotNumber).ToString() + ") AND (NumSample==" + (sampl.SampleNumber).ToString() + "))");
                    }
                    if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(imageSource)))
                    {
                        File.Delete(imageSource);
                    }

                }
                else if ((await connection.QueryAsync<GeneralImage>("Select * from [GeneralImage] where ImageLocal=?", imageSource)).Count > 0)
                {
                    await connection.ExecuteAsync("delete from [GeneralImage] where ImageLocal=?", imageSource);
                    if ((DeviceInfo.Current.Platform == DevicePlatform.Android) && (File.Exists(imageSource)))
                    {
                        File.Delete(imageSource);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Deletes the combination rows of one assessment that have neither an image nor an upload
        /// (`IsImage` and `IsUpload` both false). It returns "Delete" when they were removed,
        /// "Cancel" when the user declined, and "No_Delete" when none existed or an error was
        /// caught.
        /// </summary>
        public async Task<string> DeleteCombinationsNoImageTrial(long assessId, string message, bool bMessage)
        {
            try
            {
                // The assessment id is compared as the quoted text `'5'` for an id of 5. The same
                // filter is repeated in the delete statement below, so the check and the delete
                // must be kept in step.
                if ((await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId='" + assessId.ToString() + "') AND (IsImage == false) AND (IsUpload == false))")).Count > 0)
                {
                    bool confirm = true;
                    // With `bMessage` false, `confirm` stays true, so matching rows are deleted
                    // without asking the user.
                    if (bMessage)
                        confirm = await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Delete all Samples", message, "Yes", "No");
                    if (confirm)
                    {
                        await connection.QueryAsync<CombinationsBD>("Delete from [CombinationsBD] where ((AssessmentId='" + assessId.ToString() + "') AND (IsImage == false) AND (IsUpload == false))");
                        return "Delete";
                    }
                    else
                        return "Cancel";
                }
                else
                    return "No_Delete";
            }
            catch (Exception ex)
            {
                // Returns the same "No_Delete" used when nothing matched, so callers cannot tell a
                // failure from an empty result by the return value alone.
                Crashes.TrackError(ex);
                return "No_Delete";
            }
        }

    }
}
