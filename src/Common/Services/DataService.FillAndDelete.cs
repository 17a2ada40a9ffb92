/*
 * Reads, fills and deletes rows in the local SQLite tables for rating combinations, samples,
 * growth-stage changes and assessments. Combination values are stored per assessment, plot,
 * subsample and part rated as a JSON array of items, each with an id, a value and an optional
 * missing flag. Two methods fill one combination id across every plot and subsample, either from a
 * previous assessment's stored values or from one fixed value. Each of them re-saves the row and
 * also passes the JSON to SaveCombintationSampleBD for samples that have a local image. The other
 * methods delete rows by assessment, sample key or trial, remove local image files on Android, and
 * rebuild Assesment objects from their stored JSON columns. Most methods catch exceptions, report
 * them with Crashes.TrackError and return a fallback value where they return one.
 */
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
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
        /// Reports whether any stored combination row of the assessment already holds an item for
        /// combId. It does this by a text search on the raw JSON column, not by parsing it.
        /// </summary>
        public async Task<bool> ExitCombinationBD(long assessmentId, long combId)
        {
            try
            {
                // The LIKE pattern wraps the id text in % wildcards, so combId 12 gives %"id":12%.
                // A match therefore depends on the JSON being written with a lowercase "id" key
                // and no space after the colon, which is how the serializer settings in this file
                // write it.
                CombinationsBD[] combArry =
                    (
                        await
                            connection.QueryAsync<CombinationsBD>(
                                "SELECT * FROM [CombinationsBD] WHERE AssessmentId = ? AND Combination LIKE ?",
                                new object[2] { assessmentId, $"%\"id\":{combId}%" })).ToArray();
                // A single matching row is enough to answer true.
                if (combArry == null || combArry.Count() > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // A failed query also answers true, the same result as a found match.
                return true;
            }
        }

        /// <summary>
        /// Copies one part rated's values from a previous assessment into combination id combId of
        /// the current assessment, for every plot and subsample. It first finds the previous
        /// assessment's combination with the same part-rated name, part-rated code and rating-type
        /// code, then reads that combination's item from each old row and writes it as combId into
        /// the matching new row. The result is true when the walk completes and false on any
        /// exception. Rows saved before a failure stay saved.
        /// </summary>
        public async Task<bool> InsertPrevCombintaions(Assesment prevAssessId, long assessmentId, long assId,
            long prId,
            string prName,
            string prCode, long combId, long subsamplesNumber, bool overwrite, string ratingType = null)
        {
            try
            {
                // Stays 0 when no combination matches, and then only old items whose Id is 0 can
                // be copied.
                long idCombPre = 0;
                // Only the first crop is searched, so an assessment with no crops throws here and
                // the method returns false.
                foreach (Organism organism in prevAssessId.Crops[0].Organisms)
                {
                    foreach (Combination comb in organism.Combinations)
                    {
                        if (comb.PartRated.Name == prName && comb.PartRated.PartRatedCode.Code == prCode &&
                            comb.RatingType.Code == ratingType)
                        {
                            idCombPre = comb.Id;
                            // This break only leaves the inner loop; the check below stops the
                            // outer one once a match is set.
                            break;
                        }
                    }
                    if (idCombPre != 0)
                        break;
                }

                // Max throws on an assessment with no samples, which ends the call with false.
                List<Sample> listSample = await connection.QueryAsync<Sample>("Select * from [Sample] where AssessmentId='" + assessmentId.ToString() + "'");
                long numMaxPlot = listSample.Max(x => x.PlotNumber);
                // Both combination tables are loaded once, before any writes. Each plot, subsample
                // and part rated slot is visited only once, so the stale lists are never read
                // again for a slot already written.
                List<CombinationsBD> listCombPrev = await GetCombinationBD(prevAssessId.Id);
                List<CombinationsBD> listComb = await GetCombinationBD(assessmentId);
                // Plots are visited as 1 up to the highest plot number; numbers no plot has are
                // skipped.
                for (long numPlot = 1; numPlot <= numMaxPlot; numPlot++)
                {

                    // The first sample found for the plot supplies the treatment number and plot
                    // id for every subsample of that plot.
                    Sample sample = listSample.FirstOrDefault(x => x.PlotNumber == numPlot);
                    if (sample == null) continue;
                    // A subsamplesNumber of zero or less writes nothing for any plot.
                    for (long numSample = 1; numSample <= subsamplesNumber; numSample++)
                    {
                        // This is the previous assessment's row for the same plot, subsample and
                        // part rated. If there is none, the list stays empty and nothing is
                        // written for this slot.
                        string combList = listCombPrev
                            .Where(x => x.NumPlot == numPlot &&  x.NumSample == numSample && x.PartRateId == prId)
                            .Select(x => x.Combination).FirstOrDefault();
                       
                        List<DataService.ItemComb> list = new List<DataService.ItemComb>();
                        if (combList != null)
                        {
                            list = JsonConvert.DeserializeObject<List<ItemComb>>(combList);
                        }
                        // This is the old value to copy. Without it the slot is skipped entirely
                        // and no row is created.
                        ItemComb combIem = list.FirstOrDefault(x => x.Id == idCombPre);
                        if (combIem !=null)
                        {
                            // This is the current assessment's row for the same slot, if one
                            // exists. Its other items are kept and re-saved with the new value.
                            CombinationsBD combNew = listComb.Where(x =>
                                x.PartRateId == prId && x.NumSample == numSample && x.NumPlot == numPlot).FirstOrDefault();
                            List<DataService.ItemComb> listItemNew = new List<DataService.ItemComb>();
                            if (combNew !=null && combNew.Combination != null)
                            {
                                listItemNew =
                                    JsonConvert.DeserializeObject<List<ItemComb>>(combNew.Combination);
                            }
                            ItemComb combItemNew = listItemNew.FirstOrDefault(x => x.Id == combId);
                            // When the item already exists, overwrite decides whether it is
                            // replaced or the slot is left as it is.
                            if (combItemNew != null)
                            {
                                if (overwrite)
                                {
                                    // A null Missing means a recorded value, which is copied. Any
                                    // non-null Missing is written as value 0 with Missing true.
                                    if (combIem.Missing == null)
                                    {
                                        combItemNew.Value = combIem.Value;
                                        combItemNew.Missing = null;
                                    }
                                    else
                                    {
                                        combItemNew.Value = 0;
                                        combItemNew.Missing = true;
                                    }
                                }
                                else
                                {
                                    // Skips serializing and saving, so the stored row keeps its
                                    // existing value.
                                    continue;
                                }
                            }
                            else
                            {
                                // A new item is appended whatever overwrite is, following the same
                                // missing rule as above.
                                if (combIem.Missing == null)
                                {
                                    listItemNew.Add(new DataService.ItemComb()
                                    {
                                        Id = combId,
                                        Value = combIem.Value

                                    });
                                }
                                else
                                {
                                    listItemNew.Add(new DataService.ItemComb()
                                    {
                                        Id = combId,
                                        Value = 0,
                                        Missing = true
                                    });
                                }
                            }
                            // NullValueHandling.Ignore drops Missing when it is null, so only
                            // missing items carry the flag. The naming strategy sets the property
                            // names that the "id": search in ExitCombinationBD relies on.
                            string json = JsonConvert.SerializeObject(listItemNew, new JsonSerializerSettings()
                            {
                                NullValueHandling = NullValueHandling.Ignore,
                                ContractResolver = new DefaultContractResolver()
                                {
                                    NamingStrategy = new LowercaseNamingStrategy()
                                }
                            });
                            // Upload and image flags come from the existing row; a row created
                            // here starts with both false.
                            bool isUpload = false;
                            bool isImage = false;
                            if (combNew != null)
                            {
                                isUpload = combNew.IsUpload;
                                isImage = combNew.IsImage;
                            }
                            CombinationsBD combination = new CombinationsBD()
                            {
                                AssessmentId = assessmentId,
                                NumSample = numSample,
                                NumPlot = numPlot,
                                NumTreatment = sample.TreatNumber,
                                PlotId = sample.PlotId,
                                PartRateId = prId,
                                PartRated = prName,
                                IsImage = isImage,
                                IsUpload = isUpload,
                                Combination = json

                            };
                            await InserOrReplaceCombination(combination);
                            // This looks up the sample with this exact subsample number on the
                            // plot and treatment. It can differ from sample above, which is only
                            // the plot's first sample.
                            var sampleImage = listSample.Find(x => x.SampleNumber == numSample && x.PlotNumber == numPlot && x.TreatNumber == sample.TreatNumber);

                            // Only samples with a real local image get the combination copied: the
                            // path must be non-empty and not noimages.png in any letter case.
                            if (sampleImage != null && sampleImage.ImageLocal != null &&
                                sampleImage.ImageLocal.ToLower() != "noimages.png" && sampleImage.ImageLocal != "")
                            {
                                // The JSON passed on is the one just saved, except that every
                                // ":.0" is rewritten as ":0".
                                await SaveCombintationSampleBD(combination.AssessmentId,
                                    combination.NumPlot,
                                    combination.NumSample,
                                    combination.PartRateId,
                                    combination.Combination.Replace(":.0", ":0"));
                            }
                        }
                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Fills combination id combId with one value for every plot and subsample of the
        /// assessment, following the same walk, overwrite rule and save steps as
        /// InsertPrevCombintaions. valueComb is either the word "missing" or integer text. Any
        /// other text makes int.Parse throw, which returns false and leaves the rows saved up to
        /// that point.
        /// </summary>
        public async Task<bool> InsertAllCombintaions(string valueComb, long assessmentId,
            long prId,
            string prName,
            long combId, long subsamplesNumber, bool overwrite)
        {
            try
            {
                List<Sample> listSample = await connection.QueryAsync<Sample>("Select * from [Sample] where AssessmentId='" + assessmentId.ToString() + "'");
                // An assessment with no samples makes Max throw, and the call returns false.
                long numMaxPlot = listSample.Max(x => x.PlotNumber);
                // Loaded once, before the loop, as each slot is visited only once.
                List<CombinationsBD> listComb = await GetCombinationBD(assessmentId);
                for (long numPlot = 1; numPlot <= numMaxPlot; numPlot++)
                {

                    // The first sample of the plot supplies treatment number and plot id for all
                    // its subsamples.
                    Sample sample = listSample.FirstOrDefault(x => x.PlotNumber == numPlot);
                    if (sample == null) continue;
                    for (long numSample = 1; numSample <= subsamplesNumber; numSample++)
                    {
                        // This is the existing row for the slot, if one exists. Its other items
                        // are kept.
                        CombinationsBD combNew = listComb.Where(x =>
                                x.PartRateId == prId && x.NumSample == numSample && x.NumPlot == numPlot)
                            .FirstOrDefault();
                        List<DataService.ItemComb> listItemNew = new List<DataService.ItemComb>();
                        if (combNew != null && combNew.Combination != null)
                        {
                            listItemNew =
                                JsonConvert.DeserializeObject<List<ItemComb>>(combNew.Combination);
                        }
                        ItemComb combItemNew = listItemNew.FirstOrDefault(x => x.Id == combId);
                        if (combItemNew != null)
                        {
                            // An existing item is changed only when overwrite is set. Otherwise
                            // the slot is skipped without saving.
                            if (overwrite)
                            {
                                // For example, "7" stores Value 7 with no missing flag. "missing"
                                // stores Value 0 with Missing true.
                                if (valueComb != "missing")
                                {
                                    combItemNew.Value = int.Parse(valueComb);
                                    combItemNew.Missing = null;
                                }
                                else
                                {
                                    combItemNew.Value = 0;
                                    combItemNew.Missing = true;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // A new item is appended whatever overwrite is.
                            if (valueComb != "missing")
                            {
                                listItemNew.Add(new DataService.ItemComb()
                                {
                                    Id = combId,
                                    Value = int.Parse(valueComb)
                                });
                            }
                            else
                            {
                                listItemNew.Add(new DataService.ItemComb()
                                {
                                    Id = combId,
                                    Value = 0,
                                    Missing = true
                                });
                            }
                        }
                        // Null Missing is left out of the JSON, and the naming strategy sets the
                        // property names that the id search relies on.
                        string json = JsonConvert.SerializeObject(listItemNew, new JsonSerializerSettings()
                        {
                            NullValueHandling = NullValueHandling.Ignore,
                            ContractResolver = new DefaultContractResolver()
                            {
                                NamingStrategy = new LowercaseNamingStrategy()
                            }
                        });
                        // Flags are carried over from the existing row, or default to false for a
                        // new one.
                        bool isUpload = false;
                        bool isImage = false;
                        if (combNew != null)
                        {
                            isUpload = combNew.IsUpload;
                            isImage = combNew.IsImage;
                        }
                        CombinationsBD combination = new CombinationsBD()
                        {
                            AssessmentId = assessmentId,
                            NumSample = numSample,
                            NumPlot = numPlot,
                            NumTreatment = sample.TreatNumber,
                            PlotId = sample.PlotId,
                            PartRateId = prId,
                            PartRated = prName,
                            IsImage = isImage,
                            IsUpload = isUpload,
                            Combination = json

                        };
                        await InserOrReplaceCombination(combination);
                        // This is the exact sample for this plot, subsample and treatment, used
                        // only to decide whether an image copy is needed.
                        var sampleImage = listSample.Find(x => x.SampleNumber == numSample && x.PlotNumber == numPlot && x.TreatNumber == sample.TreatNumber);

                        // Only samples whose local image path is non-empty and not noimages.png
                        // get the JSON copied.
                        if (sampleImage != null && sampleImage.ImageLocal != null &&
                            sampleImage.ImageLocal.ToLower() != "noimages.png" && sampleImage.ImageLocal != "")
                        {
                            await SaveCombintationSampleBD(combination.AssessmentId,
                                combination.NumPlot,
                                combination.NumSample,
                                combination.PartRateId,
                                combination.Combination.Replace(":.0", ":0"));
                        }



                    }

                }

                return true;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }
        }

        /// <summary>
        /// Removes every GSChangesBD row whose assessment, crop and organism ids all match, with
        /// the three ids written into the SQL text as numbers. Errors are reported and swallowed.
        /// </summary>
        public async Task DeleteGSChange(long assessmentID, long cropId, long organismId)
        {
            try
            {
                var list = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD] " +
                                                              "where ((AssessmentId=" + assessmentID.ToString() + ") AND " +
                                                              " (CropId=" + cropId.ToString() + ") AND (OrganismId=" + organismId.ToString() + "))");

                var listDel = await connection.QueryAsync<GSChangesBD>("delete from [GSChangesBD] " +
                   "where ((AssessmentId=" + assessmentID.ToString() + ") AND " +
                   " (CropId=" + cropId.ToString() + ") AND (OrganismId=" + organismId.ToString() + "))");
                var listDel2 = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD] " +
                                                              "where ((AssessmentId=" + assessmentID.ToString() + ") AND " +
                                                              " (CropId=" + cropId.ToString() + ") AND (OrganismId=" + organismId.ToString() + "))");
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Removes every combination row of the assessment. Errors are reported and not rethrown.
        /// </summary>
        public async Task DeleteCombinationsAss(long assessmentID)
        {
            try
            {
                await connection.ExecuteAsync("delete from [CombinationsBD] where AssessmentId=" + assessmentID.ToString());
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Deletes one sample row and its combination row, returning true when both statements ran
        /// and false on any exception. sampleID is split on '-', and parts 0, 1, 2 and 4 are used
        /// as trial id, assessment id, plot number and part rated id. A key with fewer than five
        /// parts throws and yields false.
        /// </summary>
        public async Task<bool> DeleteSampleId(string sampleID, string NumSampleCar, string PartRateId)
        {
            try
            {
                string[] sIds = sampleID.Split('-');
                // The subsample number comes from NumSampleCar, not from the key.
                await connection.QueryAsync<Sample>("Delete from [Sample] " +
                                                      "where ((TrialId = ?) AND (AssessmentId = ?) "
                                                      + " AND (PlotNumber = ?) AND" +
                                                      "(SampleNumber = ?) " +
                                                      " AND (PartRatedId = ?))",
                                                      sIds[0], sIds[1], sIds[2], NumSampleCar, sIds[4]);

                // This runs after the sample delete, so a failure here leaves the sample already
                // removed. The part rated id used here is the PartRateId argument, not the one
                // taken from the key.
                await connection.QueryAsync<CombinationsBD>("delete from [CombinationsBD] " +
                                                "where ((AssessmentId = ?) " + " AND (NumPlot = ?) AND " +
                                                "(NumSample = ?) " + " AND (PartRateId = ?))",
                                                sIds[1], sIds[2], NumSampleCar, PartRateId);
                return true;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return false;
            }


        }
        /// <summary>
        /// Deletes all samples of the assessment and then, on Android only, their local image
        /// files. Errors are reported and swallowed.
        /// </summary>
        public async Task DeleteSamplestionsAss(long assessmentID)
        {
            try
            {
                // The rows are read before the delete because their image paths are needed
                // afterwards.
                var filesList = await connection.QueryAsync<Sample>("Select * from [Sample] where AssessmentId='" + assessmentID.ToString() + "'");
                await connection.ExecuteAsync("delete from [Sample] where AssessmentId=" + assessmentID.ToString());
                if (filesList.Count > 0)
                {
                    // Only the ImageLocal path of each copied sample goes on to the deletion loop.
                    var listSamples = filesList.Select(t => new Sample()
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
                    }).ToList().Select(samp => samp.ImageLocal);

                    foreach (string fileName in listSamples)
                    {
                        if (DeviceInfo.Platform == DevicePlatform.Android)
                        {
                            // File.Exists is false for a null or missing path, so those entries
                            // are passed over.
                            if (File.Exists(fileName))
                            {
                                File.Delete(fileName);
                            }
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
        /// Empties the trial table. There is no try/catch here, so errors reach the caller.
        /// </summary>
        public async Task DeleteAllTrials()
        {
            await connection.QueryAsync<TrialBD>("delete from [TrialBD]");
        }
        /// <summary>
        /// Empties the sample table for all assessments. Unlike DeleteSamplestionsAss, no image
        /// files are removed.
        /// </summary>
        public async Task DeleteSamples()
        {

            await connection.QueryAsync<Sample>("delete from [Sample]");

        }

        /// <summary>
        /// Compares the trial's stored assessments with the server list in assesments. Each stored
        /// one that is absent from that list and has a CopyId below 1 is announced to the user and
        /// removed through DeleteAssessmentNotUpload. The result is (true, null) when every removal
        /// succeeds or when an exception occurs. On the first failed removal it stops and returns
        /// false with that assessment rebuilt as an Assesment.
        /// </summary>
        public async Task<(bool, Assesment)> DeleteAssessment(long trialId, List<Assesment> assesments)
        {

            try
            {

                var assessmentsBD = (await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where TrialId=" + trialId.ToString())).ToArray();
                // SampleTypes is serialized again here, so the stored text becomes a JSON string
                // that is decoded back below. For example, a,b becomes "a,b", which is decoded to
                // a,b and split into two entries. A null column serializes to null and ends as a
                // null array.
                var assessmentsUpload = assessmentsBD.Select(t => new AssesmentBD()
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
                    SaveSer = t.SaveSer
                }).ToList();

                foreach (AssesmentBD ass in assessmentsUpload)
                {

                    // Stored copies, those with a CopyId of 1 or more, are kept even when the
                    // server does not list them.
                    if (!assesments.Exists(x => x.Id == ass.Id) && ass.CopyId < 1)
                    {
                        // The alert is awaited, so each removal waits until the user accepts it.
                        await App.Current.MainPage.DisplayAlert("Assessment doesn't exist in the server databases",
                              "Trial " + ass.CodeTrial + " Assessment " + ass.EvNumber + ":" + Environment.NewLine + "This Assessment can not be updated because it doesn't exist in the server." +
                              Environment.NewLine + "It will be removed from the app!", "Accept");
                        // The label passed is the trial code and evaluation number, padded with
                        // spaces.
                        var del = await DeleteAssessmentNotUpload(ass.Id, " " + ass.CodeTrial + " " + ass.EvNumber + " ");
                        if (!del)
                        {

                            // Returned so the caller has the assessment whose removal failed, with
                            // its JSON columns decoded back into arrays.
                            var assessment = new Assesment
                            {
                                Id = ass.Id,
                                EvNumber = ass.EvNumber,
                                EvDate = ass.EvDate,
                                Use = ass.Use,
                                User = ass.User,
                                Comment = ass.Comment,
                                TrialId = ass.TrialId,
                                NumImages = ass.NumImages,
                                NumPlotsWithImages = ass.NumPlotsWithImages,
                                NumPlotsWithAssessments = ass.NumPlotsWithAssessments,
                                PartsRated = JsonConvert.DeserializeObject<PartRated[]>(ass.PartsRated),
                                SampleTypes = JsonConvert.DeserializeObject<string>(ass.SampleTypes)?.Split(','),
                                Crops = JsonConvert.DeserializeObject<Crop[]>(ass.Crops),
                                CodeTrial = ass.CodeTrial,
                                NumPlots = ass.NumPlots,
                                SaveSer = ass.SaveSer,
                                SavePR = ass.SavePR,
                                CopyId = ass.CopyId,
                                CancelAssessment = ass.CancelAssessment
                            };


                            return (false, assessment);
                        }
                    }
                }

                return (true, null);
            }
            catch (Exception ex)
            {
                return (true, null);
            }
        }
        /// <summary>
        /// Returns all combination rows of the assessment as new objects sorted by Id ascending, or
        /// null if the query fails.
        /// </summary>
        public async Task<List<Models.CombinationsBD>> GetCombinationInfo(long assessmentID)
        {
            try
            {
                var combinations = (await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where AssessmentId = " + assessmentID.ToString())).ToArray();
                var combinationsUpload = combinations.Select(t => new CombinationsBD()
                {
                    Id = t.Id,
                    AssessmentId = t.AssessmentId,
                    Combination = t.Combination,
                    IsImage = t.IsImage,
                    IsUpload = t.IsUpload,
                    NumPlot = t.NumPlot,
                    PlotId = t.PlotId,
                    NumSample = t.NumSample,
                    PartRateId = t.PartRateId,
                    PartRated = t.PartRated,
                    NumTreatment = t.NumTreatment,
                    Comment = t.Comment,
                    InternalOrder = t.InternalOrder,
                    ServerOrder = t.ServerOrder
                }).OrderBy(x => x.Id).ToList();
                return combinationsUpload;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the trial's assessments marked as cancelled, with Crops, PartsRated and
        /// SampleTypes decoded from their JSON text. The result is an empty list when there are
        /// none and null on any exception, including a bad JSON column.
        /// </summary>
        public async Task<List<Assesment>> LoadAssessmentCancel(long trialId)
        {
            try
            {
                var assessmentsBD = (await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where ((TrialId = " + trialId.ToString() + ") AND (CancelAssessment = true))")).ToArray();

                // SampleTypes is serialized again so that the DeserializeObject<string> call below
                // returns the original comma list before it is split.
                var assessmentsUpload = assessmentsBD.Select(t => new AssesmentBD()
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
                    SaveSer = t.SaveSer
                }).ToList();



                List<Assesment> assessments = new List<Assesment>();
                if (assessmentsUpload.Count > 0)
                {
                    foreach (AssesmentBD ass in assessmentsUpload)
                    {
                        var assessment = new Assesment
                        {
                            CodeTrial = ass.CodeTrial,
                            Comment = ass.Comment,
                            Crops = JsonConvert.DeserializeObject<Crop[]>(ass.Crops),
                            EvDate = ass.EvDate,
                            EvNumber = ass.EvNumber,
                            Id = ass.Id,
                            NumImages = ass.NumImages,
                            NumPlots = ass.NumPlots,
                            NumPlotsWithImages = ass.NumPlotsWithImages,
                            NumPlotsWithAssessments = ass.NumPlotsWithAssessments,
                            CopyId = ass.CopyId,
                            CancelAssessment = ass.CancelAssessment,
                            PartsRated = JsonConvert.DeserializeObject<PartRated[]>(ass.PartsRated),
                            SampleTypes = JsonConvert.DeserializeObject<string>(ass.SampleTypes)?.Split(','),
                            State = ass.State,
                            TrialId = ass.TrialId,
                            Use = ass.Use,
                            User = ass.User,
                            SaveSer = ass.SaveSer
                        };


                        assessments.Add(assessment);
                    }
                }



                return assessments;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }
        /// <summary>
        /// Sets a new evaluation number on one stored assessment. The number is passed as a query
        /// parameter, while the id is written into the SQL text. Errors are reported and swallowed.
        /// </summary>
        public async Task UpdateAssessmentNewEvNumber(long id, string ev_number)
        {
            try
            {
                await connection.QueryAsync<AssesmentBD>("update [AssesmentBD] set EvNumber = ? where Id==" + id.ToString(), ev_number);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
    }
}
