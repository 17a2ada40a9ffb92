/*
 * Keeps each user's local SQLite store of trials, assessments, combinations, samples and media,
 * and merges combinations coming from the server into it. OpenOrCreateDB assigns the shared
 * connection that the other methods read, so it must complete before any of them is called. Most
 * writers follow one pattern: select rows by a composite key, update chosen columns when a match
 * exists, and otherwise fall back to InsertOrReplace, which upserts by primary key. Most methods
 * track and swallow errors through App Center Crashes, but Insert, ReplaceCombination,
 * GetSamplesBD and InserOrReplaceOnlyCombination let exceptions reach the caller.
 * InserOrReplaceOnlyCombination also asks the user, through action sheets, which side wins when
 * local and incoming data disagree.
 */
using SQLite;
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using MiroLix.Interfaces;
using MiroLix.Helpers;
using MiroLix.ViewModels;
using MiroLix.Models.Database;
using Mopups.Extensions;
using System.IO;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Read by every query method. OpenOrCreateDB assigns it on iOS and Android, and each such
        /// call replaces the connection opened before it.
        /// </summary>
        SQLiteAsyncConnection connection;
        private readonly IAppSettingsService _appSettingsService;

        /// <summary>
        /// Private, so instances can only be made inside the class. The settings service is
        /// resolved once from the service locator at construction.
        /// </summary>
        private DataService()
        {
            _appSettingsService = ServiceHelper.GetService<IAppSettingsService>();
        }

        /// <summary>
        /// Returns the shared instance held in _instance; the getter itself creates nothing.
        /// </summary>
        public static DataService Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Opens one database file per user, named SELRAVAN_ plus the user name; for example, user1
        /// gives SELRAVAN_user1.db3. Every failure, including table creation, is tracked and
        /// swallowed, so callers cannot tell whether the connection is usable.
        /// </summary>
        internal async Task OpenOrCreateDB()
        {
            try
            {
                // The starting folder is the parent of the documents folder. On iOS it is replaced
                // just below by the documents folder itself.
                String path = System.IO.Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).FullName;
                string usr = MainViewModel.GetInstance().Usarname;

                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    path = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                }

                // Only the folder is ensured here; the database file is created later, when the
                // connection opens.
                if (!System.IO.Directory.Exists(path))
                {
                    System.IO.Directory.CreateDirectory(path);
                }

                // Default file location, used on Android: the same parent folder as above, with
                // the user name embedded in the file name.
                String pathDb = Path.Combine(System.IO.Directory.GetParent(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)).FullName, "SELRAVAN_" + usr + ".db3");

                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    // On iOS the file goes to Library/Database, reached by going one level up from
                    // the documents folder. The folder is created when missing so that the open
                    // below can create the file.
                    string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "..", "Library", "Database");
                    if (!Directory.Exists(folder))
                    {
                        Directory.CreateDirectory(folder);
                    }

                    pathDb = Path.Combine(folder, "SELRAVAN_" + usr + ".db3");
                }

                // iOS opens read-write with create and shared cache, and stores DateTime values as
                // ticks. Android below uses the default flags and stores DateTime as text, so date
                // columns are written in different formats on the two platforms.
                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
                {
                    //flags 131078
                    connection = new SQLiteAsyncConnection(pathDb, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache, true);
                }
                // On a platform that is neither iOS nor Android, connection keeps whatever it held
                // before. If it was never assigned, the first CreateTableAsync throws and the
                // catch below tracks the error.
                if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
                {
                    connection = new SQLiteAsyncConnection(pathDb, false);
                }

                // CreateTableAsync creates each table when it is missing and adds columns a model
                // has gained, keeping existing rows, so it is safe to run on every open. A failure
                // on one table stops the ones after it.
                await connection.CreateTableAsync<TrialBD>();
                await connection.CreateTableAsync<Teams>();
                await connection.CreateTableAsync<AssesmentBD>();
                await connection.CreateTableAsync<Sample>();
                await connection.CreateTableAsync<CombinationsBD>();
                await connection.CreateTableAsync<OrderCombinationsBD>();
                await connection.CreateTableAsync<GeneralImage>();
                await connection.CreateTableAsync<GSChangesBD>();
                await connection.CreateTableAsync<GeneralVideo>();
                await connection.CreateTableAsync<PredefinedEvaluationBD>();
                await connection.CreateTableAsync<FavoriteTrialBD>();

                await connection.CreateTableAsync<SpeechSettingsDb>();
                await connection.CreateTableAsync<SpeechActionDictionariesDb>();
                await connection.CreateTableAsync<KeyboardSettingsDb>();

                await connection.CreateTableAsync<TrialPositionDb>();
                await connection.CreateTableAsync<AppSettingsDb>();
            }
            catch (Exception ex){
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Plain insert with no error handling. A constraint violation, or a call made before
        /// OpenOrCreateDB, reaches the caller, unlike with InsertOrReplace.
        /// </summary>
        public async Task Insert<T>(T model)
        {
            await connection.InsertAsync(model);
        }

        /// <summary>
        /// Upserts by the model's primary key. Errors are tracked and swallowed, so every method
        /// here that falls back to this call completes normally even when the write fails.
        /// </summary>
        public async Task InsertOrReplace<T>(T model)
        {
            try
            {
                await connection.InsertOrReplaceAsync(model);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Clears IsImage on the combination rows matching the four-part key; if no row matches,
        /// nothing changes. QueryAsync only runs the UPDATE here, and its result holds no rows.
        /// </summary>
        public async Task CombinationNoImage(long assessId,long partRateId,long numPlot,long numSample){
            try {
                var t2 = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = false " +
                                                                     " where (" +
                                                                     " (AssessmentId==" + assessId.ToString() + ") AND" +
                                                                     " (PartRateId==" + partRateId.ToString() + ") AND" +
                                                                     " (NumPlot==" + numPlot.ToString() + ") AND" +
                                                                     " (NumSample==" + numSample.ToString() + "))");

            }catch (Exception e){
                           Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Sets InternalOrder to order on the CombinationsBD row whose Id is combId. Only the
        /// UPDATE writes; the SELECTs around it read rows without changing the table. An unknown
        /// combId leaves the table unchanged.
        /// </summary>
        public async Task CombinationChangeOrder(long combId,long order){
            try {
                  var t1 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]" +
                                                       " where (" +
                                                       " (Id==" + combId.ToString() + "))");

                var t4 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]");

                var t2 = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set InternalOrder = " + order.ToString() +
                                                                    " where (" +
                                                                     " (Id==" + combId.ToString() + "))");

                var t3 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where (" +
                      " (Id==" + combId.ToString() + "))");
             

            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Clears IsImage on every combination of the assessment, whatever its part rated, plot or
        /// sample.
        /// </summary>
        public async Task CombinationNoImageAssessment(long assessId) {
            try {
                var t2 = await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = false " +
                                                                     " where (" +
                                                                     " (AssessmentId==" + assessId.ToString() + "))");
       
            } catch (Exception e) {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Upserts by the composite key AssessmentId, PartRateId, NumPlot and NumSample rather than
        /// by primary key. An incoming combination with a different Id therefore still updates the
        /// stored row for the same plot and sample.
        /// </summary>
        public async Task InserOrReplaceCombination(CombinationsBD comb)
        {
            try
            {
                var t1 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]" +
                                                                     " where (" +
                                                                     " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                     " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                                     " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                                     " (NumSample==" + comb.NumSample.ToString() + "))");
                // On a match, only IsImage, IsUpload, NumTreatment and Combination are rewritten,
                // on every row with that key, and other stored columns keep their values. For
                // example, a stored row for assessment 5, part 2, plot 101, sample 1 and an
                // incoming comb with the same four values gets just those four columns changed.
                // Combination is bound as a parameter, and a null is stored as an empty string.
                if (t1.Count > 0){

                    await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = " + comb.IsImage.ToString() + ", " +
                                                            " IsUpload = " + comb.IsUpload.ToString() + ",  NumTreatment = " + comb.NumTreatment.ToString() + ", " +
                                                            " Combination = ? where ((AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                            " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                            " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                            " (NumSample==" + comb.NumSample.ToString() + "))",
                                                            comb.Combination ?? "");


                    return;
                }


                 // With no row for the key, the combination is inserted, or it replaces a row that
                 // has the same primary key.
                 await InsertOrReplace<CombinationsBD>(comb);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Keeps one order entry per IdCombination. An existing entry only gets its InternalOrder
        /// changed and keeps its stored AssessmentId; otherwise a new entry is built from the three
        /// arguments.
        /// </summary>
        public async Task InserOrReplaceOrderCombination(long id,long assessmentId, long position)
        {
            try
            {
                var t1 = await connection.QueryAsync<OrderCombinationsBD>("Select * from [OrderCombinationsBD]" +
                                                                     " where (" +
                                                                     " (IdCombination==" + id.ToString() + "))");
                if (t1.Count > 0)
                {
                    await connection.QueryAsync<CombinationsBD>("update [OrderCombinationsBD] set InternalOrder = " + position.ToString() + " where (IdCombination==" + id + ")");
                    return;
                }

                // ServerOrder is not set here, so a new entry keeps whatever OrderCombinationsBD
                // initializes it to.
                OrderCombinationsBD orderCombination = new OrderCombinationsBD();
                orderCombination.AssessmentId = assessmentId;
                orderCombination.IdCombination = id;
                orderCombination.InternalOrder = position;

                await InsertOrReplace<OrderCombinationsBD>(orderCombination);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }


        /// <summary>
        /// Returns the order entries for one combination: an empty list when there are none, and
        /// null after a tracked failure, so callers need both checks.
        /// </summary>
        public async Task<List<OrderCombinationsBD>> GetOrderCombination(long id)
        {
            try
            {
                var t4 = await connection.QueryAsync<OrderCombinationsBD>("Select * from [OrderCombinationsBD]");

                var t1 = await connection.QueryAsync<OrderCombinationsBD>("Select * from [OrderCombinationsBD]" +
                                                                     " where (" +
                                                                     " (IdCombination==" + id.ToString() + "))");

            // Each result is a new object that carries only AssessmentId, InternalOrder and
            // ServerOrder. IdCombination and every other property stay at their defaults in the
            // copies.
            return (from t in t1.ToArray()
                        select new OrderCombinationsBD()
                        {
                            AssessmentId = t.AssessmentId,
                            InternalOrder = t.InternalOrder,
                            ServerOrder = t.ServerOrder
                        }).ToList();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return null;
            }
        }


        /// <summary>
        /// Moves a combination from combOld's key to comb's key. It clears whatever sits at the new
        /// key, inserts comb, then deletes the old key. The key is AssessmentId, PartRateId,
        /// NumPlot and NumSample. This method has no catch, so query errors reach the caller. The
        /// insert in between also throws on failure, so the old row is kept after a failed
        /// insert.
        /// </summary>
        public async Task ReplaceCombination(CombinationsBD comb,CombinationsBD combOld)
        {
            var t1 = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]" +
                                                                             " where (" +
                                                                    " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                    " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                                    " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                                    " (NumSample==" + comb.NumSample.ToString() + "))");
            // The match only decides whether the delete runs; the selected rows are not used
            // further.
            if (t1.Count > 0)
            {

                await connection.QueryAsync<CombinationsBD>("Delete from [CombinationsBD]" +
                                                            " where (" +
                                                            " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                            " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                            " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                            " (NumSample==" + comb.NumSample.ToString() + "))");

            }

            await connection.InsertOrReplaceAsync(comb);

            // If combOld has the same four key values as comb, this delete also removes the row
            // just inserted, leaving no row for that key.
            await connection.QueryAsync<CombinationsBD>("Delete from [CombinationsBD]" +
                                                        " where (" +
                                                        " (AssessmentId==" + combOld.AssessmentId.ToString() + ") AND" +
                                                        " (PartRateId==" + combOld.PartRateId.ToString() + ") AND" +
                                                        " (NumPlot==" + combOld.NumPlot.ToString() + ") AND" +
                                                        " (NumSample==" + combOld.NumSample.ToString() + "))");

        }

        /// <summary>
        /// Uses the same key-based upsert as for combinations, over five columns: TrialId,
        /// AssessmentId, PlotNumber, SampleNumber and PartRatedId. In SQLite a single = compares
        /// like ==, so the SELECT and the UPDATE match the same rows.
        /// </summary>
        public async Task InserOrReplaceSample(Sample sampl)
        {
            try
            {
                var t1 = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                     " where (" +
                                                             "(Sample.TrialId=" + sampl.TrialId.ToString() + ")" +
                                                             " AND (Sample.AssessmentId=" + sampl.AssessmentId.ToString() + ")" +
                                                             " AND (Sample.PlotNumber=" + sampl.PlotNumber.ToString() + ")" +
                                                             " AND (Sample.SampleNumber=" + sampl.SampleNumber.ToString() + ")" +
                                                             "AND (Sample.PartRatedId=" + sampl.PartRatedId.ToString() + "))");


                if (t1.Count > 0)
                {

                    // Rewrites forUpload and the four text columns. Null strings are bound as
                    // empty strings, so a stored value is cleared, not kept, when the incoming one
                    // is null. Other columns, such as Comment or the coordinates, keep their
                    // stored values.
                    await connection.QueryAsync<Sample>("update [Sample] set " +
                                                        "forUpload = " + sampl.forUpload.ToString() + "," +
                                                        "Combinations = ?," +
                                                        "ImageUpload = ?," +
                                                        "ImageLocal = ?," +
                                                        "ImageLocalLow = ?" +
                                                        " where ((TrialId==" + sampl.TrialId.ToString() + ") AND" +
                                                             " (AssessmentId==" + sampl.AssessmentId.ToString() + ") AND" +
                                                             " (PlotNumber==" + sampl.PlotNumber.ToString() + ") AND" +
                                                             " (SampleNumber==" + sampl.SampleNumber.ToString() + ") AND" +
                                                             " (Sample.PartRatedId=" + sampl.PartRatedId.ToString() + "))",
                                                        sampl.Combinations ?? "",
                                                        sampl.ImageUpload ?? "",
                                                        sampl.ImageLocal ?? "",
                                                        sampl.ImageLocalLow ?? "");

                    return;
                }


                // With no stored sample for the key, the whole sample is inserted, or it replaces
                // a row with the same primary key.
                await InsertOrReplace<Sample>(sampl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }
       
        /// <summary>
        /// Writes the two latest-assessment dates of one trial, found by Id, with all three values
        /// bound as parameters. An unknown Id changes nothing and inserts nothing. The dates are
        /// stored in the connection's DateTime format, which differs between iOS and Android.
        /// </summary>
        public async Task UpdateDateTrial(Trial trial)
        {
            try
            {
                await connection.QueryAsync<TrialBD>("UPDATE [TrialBD] SET Latest_assessment_date_ignoring_samples_until_today = ?, " 
                                                   + "Latest_assessment_date_ignoring_samples = ? WHERE Id = ?",
                                                     trial.Latest_assessment_date_ignoring_samples_until_today, 
                                                     trial.Latest_assessment_date_ignoring_samples, trial.Id);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Refreshes only the two local image paths of an existing sample, found by the same
        /// five-column key as InserOrReplaceSample; forUpload, Combinations and ImageUpload stay as
        /// stored. When no row matches, the whole sample is inserted instead.
        /// </summary>
        public async Task UpdateSampleImageLocal(Sample sampl)
        {
            try
            {
                var t1 = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                     " where (" +
                                                             "(Sample.TrialId=" + sampl.TrialId.ToString() + ")" +
                                                             " AND (Sample.AssessmentId=" + sampl.AssessmentId.ToString() + ")" +
                                                             " AND (Sample.PlotNumber=" + sampl.PlotNumber.ToString() + ")" +
                                                             " AND (Sample.SampleNumber=" + sampl.SampleNumber.ToString() + ")" +
                                                             "AND (Sample.PartRatedId=" + sampl.PartRatedId.ToString() + "))");


                if (t1.Count > 0)
                {
                     await connection.QueryAsync<Sample>("update [Sample] set " +
                                                        "ImageLocal = ?," +
                                                        "ImageLocalLow = ?" +
                                                        " where ((TrialId==" + sampl.TrialId.ToString() + ") AND" +
                                                        " (AssessmentId==" + sampl.AssessmentId.ToString() + ") AND" +
                                                        " (PlotNumber==" + sampl.PlotNumber.ToString() + ") AND" +
                                                        " (SampleNumber==" + sampl.SampleNumber.ToString() + ") AND" +
                                                        " (Sample.PartRatedId=" + sampl.PartRatedId.ToString() + "))",
                                                        sampl.ImageLocal ?? "",
                                                        sampl.ImageLocalLow ?? "");

                    return;
                }

                // The insert path stores every field of sampl, not just the image paths.
                await InsertOrReplace<Sample>(sampl);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Upserts by primary key. InsertOrReplace tracks and swallows its own errors, so write
        /// failures are handled there and not in this catch.
        /// </summary>
        public async Task InserOrReplaceGeneralImage(GeneralImage genImg)
        {
            try
            {
               

                await InsertOrReplace<GeneralImage>(genImg);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Moves a sample from samplOld's key to sampl's key: it clears what sits at the new key,
        /// inserts sampl, then removes the old key. Unlike ReplaceCombination, errors are tracked
        /// and swallowed, so a failure part way through can leave the store partly changed without
        /// the caller knowing.
        /// </summary>
        public async Task ReplaceSample(Sample sampl,Sample samplOld)
        {
            try
            {
                // The lookup includes TrialId, but the deletes below match only AssessmentId,
                // PartRatedId, PlotNumber and SampleNumber. They therefore also remove rows with
                // those values under another trial.
                var t1 = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                     " where (" +
                                                             "(Sample.TrialId=" + sampl.TrialId.ToString() + ")" +
                                                             " AND (Sample.AssessmentId=" + sampl.AssessmentId.ToString() + ")" +
                                                             " AND (Sample.PlotNumber=" + sampl.PlotNumber.ToString() + ")" +
                                                             " AND (Sample.SampleNumber=" + sampl.SampleNumber.ToString() + ")" +
                                                             "AND (Sample.PartRatedId=" + sampl.PartRatedId.ToString() + "))");

                if (t1.Count > 0)
                {
                    // Runs only when the lookup found a row. t1[0], the first match, is the row
                    // whose image file may be deleted just below.
                    await connection.Table<Sample>()
                              .Where(x => x.AssessmentId == sampl.AssessmentId &&
                                          x.PartRatedId == sampl.PartRatedId &&
                                          x.PlotNumber == sampl.PlotNumber &&
                                          x.SampleNumber == sampl.SampleNumber)
                              .DeleteAsync();

                    // The stored sample's image file is removed from disk only on Android, unless
                    // the new sample uses the same file.
                    // File.Exists returns false for null or empty paths, so those skip the delete
                    // without throwing.
                    if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android && File.Exists(t1[0].ImageLocal) && t1[0].ImageLocal != sampl.ImageLocal)
                    {
                        File.Delete(t1[0].ImageLocal);
                    }
                }

                // Upserts by primary key, so a row that holds the same primary key under other key
                // values is replaced.
                await connection.InsertOrReplaceAsync(sampl);

                 // If samplOld has the same four key values as sampl, this delete removes the
                 // sample just inserted.
                 await connection.Table<Sample>()
                                 .Where(x => x.AssessmentId == samplOld.AssessmentId &&
                                             x.PartRatedId == samplOld.PartRatedId &&
                                             x.PlotNumber == samplOld.PlotNumber &&
                                             x.SampleNumber == samplOld.SampleNumber)
                                       .DeleteAsync();
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Lists the samples for one plot and sample number of a trial and assessment, across every
        /// part rated, because PartRatedId is not filtered. There is no catch, so query errors
        /// reach the caller.
        /// </summary>
        public async Task<List<Sample>> GetSamplesBD(long trialId, long assessmentId,long nPlot,long nSamp)
        {
            // Results are copied field by field into new Sample objects; any property not listed
            // here keeps its default in the copy.
            return (from t in (await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                   " where (" +
                                                                   "(Sample.TrialId=" + trialId.ToString() + ")" +
                                                                    " AND (Sample.AssessmentId=" + assessmentId.ToString() + ")" +
                                                                    " AND (Sample.PlotNumber=" + nPlot.ToString() + ")" +
                                                                    " AND (Sample.SampleNumber=" + nSamp.ToString() + "))")).ToArray()
                    select new Sample()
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
        }

        /// <summary>
        /// Merges one incoming combination into the local store and asks the user through action
        /// sheets when the local plot sample holds work not yet sent. opUser carries a standing
        /// choice, and the method returns the choice in force. When that value is passed back as
        /// opUser, either "for all" answer skips the first prompt on later calls. There is no
        /// catch, so query errors and the Int32.Parse below reach the caller.
        /// </summary>
        public async Task<String> InserOrReplaceOnlyCombination(CombinationsBD comb,string opUser, long trialId)
        {
            // Local sample rows are found by the combination's key, without TrialId.
            var queryImg = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                   " where (" +
                                                                   " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                   " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                                   " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                                   " (SampleNumber==" + comb.NumSample.ToString() + "))");

            if (queryImg != null && queryImg.Count > 0)
            {
                // A local image path longer than two characters marks the incoming combination as
                // having an image, which the writes below store.
                if (queryImg[0].ImageLocal is not null && queryImg[0].ImageLocal.Length > 2)
                {
                    comb.IsImage = true;
                }


            }


            // With no conflict, or when opUser already says to take from the server for all, the
            // returned value is opUser unchanged.
            string result = opUser;
            var queryCombination = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]" +
                                                                   " where (" +
                                                                   " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                   " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                                   " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                                   " (NumSample==" + comb.NumSample.ToString() + "))");


            

            // A conflict exists when the stored combination is neither uploaded nor imaged, or
            // when the local sample is flagged forUpload with a Combinations value longer than
            // three characters. For example, a stored row with IsUpload false and IsImage false,
            // with opUser "Take the sample from the server", is a conflict. Because that is not a
            // "for all" answer, the prompt below is shown.
            if ((queryCombination != null && queryCombination.Count > 0 && !queryCombination[0].IsUpload && !queryCombination[0].IsImage)
                || (queryImg != null && queryImg.Count > 0 && queryImg[0].forUpload && queryImg[0].Combinations != null && queryImg[0].Combinations.Length > 3) )
            {
                // The take-from-server-for-all answer skips the prompt and goes on with result
                // equal to opUser.
                if (opUser != "Take the sample from the server, for this and all similar conflicts")
                {
                    // Keep-for-all returns at once, without touching the store.
                    if (opUser == "Keep the sample in the App, for this and all similar conflicts")
                    {
                        return "Keep the sample in the App, for this and all similar conflicts";
                    }
                    else
                    {
                        // Offers four answers; the awaited value replaces result and decides the
                        // branches below.
                        result = await PageExtensions.CustomDisplayActionSheet(Microsoft.Maui.Controls.Application.Current.MainPage, "Plot " + comb.NumPlot.ToString() +
                                                                                                             " Sample " + comb.NumSample.ToString() +
                                                                                           ": a conflict exists for this Sample", "", "",
                                                                                    "Take the sample from the server",
                                                                                    "Keep the sample in the App",
                                                                                    "Take the sample from the server, for this and all similar conflicts",
                                                                                    "Keep the sample in the App, for this and all similar conflicts");
                    }
                }
                
                    // Null, Cancel or either keep answer leaves the combination and sample
                    // untouched and returns that answer. Only the two take-from-server answers go
                    // on.
                    if (result == null || result == "Cancel" || result == "Keep the sample in the App" 
                        || result == "Keep the sample in the App, for this and all similar conflicts" )
                    {
                        return result;
                    }



                // With a local sample at this key, taking the server data discards it, so the user
                // confirms a second time.
                if (queryImg != null && queryImg.Count>0)
                {
                    var answer = await PageExtensions.CustomDisplayActionSheet(Microsoft.Maui.Controls.Application.Current.MainPage,"Plot " + comb.NumPlot.ToString() +
                                                                                                         " Sample " + comb.NumSample.ToString() +
                                                                                           ": the image in the App will be lost", "", "",
                                                                                    "Accept",
                                                                                    "Keep the sample in the App");


                    // Any answer other than Accept writes nothing, yet the method still returns
                    // the take-from-server result chosen earlier.
                    if (answer == "Accept")
                    {
                        comb.IsImage = false;
                        // IsImage is forced to false before the combination row is updated.
                        // NumTreatment is not part of this UPDATE, unlike in
                        // InserOrReplaceCombination.
                        await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = " + comb.IsImage.ToString() + ", " +
                                                                     " IsUpload = " + comb.IsUpload.ToString() +
                                                                    "   ,  Combination = ? where ((AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                    " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                                    " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                                    " (NumSample==" + comb.NumSample.ToString() + "))",
                                                                    comb.Combination ?? "");


                        // Deletes every local sample row at the key, whatever its trial; no
                        // replacement sample is inserted in this branch.
                        await connection.QueryAsync<Sample>("Delete from [Sample]" +
                                                   " where (" +
                                                   " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                   " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                   " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                   " (SampleNumber==" + comb.NumSample.ToString() + "))");

                            // Clears forUpload on the rows of the same assessment, part rated and
                            // plot that have SampleNumber 99999.
                            await connection.QueryAsync<Sample>("update [Sample] set" +
                                                               " forUpload = " + false.ToString() + 
                                                               " where (" +
                                                               " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                               " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                               " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                               " (SampleNumber==99999))");




                    }
                }
                else
                {

                    // This branch is reached only through the first half of the conflict test, so
                    // a stored combination with this key exists, and it takes the incoming flags
                    // and text.
                    await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = " + comb.IsImage.ToString() + ", " +
                                                            " IsUpload = " + comb.IsUpload.ToString() +
                                                        "   ,  Combination = ? where ((AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                        " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                        " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                        " (NumSample==" + comb.NumSample.ToString() + "))",
                                                        comb.Combination ?? "");

                        // Placeholder sample for a combination with no local image: not marked for
                        // upload, with an empty local path and placeholder image names.
                        // Int32.Parse throws an OverflowException when PartRateId is outside the
                        // Int32 range.
                        Sample newSample = new Sample()
                        {
                            AssessmentId = comb.AssessmentId,
                            ImageUpload = "ic_upload_car.png",
                            PartRated = comb.PartRated,
                            Combinations = comb.Combination,
                            PartRatedId = Int32.Parse(comb.PartRateId.ToString()),
                            forUpload = false,
                            TreatNumber = comb.NumTreatment,
                            TrialId = trialId,
                            PlotNumber = comb.NumPlot,
                            PlotId = comb.PlotId,
                            SampleNumber = comb.NumSample,
                            ImageLocal = "",
                            ImageLocalLow = "noimages.png",
                            Comment = comb.Comment
                        };


                        // Checked just before writing. An existing row only has forUpload,
                        // ImageLocalLow and Combinations changed and keeps its other columns.
                        var query1 = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                         " where (" +
                                                                         " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                         " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                                         " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                                         " (SampleNumber==" + comb.NumSample.ToString() + "))");

                        if (query1 != null && query1.Count > 0)
                        {
                            await connection.QueryAsync<Sample>("update [Sample] set forUpload = false, ImageLocalLow = 'noimages.png', Combinations = ?" 
                                                                + " where(" +
                                                               " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                               " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                               " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                               " (SampleNumber==" + comb.NumSample.ToString() + "))",
                                                               comb.Combination ?? "");

                        }
                        else
                        {
                             await InsertOrReplace<Sample>(newSample);
                        }
                }

                // Returns the take-from-server answer, so the caller can pass it back as opUser.
                return result;

                    
            }
            
            // With no conflict, the incoming combination is written directly: an UPDATE by key
            // when a row exists, otherwise an insert.
            if (queryCombination != null && queryCombination.Count > 0)
            {
                await connection.QueryAsync<CombinationsBD>("update [CombinationsBD] set IsImage = " + comb.IsImage.ToString() + ", " +
                                                            " IsUpload = " + comb.IsUpload.ToString() +
                                                            "   ,  Combination = ? where ((AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                            " (PartRateId==" + comb.PartRateId.ToString() + ") AND" +
                                                            " (NumPlot==" + comb.NumPlot.ToString() + ") AND" +
                                                            " (NumSample==" + comb.NumSample.ToString() + "))",
                                                            comb.Combination ?? "");



            }
            else{
                 await InsertOrReplace<CombinationsBD>(comb);
            }


            // Same placeholder sample as in the conflict branch; it is inserted only when no
            // sample exists at the key.
            Sample newSample1 = new Sample()
            {
                AssessmentId = comb.AssessmentId,
                ImageUpload = "ic_upload_car.png",
                PartRated = comb.PartRated,
                Combinations = comb.Combination,
                PartRatedId = Int32.Parse(comb.PartRateId.ToString()),
                forUpload = false,
                TreatNumber = comb.NumTreatment,
                TrialId = trialId,
                PlotNumber = comb.NumPlot,
                PlotId = comb.PlotId,
                SampleNumber = comb.NumSample,
                ImageLocal = "",
                ImageLocalLow = "noimages.png",
                Comment = comb.Comment
            };


            var query = await connection.QueryAsync<Sample>("Select * from [Sample]" +
                                                                             " where (" +
                                                                             " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                                             " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                                             " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                                             " (SampleNumber==" + comb.NumSample.ToString() + "))");

            // For an existing sample, the stored combination text is replaced and the row is
            // unflagged for upload. ImageLocalLow is set to the placeholder, while ImageLocal and
            // ImageUpload keep their values.
            if (query != null && query.Count > 0)
            {
                 await connection.QueryAsync<Sample>("update [Sample] set forUpload = false,  ImageLocalLow = 'noimages.png', Combinations = ?"
                                                              + " where(" +
                                                             " (AssessmentId==" + comb.AssessmentId.ToString() + ") AND" +
                                                             " (PartRatedId==" + comb.PartRateId.ToString() + ") AND" +
                                                             " (PlotNumber==" + comb.NumPlot.ToString() + ") AND" +
                                                             " (SampleNumber==" + comb.NumSample.ToString() + "))",
                                                             comb.Combination ?? "");

            }
            else
            {
                await InsertOrReplace<Sample>(newSample1);
            }


            // The path with no conflict returns opUser as it was received.
            return result;


        }
    }
}
