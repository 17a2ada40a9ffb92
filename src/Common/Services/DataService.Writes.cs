/*
 * Reads and writes the app's local SQLite tables through the shared `connection`. It covers sample
 * combinations, growth-stage (GS) changes, upload flags, teams, trials, assessments and favourite
 * trials. Several writes follow one pattern: select rows by a composite key, then either update
 * them in place or insert a new record. Row values mostly go into the SQL text by string
 * concatenation; strings such as combinations, icons and user names are passed as `?` parameters.
 * Most methods catch every exception, report it to App Center Crashes and carry on; the readers
 * then return null. `InserOrReplaceCombinationWithSample`, `InsertTrial`, `GetFavoriteTrialBD` and
 * the generic `Update`, `InsUpdateert` and `Delete` wrappers have no catch, so their exceptions
 * reach the caller.
 */
#nullable disable
using MiroLix.Interfaces;
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Keeps a sample's combination in two places: the `Combinations` column of the matching
        /// `Sample` row, and a `CombinationsBD` row keyed by assessment, part rated, plot and
        /// sample number. There is no try/catch, so a database error reaches the caller, possibly
        /// after the `Sample` row has already changed.
        /// </summary>
        public async Task InserOrReplaceCombinationWithSample(CombinationsBD combination, long AssessmentId, long NumPlot, long NumSample, long PartRateId)
        {
            //save beetwen tables with samples and combinations
            _ = await connection.QueryAsync<Sample>("update [Sample] set " +
                    " Combinations = ?" +
                    " where ((AssessmentId==" + AssessmentId + ") AND (PartRatedId==" + PartRateId + ") AND (PlotNumber==" + NumPlot + ") AND (SampleNumber==" + NumSample + "))", combination.Combination);

            // Looks for an existing combination row with the same four keys, so the next step can
            // choose between updating it and adding a new one.
            var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where " +
                   "((AssessmentId==" + AssessmentId + ") AND (PartRateId==" + PartRateId + ") AND (NumPlot==" + NumPlot + ") AND (NumSample==" + NumSample + "))");

            // With one or more matches, only the `Combination` text is overwritten and the other
            // columns keep their stored values. With no match, the whole object is handed to
            // `InsertOrReplace`.
            if (list.Count > 0)
            {
                _ = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set " +
                    " Combination = ?" +
                    " where ((AssessmentId==" + AssessmentId + ") AND (PartRateId==" + PartRateId + ") AND (NumPlot==" + NumPlot + ") AND (NumSample==" + NumSample + "))", combination.Combination);
            }
            else
            {
                await InsertOrReplace(combination);
            }
        }

        /// <summary>
        /// Save GS on update the assesment
        /// </summary>
        public async Task InserOrReplaceGSChange(GSChangesBD gs)
        {
            try
            {
                // Upserts a GS change keyed by assessment, crop and organism. A lookup failure is
                // reported and nothing is written.
                var gslist = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD] where  " +
                        "((AssessmentId==" + gs.AssessmentId + ") AND (CropId==" + gs.CropId + ") AND (OrganismId==" + gs.OrganismId + "))");

                if (gslist.Count > 0)
                {
                    // An existing row gets only its `Gs_from` and `Gs_to` updated. `Type` and any
                    // other column keep their stored values.
                    await connection.QueryAsync<GSChangesBD>("update [GSChangesBD] set Gs_from = ?,  Gs_to = ?" +
                    " where ((AssessmentId==" + gs.AssessmentId + ") AND (CropId==" + gs.CropId + ") AND (OrganismId==" + gs.OrganismId + "))", gs.Gs_from, gs.Gs_to);


                }
                else
                {
                    // No row for this key yet, so the full object, including `Type`, is stored.
                    await InsertOrReplace(gs);
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }


        }


        /// <summary>
        /// Save a new GS when assesment is copy and need to change all GSChange save before
        /// </summary>      
        public async Task InserOrReplaceNewGSChange(GSChangesBD gsOld, GSChangesBD gsNew)
        {
            try
            {
                // Looks for rows under the old key. When an assessment is copied, for example from
                // assessment 10 to 25, the row (10, crop, organism) is moved rather than
                // duplicated.
                var gslist = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD] where  " +
                        "((AssessmentId==" + gsOld.AssessmentId + ") AND (CropId==" + gsOld.CropId + ") AND (OrganismId==" + gsOld.OrganismId + "))");

                if (gslist.Count > 0)
                {
                    // Rewrites the key columns from the old triple to the new one. The row keeps
                    // its existing `Gs_from`, `Gs_to` and `Type`, so the stage values in `gsNew`
                    // are not applied on this path.
                    await connection.QueryAsync<GSChangesBD>("update [GSChangesBD] set AssessmentId = " + gsNew.AssessmentId + ", CropId = " + gsNew.CropId
                        + ", OrganismId = " + gsNew.OrganismId +
                    " where ((AssessmentId==" + gsOld.AssessmentId + ") AND (CropId==" + gsOld.CropId + ") AND (OrganismId==" + gsOld.OrganismId + "))");


                }
                else
                {
                    // No row under the old key, so `gsNew` is stored as a fresh record.
                    await InsertOrReplace(gsNew);
                }

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Get the GS changes of an assessment, crop and organism
        /// </summary>
        /// <returns>List<GSChangesBD></returns>
        public async Task<List<GSChangesBD>> GetGSChange(long idAss, long idCrop, long idOrgan)
        {
            try
            {
                // Returns every stored GS change for one assessment, crop and organism. An empty
                // list means none were found, while null means the query failed and was reported.
                var listQuery = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD] where " +
                   "((AssessmentId==" + idAss + ") AND (CropId==" + idCrop + ") AND (OrganismId==" + idOrgan + "))");
                var list = listQuery.ToArray();
                // Builds detached copies that carry only these six properties. Any other column of
                // `GSChangesBD` keeps its default value in the returned objects.
                var result = list.Select(t => new GSChangesBD()
                {
                    AssessmentId = t.AssessmentId,
                    CropId = t.CropId,
                    OrganismId = t.OrganismId,
                    Type = t.Type,
                    Gs_from = t.Gs_from,
                    Gs_to = t.Gs_to
                }).ToList();
                return result;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }

        }

        /// <summary>
        /// Get all GS
        /// </summary>
        public async Task<List<GSChangesBD>> GetAllGSChange()
        {
            try
            {
                // Same mapping as `GetGSChange`, but across the whole table and with no filter.
                var listQuery = await connection.QueryAsync<GSChangesBD>("Select * from [GSChangesBD]");
                var list = listQuery.ToArray();
                var result = list.Select(t => new GSChangesBD()
                {
                    AssessmentId = t.AssessmentId,
                    CropId = t.CropId,
                    OrganismId = t.OrganismId,
                    Type = t.Type,
                    Gs_from = t.Gs_from,
                    Gs_to = t.Gs_to
                }).ToList();
                return result;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }



        /// <summary>
        /// Writes only the `Sample.Combinations` column for one sample. The `CombinationsBD` table
        /// is left unchanged.
        /// </summary>
        public async Task SaveCombintationSampleBD(long assesmentId, long numPlot, long numSampCom, long partRatesId, string combination)
        {
            try
            {
                await connection.QueryAsync<Sample>("update [Sample] set " +
                                    " Combinations = ?" +
                                    " where ((AssessmentId==" + assesmentId + ") AND (PartRatedId==" + partRatesId + ") AND (PlotNumber==" + numPlot + ") AND (SampleNumber==" + numSampCom + "))", combination);

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }

        /// <summary>
        /// Removes a combination record and then writes `comb.Combination` into the sample's
        /// `Combinations` column.
        /// </summary>
        public async Task DeleteCombintationSampleBD(CombinationsBD comb, long assesmentId, long numPlot, long numSampCom, long partRatesId)
        {
            try
            {
                // The row to delete is found through the fields of `comb` itself. The `Sample`
                // update that follows uses the separate parameters instead, so the two keys can
                // differ if the caller passes different values.
                await connection.QueryAsync<CombinationsBD>("Delete from [CombinationsBD] where " +
                   "((AssessmentId==" + comb.AssessmentId + ") AND (PartRateId==" + comb.PartRateId + ") AND (NumPlot==" + comb.NumPlot + ") AND (NumSample==" + comb.NumSample + "))");

                // Runs after the delete. If the delete throws, the catch skips this update and the
                // sample keeps its previous combination text.
                await connection.QueryAsync<Sample>("update [Sample] set " +
                    " Combinations = ?" +
                     " where ((AssessmentId==" + assesmentId + ") AND (PartRatedId==" + partRatesId + ") AND (PlotNumber==" + numPlot + ") AND (SampleNumber==" + numSampCom + "))", comb.Combination);

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }


        }
        /// <summary>
        /// Bulk-inserts any mapped model list. The `true` argument makes sqlite-net run the whole
        /// batch in one transaction, so one failing row rolls back the batch. The failure is then
        /// reported rather than thrown.
        /// </summary>
        public async Task Insert<T>(List<T> models)
        {
            try
            {
                await connection.InsertAllAsync(models, true);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

        }


        /// <summary>
        /// Marks one combination as uploaded, matching on the four key fields read from `comb`.
        /// </summary>
        public async Task UpdateCombinationUpload(CombinationsBD comb)
        {
            try
            {

                // The query returns nothing for an UPDATE. `samples` is unused, and only the side
                // effect on the table matters.
                var samples = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsUpload = true" +
               " where ((AssessmentId==" + comb.AssessmentId + ") AND (PartRateId==" + comb.PartRateId + ") AND (NumPlot==" + comb.NumPlot + ") AND (NumSample==" + comb.NumSample + "))");


            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Same update as the overload above, for callers that hold the key values rather than a
        /// `CombinationsBD` object.
        /// </summary>
        public async Task UpdateCombinationUpload(long AssessmentId, long PartRateId, long NumPlot, long NumSample)
        {
            try
            {

                var samples = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsUpload = true" +
               " where ((AssessmentId==" + AssessmentId + ") AND (PartRateId==" + PartRateId + ") AND (NumPlot==" + NumPlot + ") AND (NumSample==" + NumSample + "))");


            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Stores the sample's `forUpload` flag, matched by trial, assessment, plot and sample
        /// number. It can then delete the local image file.
        /// </summary>
        public async Task UpdateSampleForUpload(Sample sample)
        {
            try
            {

                // `forUpload` is concatenated into the SQL, so the bool appears as its C# text,
                // "True" or "False".
                var samples = await connection.QueryAsync<Sample>("update [Sample] set forUpload = " + sample.forUpload +
                    " where ((TrialId==" + sample.TrialId + ") AND (AssessmentId==" + sample.AssessmentId + ") AND (PlotNumber==" + sample.PlotNumber + ") AND (SampleNumber==" + sample.SampleNumber + "))");

                // The file deletion depends on the app setting and on running under Android. It
                // does not depend on the `forUpload` value just written.
                var appSettings = await _appSettingsService.GetAppSettings();
                if (appSettings.DeleteImagesAndVideosAfterUploading)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        // `File.Exists` returns false for a null or missing path, so deletion is
                        // attempted only when the file is actually there.
                        if (File.Exists(sample.ImageLocal))
                        {
                            File.Delete(sample.ImageLocal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Same flow as `UpdateSampleForUpload` for a general image, but the rows are matched on
        /// trial and assessment only. Every general image of that assessment therefore gets the
        /// same flag.
        /// </summary>
        public async Task UpdateGeneralImageForUpload(GeneralImage generalImage)
        {
            try
            {

                var samples = await connection.QueryAsync<GeneralImage>("update [GeneralImage] set forUpload = " + generalImage.forUpload +
                    " where ((TrialId==" + generalImage.TrialId + ") AND (AssessmentId==" + generalImage.AssessmentId + "))");


                // The stored setting decides whether the local copy is removed once its upload
                // state has been recorded. This happens only under Android.
                var appSettings = await _appSettingsService.GetAppSettings();
                if (appSettings.DeleteImagesAndVideosAfterUploading)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        if (File.Exists(generalImage.ImageLocal))
                        {
                            File.Delete(generalImage.ImageLocal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Enables or disables one team by its `IdPrimay` value. The flag is written into the SQL
        /// text, while the id is bound as a parameter.
        /// </summary>
        public async Task UpdateTeam(string id, bool isEnable)
        {
            try
            {

                var teams = await connection.QueryAsync<Teams>("update [Teams] set IsEnable = " + isEnable +
                               " where (IdPrimay==?)", id);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Brings the local `Teams` rows for a user in line with `userData.Groups`, matching teams
        /// by `Name`. Missing groups are added as enabled teams. Stored teams whose name is no
        /// longer among the groups are deleted. Teams present on both sides keep their stored
        /// `IsEnable`.
        /// </summary>
        public async Task UpdateAllTeams(User userData)
        {
            try
            {

                // Snapshot of the user's current teams, taken before any inserts. The removal loop
                // below therefore checks only rows that existed at the start.
                var teamsQuery = await connection.QueryAsync<Teams>("Select * from [Teams] where UserValue == ?", userData.Username);
                var teams = teamsQuery.ToArray();

                var result = teams.Select(t => new Teams()
                {
                    Id = t.Id,
                    IdPrimay = t.IdPrimay,
                    UserValue = t.UserValue,
                    Name = t.Name,
                    IsEnable = t.IsEnable
                }).ToList();


                var groups = userData.Groups;

                // A null `Groups` makes this loop throw. The catch reports it, and no team is
                // added or removed.
                foreach (var item in groups)
                {
                    var teamToUpdate = result.Find(x => x.Name == item.Name);
                    if (teamToUpdate == null)
                    {
                        // A new team's `IdPrimay` is the user name followed by the group name. For
                        // example, user "user1" and group "TeamA" give "user1TeamA".
                        var p = new Teams()
                        {
                            IdPrimay = userData.Username + item.Name,
                            Id = item.Id,
                            Name = item.Name,
                            IsEnable = true,
                            UserValue = userData.Username
                        };

                        await connection.InsertAsync(p);

                    }
                }

                foreach (var item in result)
                {
                    // `Groups` is searched by name. A stored team with no same-named group is
                    // treated as one the user has left.
                    var teamExits = Array.Find(userData.Groups, s => s.Name == item.Name);
                    if (teamExits == null)
                    {

                        // Deletes by user and name rather than by primary key, so every row of
                        // that user with that name is removed.
                        var query = await connection.QueryAsync<Teams>("delete from [Teams] " +
                       "where ((UserValue=?) AND " +
                       " (Name=?))", item.UserValue, item.Name);
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Returns detached copies of the user's teams. Null means the query failed and was
        /// reported.
        /// </summary>
        public async Task<List<Teams>> GetAllTeamsUser(string userName)
        {
            try
            {
                var teamsQuery = await connection.QueryAsync<Teams>("Select * from [Teams] where UserValue == ?", userName);
                var teams = teamsQuery.ToArray();
                var result = teams.Select(t => new Teams()
                {
                    Id = t.Id,
                    IdPrimay = t.IdPrimay,
                    UserValue = t.UserValue,
                    Name = t.Name,
                    IsEnable = t.IsEnable
                }).ToList();
                return result;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Mirrors `UpdateGeneralImageForUpload` for general videos. The local file path is read
        /// from `ImageLocal`.
        /// </summary>
        public async Task UpdateGeneralVideoForUpload(GeneralVideo generaVideo)
        {
            try
            {

                var samples = await connection.QueryAsync<GeneralVideo>("update [GeneralVideo] set forUpload = " + generaVideo.forUpload +
                    " where ((TrialId==" + generaVideo.TrialId + ") AND (AssessmentId==" + generaVideo.AssessmentId + "))");


                // Same rule as for images: the local file is removed only when the setting is on
                // and the platform is Android.
                var appSettings = await _appSettingsService.GetAppSettings();
                if (appSettings.DeleteImagesAndVideosAfterUploading)
                {
                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                    {
                        if (File.Exists(generaVideo.ImageLocal))
                        {
                            File.Delete(generaVideo.ImageLocal);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Resets the image state of one sample: it is no longer queued for upload and shows the
        /// placeholder image. `sample` is not read; the key comes from `comb`.
        /// </summary>
        public async Task UpdateSampleNotImage(Sample sample, CombinationsBD comb)
        {
            try
            {
                // The match covers assessment, plot and sample number but not the part rated.
                // Every `Sample` row sharing those three values is reset.
                var samples = await connection.QueryAsync<Sample>("update [Sample] set forUpload = false, ImageLocalLow = 'noimages.png'" +
                                 " where ((AssessmentId==" + comb.AssessmentId + ") AND (PlotNumber==" + comb.NumPlot + ") AND (SampleNumber==" + comb.NumSample + "))");

            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Resets the image and upload state of every sample in a plot and stores the combination's
        /// `PartRated` on them.
        /// </summary>
        public async Task UpdateSampleComb(CombinationsBD comb)
        {
            try
            {
                // The match uses assessment and plot only, so all sample numbers in that plot are
                // changed. `PartRated` is bound as a parameter.
                var samples = await connection.QueryAsync<Sample>("update [Sample] set forUpload = false, ImageLocalLow = '"
                    + "noimages.png" + "', " +
                    "ImageUpload = '" + "ic_upload_car.png" + "', " +
                    "PartRated = ?" +
                    " where ((AssessmentId==" + comb.AssessmentId + ") AND (PlotNumber==" + comb.NumPlot + ") )", comb.PartRated);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
        /// <summary>
        /// Converts the downloaded trials into `TrialBD` rows and bulk-inserts them in one
        /// transaction. There is no try/catch, so a failure propagates to the caller. A null list
        /// inserts an empty batch.
        /// </summary>
        public async Task InsertTrial(List<Trial> trials)
        {
            var newListToInsert = new List<TrialBD>();
            if (trials != null)
            {
                foreach (var item in trials)
                {
                    // List fields are flattened to text. `Crops` and `Organisms` are comma-joined,
                    // so crops [3, 7] become "3,7". `Plots` and `Organism_codes` are stored as
                    // JSON.
                    var trialBD = new TrialBD()
                    {
                        Code = item.Code,
                        Crops = string.Join(",", item.Crops),
                        Id = item.Id,
                        NumAssessments = item.NumAssessments,
                        NumImages = item.NumImages,
                        NumPlots = item.NumPlots,
                        Organisms = string.Join(",", item.Organisms),
                        StringCrops = item.StringCrops,
                        StringOrganisms = item.StringOrganisms,
                        Owner_group_id = item.Owner_group_id,
                        Latest_assessment_date = item.Latest_assessment_date,
                        Latest_assessment_date_ignoring_samples = item.Latest_assessment_date_ignoring_samples,
                        Latest_assessment_date_ignoring_samples_until_today = item.Latest_assessment_date_ignoring_samples_until_today,
                        Title = item.Title,
                        Use = item.Use,
                        Year = item.Year,
                        Plots = JsonConvert.SerializeObject(item.Plots),
                        Organism_codes = JsonConvert.SerializeObject(item.Organism_codes),
                        HasPositionInfo = (item.Positioning != null),
                    };
                    newListToInsert.Add(trialBD);
                }
            }

            await connection.InsertAllAsync(newListToInsert, true);
        }

        /// <summary>
        /// Stores downloaded assessments one by one with insert-or-replace. Each call stands alone,
        /// so rows written before a failure stay saved; the failure is reported.
        /// </summary>
        public async Task InsertAssessments(List<Assesment> assesments)
        {
            try
            {
                var newListToInsert = new List<AssesmentBD>();
                if (assesments != null)
                {
                    foreach (var item in assesments)
                    {
                        var assesmentBD = new AssesmentBD()
                        {
                            CodeTrial = item.CodeTrial,
                            Comment = item.Comment,
                            Crops = JsonConvert.SerializeObject(item.Crops),
                            EvDate = item.EvDate,
                            EvNumber = item.EvNumber,
                            Id = item.Id,
                            NumImages = item.NumImages,
                            NumPlots = item.NumPlots,
                            NumPlotsWithImages = item.NumPlotsWithImages,
                        };
                        assesmentBD.NumPlotsWithAssessments = item.NumPlotsWithAssessments;
                        // `Crops` and `PartsRated` are stored as JSON text, while `SampleTypes`
                        // below is comma-joined.
                        assesmentBD.PartsRated = JsonConvert.SerializeObject(item.PartsRated);

                        // A null `SampleTypes` is stored as an empty string, so the column never
                        // holds null on this path.
                        if (item.SampleTypes != null)
                        {
                            assesmentBD.SampleTypes = string.Join(",", item.SampleTypes);
                        }
                        else
                        {
                            assesmentBD.SampleTypes = "";
                        }
                        assesmentBD.State = item.State;
                        assesmentBD.TrialId = item.TrialId;
                        assesmentBD.Use = item.Use;
                        assesmentBD.User = item.User;
                        assesmentBD.CopyId = item.CopyId;
                        assesmentBD.CancelAssessment = item.CancelAssessment;
                        // Every assessment stored by this batch method has `SaveSer` set to false,
                        // whatever value it came in with.
                        assesmentBD.SaveSer = false;


                        newListToInsert.Add(assesmentBD);

                    }
                }

                // Insert-or-replace overwrites an existing row with the same primary key, so
                // downloading the same assessments again refreshes them instead of duplicating
                // them.
                foreach (var item in newListToInsert)
                {
                    await connection.InsertOrReplaceAsync(item);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Stores a single assessment with a plain insert. Unlike the batch method, it keeps the
        /// incoming `SaveSer` value and does not map a null `SampleTypes` to an empty string.
        /// </summary>
        public async Task InsertAssessment(Assesment assesment)
        {
            try
            {
                if (assesment != null)
                {
                    var assesmentBD = new AssesmentBD()
                    {
                        CodeTrial = assesment.CodeTrial,
                        Comment = assesment.Comment,
                        Crops = JsonConvert.SerializeObject(assesment.Crops),
                        EvDate = assesment.EvDate,
                        EvNumber = assesment.EvNumber,
                        Id = assesment.Id,
                        NumImages = assesment.NumImages,
                        NumPlots = assesment.NumPlots,
                        NumPlotsWithImages = assesment.NumPlotsWithImages,
                    };
                    assesmentBD.NumPlotsWithAssessments = assesment.NumPlotsWithAssessments;
                    assesmentBD.PartsRated = JsonConvert.SerializeObject(assesment.PartsRated);
                    assesmentBD.SampleTypes = string.Join(",", assesment.SampleTypes);
                    assesmentBD.State = assesment.State;
                    assesmentBD.TrialId = assesment.TrialId;
                    assesmentBD.Use = assesment.Use;
                    assesmentBD.User = assesment.User;
                    assesmentBD.CopyId = assesment.CopyId;
                    assesmentBD.CancelAssessment = assesment.CancelAssessment;
                    assesmentBD.SaveSer = assesment.SaveSer;

                    // Plain insert rather than insert-or-replace, so an existing row with the same
                    // key is not overwritten. Any resulting error is reported by the catch.
                    await connection.InsertAsync(assesmentBD);
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }


        /// <summary>
        /// Upserts the favourite state of a trial into `FavoriteTrialBD`, keyed by `IdTrial`, then
        /// copies the same state onto the matching `TrialBD` row.
        /// </summary>
        public async Task UpdateFavoriteTrial(FavoriteTrialBD favoriteTrial)
        {
            try
            {
                var list = await connection.QueryAsync<FavoriteTrialBD>("Select * from [FavoriteTrialBD] where " +
                   "(IdTrial==" + favoriteTrial.IdTrial + ")");

                if (list.Count > 0)
                {
                    // `IsFavorite` is written as bool text, and the icon is passed as a parameter.
                    var result = await connection.QueryAsync<FavoriteTrialBD>("update [FavoriteTrialBD] set " +
                   "IsFavorite = " + favoriteTrial.IsFavorite + ",  IconFavorite = ?" +
                   " where (IdTrial=" + favoriteTrial.IdTrial + ")", favoriteTrial.IconFavorite);
                }
                else
                {
                    // Inserts a new favourite row. `Id` is not given, so that column is left to
                    // the table.
                    var result = await connection.QueryAsync<FavoriteTrialBD>("insert into " +
                   "FavoriteTrialBD(IdTrial, IsFavorite, IconFavorite) VALUES(" + favoriteTrial.IdTrial +
                   ", " + favoriteTrial.IsFavorite + ", ?)", favoriteTrial.IconFavorite);
                }

                // Runs on both branches so the trial list, read from `TrialBD`, shows the same
                // favourite state. If no trial has that id, nothing changes.
                var result1 = await connection.QueryAsync<TrialBD>("update [TrialBD] set " +
                   "IsFavorite = " + favoriteTrial.IsFavorite + ",  IconFavorite = ?" +
                   " where (Id=" + favoriteTrial.IdTrial + ")", favoriteTrial.IconFavorite);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Returns detached copies of the favourite rows for one trial. There is no try/catch here,
        /// so a query error propagates instead of producing null.
        /// </summary>
        public async Task<List<FavoriteTrialBD>> GetFavoriteTrialBD(long trialId)
        {
            var favTrialQuery = await connection.QueryAsync<FavoriteTrialBD>("Select * from " +
                "[FavoriteTrialBD] where (FavoriteTrialBD.IdTrial=" + trialId + ")");
            var favTrial = favTrialQuery.ToArray();
            var result = favTrial.Select(t => new FavoriteTrialBD()
            {
                Id = t.Id,
                IdTrial = t.IdTrial,
                IsFavorite = t.IsFavorite,
                IconFavorite = t.IconFavorite
            }).ToList();
            return result;
        }

        /// <summary>
        /// Returns detached copies of every favourite row. Null means the query failed and was
        /// reported.
        /// </summary>
        public async Task<List<FavoriteTrialBD>> GetFavoriteTrialsBD()
        {
            try
            {
                var favTrialQuery = await connection.QueryAsync<FavoriteTrialBD>("Select * from [FavoriteTrialBD]");
                var favTrial = favTrialQuery.ToArray();
                var result = favTrial.Select(t => new FavoriteTrialBD()
                {
                    Id = t.Id,
                    IdTrial = t.IdTrial,
                    IsFavorite = t.IsFavorite,
                    IconFavorite = t.IconFavorite
                }).ToList();
                return result;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }


        /// <summary>
        /// Updates a single model by its primary key through sqlite-net. Exceptions reach the
        /// caller.
        /// </summary>
        public async Task Update<T>(T model)
        {
            await connection.UpdateAsync(model);
        }

        /// <summary>
        /// Updates every model in the list by primary key. By default sqlite-net runs this in one
        /// transaction. Exceptions reach the caller.
        /// </summary>
        public async Task InsUpdateert<T>(List<T> models)
        {


            await connection.UpdateAllAsync(models);
        }
        /// <summary>
        /// Deletes a single model by its primary key. Exceptions reach the caller.
        /// </summary>
        public async Task Delete<T>(T model)
        {

            await connection.DeleteAsync(model);

        }

    }

}
