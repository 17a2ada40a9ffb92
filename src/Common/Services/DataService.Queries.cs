/*
 * Reads rows from the local SQLite database through the shared connection field and returns them
 * as newly built model objects for this part of DataService. Each query binds its arguments in
 * order to the ? placeholders and copies every row into a new instance with a fixed set of
 * properties. Most methods then sort the result. The assessment reader also turns JSON text
 * columns back into arrays, sending two of them through an extra serialize and deserialize step.
 * Most methods catch any exception, report it to App Center Crashes and return null, but
 * GetAssessmentBD and GetSamplesBD let exceptions reach the caller.
 */
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Mopups.Services;
using Newtonsoft.Json;
using SQLite;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {

        #region Assesment

        /// <summary>
        /// Gets the list of Assesment.
        /// </summary>
        /// <returns>The assessments.</returns>
        /// <param name="trialId">Trial identifier.</param>
        /// <param name="assessmentId">Assessment identifier.</param>
        public async Task<List<Assesment>> GetAssessmentBD(long trialId, long assessmentId)
        {
            // Both arguments bind in order to the two placeholders, so TrialId is compared with
            // trialId and Id with assessmentId. With no matching row the method returns an empty
            // list. Exceptions from this query or from the JSON parsing below are not caught here
            // and reach the caller.
            var list = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where ((TrialId=?) AND (Id ==?))", trialId, assessmentId);

            // This intermediate copy passes SampleTypes and PartRatesPen through SerializeObject,
            // which wraps each stored string as a JSON string literal. For example, a stored A,B
            // becomes "A,B" with the quotes included, and a null column becomes the text null. The
            // parsing further down depends on this wrapping, so changing it means changing the
            // unwrapping steps as well. Crops and PartsRated are copied as raw text.
            List<AssesmentBD> assessmentsBD = list.Select(t => new AssesmentBD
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
                SampleTypes = Newtonsoft.Json.JsonConvert.SerializeObject(t.SampleTypes),
                PartRatesPen = Newtonsoft.Json.JsonConvert.SerializeObject(t.PartRatesPen),
                State = t.State,
                TrialId = t.TrialId,
                Use = t.Use,
                User = t.User,
                SaveSer = t.SaveSer
            }).ToList();

            // The list starts empty, so an assessment without matches yields an empty list rather
            // than null.
            List<Assesment> assessments = new List<Assesment>();

            // The guard only skips the loop; with zero rows the loop would do nothing anyway.
            if (assessmentsBD.Count > 0)
            {
                foreach (var item in assessmentsBD)
                {

                    // Crops and PartsRated are parsed directly from their stored text as JSON
                    // arrays. Text that is not valid JSON throws and ends the whole call. A stored
                    // JSON null gives a null property.
                    Assesment newAssesment = new Assesment
                    {
                        CodeTrial = item.CodeTrial,
                        Comment = item.Comment,
                        Crops = Newtonsoft.Json.JsonConvert.DeserializeObject<Crop[]>(item.Crops),
                        EvDate = item.EvDate,
                        EvNumber = item.EvNumber,
                        Id = item.Id,
                        NumImages = item.NumImages,
                        NumPlots = item.NumPlots,
                        NumPlotsWithImages = item.NumPlotsWithImages,
                        NumPlotsWithAssessments = item.NumPlotsWithAssessments,
                        CopyId = item.CopyId,
                        CancelAssessment = item.CancelAssessment,
                        PartsRated = Newtonsoft.Json.JsonConvert.DeserializeObject<PartRated[]>(item.PartsRated)
                    };
                    // The comparison is against the text that SerializeObject produced for a null
                    // column. Only a real stored value is parsed; otherwise PartRatesPen keeps
                    // whatever value Assesment gives it by default.
                    if (item.PartRatesPen != "null")
                    {
                        // This is a two-stage parse. The inner DeserializeObject<string> removes
                        // the wrapping added in the projection and returns the original stored
                        // JSON text. The outer call then parses that text into PartRatePen
                        // objects. For example, stored [ ... ] becomes "[ ... ]" after wrapping,
                        // then [ ... ] after unwrapping, and finally an array.
                        newAssesment.PartRatesPen = Newtonsoft.Json.JsonConvert.DeserializeObject<PartRatePen[]>(Newtonsoft.Json.JsonConvert.DeserializeObject<string>(item.PartRatesPen));
                    }
                    // The same unwrapping returns the original comma-separated text, and Split
                    // turns it into an array: stored A,B becomes ["A","B"], and an empty stored
                    // string becomes one empty element. A null column unwraps to null, so ?. and
                    // ?? keep the existing SampleTypes instead of assigning null. Split does not
                    // trim, so a space after a comma stays inside the next item.
                    newAssesment.SampleTypes = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(item.SampleTypes)?.Split(',') ?? newAssesment.SampleTypes;
                    // The remaining scalar fields are copied unchanged. Any Assesment property
                    // that is not assigned in this loop keeps its default value.
                    newAssesment.State = item.State;
                    newAssesment.TrialId = item.TrialId;
                    newAssesment.Use = item.Use;
                    newAssesment.User = item.User;
                    newAssesment.SaveSer = item.SaveSer;

                    // One Assesment is added per matched row, in query order; the SQL has no ORDER
                    // BY.
                    assessments.Add(newAssesment);
                }
            }

            return assessments;
        }

        #endregion

        #region Combination

        /// <summary>
        /// Gets the values combinations.
        /// </summary>
        /// <returns>The values combination.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        public async Task<List<CombinationsBD>> GetValuesCombination(long _assessId, long _prID, long _numPlot, long _numSample)
        {
            // Any exception from the query or the projection is caught below, so callers get null
            // instead of an exception.
            try
            {
                // The four arguments bind by position, so their order must match AssessmentId,
                // PartRateId, NumPlot, NumSample in the SQL. This overload filters on the numeric
                // PartRateId column. The overloads that take a string filter on the PartRated text
                // column instead.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where (" +
                 "(AssessmentId = ?) AND " +
                 "(PartRateId = ?) AND " +
                 "(NumPlot = ?) AND " +
                 "(NumSample = ?))", _assessId, _prID, _numPlot, _numSample);


                // Each row is copied into a new CombinationsBD with the listed properties. A
                // property added to the model but left out of this initializer comes back with its
                // default value. OrderBy sorts by Id in ascending order and is stable.
                return list.Select(t => new CombinationsBD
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
            }
            catch (Exception ex)
            {

                // Reports the exception to App Center Crashes and does not rethrow.
                Crashes.TrackError(ex);
                // Null means failure, which is different from an empty list (the query ran but
                // matched nothing). Callers have to check for both.
                return null;
            }
        }

        /// <summary>
        /// Gets the values combinations.
        /// </summary>
        /// <returns>The values combination.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        public async Task<List<CombinationsBD>> GetValuesCombinationPR(long _assessId, string _pr, long _numPlot, long _numSample)
        {
            try
            {
                // The filter has the same shape as the numeric overload, but the second argument
                // must equal the text stored in the PartRated column.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where (" +
                 "(AssessmentId = ?) AND " +
                 "(PartRated = ?) AND " +
                 "(NumPlot = ?) AND " +
                 "(NumSample = ?))", _assessId, _pr, _numPlot, _numSample);


                // Uses the same copy and Id ordering as the other combination queries, so results
                // from either overload can be handled the same way.
                return list.Select(t => new CombinationsBD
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
            }
            catch (Exception ex)
            {

                // Same error handling as the other combination queries.
                Crashes.TrackError(ex);
                // Returns null on failure, not an empty list.
                return null;
            }
        }


        /// <summary>
        /// Gets the values combinations.
        /// </summary>
        /// <returns>The values combination.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        public async Task<List<CombinationsBD>> GetValuesCombination(long _assessId, string _pr, long _numPlot)
        {
            try
            {
                // NumSample is not in the filter, so the result contains every sample row of that
                // plot for the given part rated, in Id order.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where (" +
                 "(AssessmentId = ?) AND " +
                 "(PartRated = ?) AND " +
                 "(NumPlot = ?))", _assessId, _pr, _numPlot);


                // Uses the same projection as the other combination readers; a property added to
                // the model must be added here too.
                return list.Select(t => new CombinationsBD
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
            }
            catch (Exception ex)
            {

                // Any failure is reported, not thrown.
                Crashes.TrackError(ex);
                // Callers receive null on failure.
                return null;
            }
        }

        /// <summary>
        /// Gets all the values combinations.
        /// </summary>
        /// <returns>The values combination.</returns>
        public async Task<List<CombinationsBD>> GetAllValuesCombination()
        {
            try
            {
                // There is no WHERE clause, so every combination row in the table is loaded into
                // memory at once.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD]");


                // Sorting by Id keeps rows from different assessments interleaved in insertion
                // order, not grouped by assessment.
                return list.Select(t => new CombinationsBD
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
            }
            catch (Exception ex)
            {

                // Reports and swallows the exception.
                Crashes.TrackError(ex);
                // Null means the read failed.
                return null;
            }
        }

        /// <summary>
        /// Gets the values combinations.
        /// </summary>
        /// <returns>The values combination.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        public async Task<List<CombinationsBD>> GetValuesCombination(long _assessId)
        {
            try
            {
                // Filters on AssessmentId only. It returns the same rows, with the same copy and
                // order, as GetCombinationBD.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where ((AssessmentId = ?))", _assessId);


                // Copies the same set of columns as the other combination readers and sorts by Id.
                return list.Select(t => new CombinationsBD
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
            }
            catch (Exception ex)
            {

                // Reports the exception to App Center Crashes.
                Crashes.TrackError(ex);
                // Returns null, so callers must check before iterating.
                return null;
            }
        }
        #endregion

        #region Evaluation

        /// <summary>
        /// Gets the predefined evaluation.
        /// </summary>
        /// <returns>The predefined evaluation.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        /// <param name="_cropId">Crop identifier.</param>
        public async Task<List<PredefinedEvaluationBD>> GetPredefinedEvaluationAss(long _assessId, long _cropId)
        {
            // Exceptions are caught below and turned into a null result.
            try
            {
                // The two arguments bind in order: the assessment first, then the crop.
                var list = await connection.QueryAsync<PredefinedEvaluationBD>("Select * from [PredefinedEvaluationBD] where (" +
                  "(AssessmentId = ?) AND " +
                  "(CropId = ?))", _assessId, _cropId
                );


                // The initializer uses property names exactly as the model declares them. A
                // property missing here comes back with its default value. Results are sorted by
                // Id in ascending order.
                return list.Select(t => new PredefinedEvaluationBD
                {
                    Id = t.Id,
                    AssessmentId = t.AssessmentId,
                    TrailId = t.TrailId,
                    CropId = t.CropId,
                    NameCrop = t.NameCrop,
                    OrganismId = t.OrganismId,
                    EvalMethodId = t.EvalMethodId,
                    RatinTypeId = t.RatinTypeId,
                    PartRatedId = t.PartRatedId,
                    PartRatedCodeId = t.PartRatedCodeId,
                    Organism_type = t.Organism_type,
                    PhotoTypeId = t.PhotoTypeId,
                    SampleSize = t.SampleSize,
                    SubsampleNumber = t.SubsampleNumber,
                    Organism = t.Organism,
                    RatingType = t.RatingType,
                    Class = t.Class,
                    Meethod = t.Meethod,
                    Rated = t.Rated,
                    PhotoType = t.PhotoType,
                    Size = t.Size,
                    Entrytext = t.Entrytext,
                    GsFrom = t.GsFrom,
                    GsTo = t.GsTo,
                    OrganisCode = t.OrganisCode,
                    Name = t.Name,
                }).OrderBy(x => x.Id).ToList();
            }
            catch (Exception ex)
            {

                // Reports the exception and does not rethrow.
                Crashes.TrackError(ex);
                // Null is a failure result, not an empty match.
                return null;
            }
        }

        /// <summary>
        /// Gets the predefined evaluation.
        /// </summary>
        /// <returns>The predefined evaluation.</returns>
        /// <param name="_assessId">Assessment identifier.</param>
        public async Task<List<PredefinedEvaluationBD>> GetPredefinedEvaluationAss(long _assessId)
        {
            try
            {
                // Filters on the assessment only, so the result covers every crop of that
                // assessment.
                var list = await connection.QueryAsync<PredefinedEvaluationBD>("Select * from [PredefinedEvaluationBD] where (AssessmentId = ?)", _assessId);


                // Same projection and ordering as the crop-filtered overload.
                return list.Select(t => new PredefinedEvaluationBD
                {
                    Id = t.Id,
                    AssessmentId = t.AssessmentId,
                    TrailId = t.TrailId,
                    CropId = t.CropId,
                    NameCrop = t.NameCrop,
                    OrganismId = t.OrganismId,
                    EvalMethodId = t.EvalMethodId,
                    RatinTypeId = t.RatinTypeId,
                    PartRatedId = t.PartRatedId,
                    PartRatedCodeId = t.PartRatedCodeId,
                    Organism_type = t.Organism_type,
                    PhotoTypeId = t.PhotoTypeId,
                    SampleSize = t.SampleSize,
                    SubsampleNumber = t.SubsampleNumber,
                    Organism = t.Organism,
                    RatingType = t.RatingType,
                    Class = t.Class,
                    Meethod = t.Meethod,
                    Rated = t.Rated,
                    PhotoType = t.PhotoType,
                    Size = t.Size,
                    Entrytext = t.Entrytext,
                    GsFrom = t.GsFrom,
                    GsTo = t.GsTo,
                    OrganisCode = t.OrganisCode,
                    Name = t.Name,
                }).OrderBy(x => x.Id).ToList();
            }
            catch (Exception ex)
            {

                // Reported, not rethrown.
                Crashes.TrackError(ex);
                // Callers receive null on failure.
                return null;
            }
        }


        /// <summary>
        /// Gets all the predefined evaluations.
        /// </summary>
        /// <returns>The predefined evaluation.</returns>
        public async Task<List<PredefinedEvaluationBD>> GetAllPredefinedEvaluationAss()
        {
            try
            {
                // There is no filter: the whole table is read into memory.
                var list = await connection.QueryAsync<PredefinedEvaluationBD>("Select * from [PredefinedEvaluationBD]");


                // Same projection as the filtered readers, sorted by Id across all assessments.
                return list.Select(t => new PredefinedEvaluationBD
                {
                    Id = t.Id,
                    AssessmentId = t.AssessmentId,
                    TrailId = t.TrailId,
                    CropId = t.CropId,
                    NameCrop = t.NameCrop,
                    OrganismId = t.OrganismId,
                    EvalMethodId = t.EvalMethodId,
                    RatinTypeId = t.RatinTypeId,
                    PartRatedId = t.PartRatedId,
                    PartRatedCodeId = t.PartRatedCodeId,
                    Organism_type = t.Organism_type,
                    PhotoTypeId = t.PhotoTypeId,
                    SampleSize = t.SampleSize,
                    SubsampleNumber = t.SubsampleNumber,
                    Organism = t.Organism,
                    RatingType = t.RatingType,
                    Class = t.Class,
                    Meethod = t.Meethod,
                    Rated = t.Rated,
                    PhotoType = t.PhotoType,
                    Size = t.Size,
                    Entrytext = t.Entrytext,
                    GsFrom = t.GsFrom,
                    GsTo = t.GsTo,
                    OrganisCode = t.OrganisCode,
                    Name = t.Name,
                }).OrderBy(x => x.Id).ToList();
            }
            catch (Exception ex)
            {

                // Reports the exception to App Center Crashes.
                Crashes.TrackError(ex);
                // Null signals that the read failed.
                return null;
            }
        }

        #endregion

        #region Sample

        /// <summary>
        /// Gets the list of Samples.
        /// </summary>
        /// <returns>The samples.</returns>
        /// <param name="trialId">Trial identifier.</param>
        /// <param name="assessmentId">Assessment identifier.</param>
        public async Task<List<Sample>> GetSamplesBD(long trialId, long assessmentId)
        {
            // The arguments bind in order to TrialId and then AssessmentId. There is no try/catch,
            // so a query failure reaches the caller instead of producing null.
            var _list = await connection.QueryAsync<Sample>("Select * from [Sample] where ((Sample.TrialId=?) AND (Sample.AssessmentId=?))", trialId, assessmentId);


            // Select is deferred, so nothing is copied until ToList runs. Only the listed
            // properties are carried over, including the location fields and forUpload; any other
            // Sample property keeps its default.
            var list = _list.Select(t => new Sample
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
            });

            // Builds the list. There is no sort and no ORDER BY, so the order is whatever SQLite
            // returns.
            return list.ToList();
        }
        #endregion

        #region GeneralImage
        /// <summary>
        /// Gets the list of GeneralImages.
        /// </summary>
        /// <returns>The generalImages.</returns>
        /// <param name="trialId">Trial identifier.</param>
        /// <param name="assessmentId">Assessment identifier.</param>
        public async Task<List<GeneralImage>> GetGeneralImageBD(long trialId, long assessmentId)
        {
            // Failures are caught below and turned into a null result.
            try
            {
                // Filters on trial and assessment the same way the sample query does.
                var _list = await connection.QueryAsync<GeneralImage>("Select * from [GeneralImage] where ((GeneralImage.TrialId=?) AND (GeneralImage.AssessmentId=?))", trialId, assessmentId);

                // Sorted by ImageNumber in ascending order. OrderBy is stable, so images with
                // equal numbers keep their query order.
                var list = _list.Select(t => new GeneralImage
                {
                    TrialId = t.TrialId,
                    AssessmentId = t.AssessmentId,
                    ImageLocal = t.ImageLocal,
                    ImageLocalLow = t.ImageLocalLow,
                    ImageUpload = t.ImageUpload,
                    forUpload = t.forUpload,
                    ImageNumber = t.ImageNumber,
                    DegreesImage = t.DegreesImage,
                    Altitude = t.Altitude,
                    Longitude = t.Longitude,
                    Latitud = t.Latitud,
                    IsFromGallery = t.IsFromGallery,
                }).OrderBy(x => x.ImageNumber).ToList();

                // An empty list means no images matched.
                return list;
            }
            catch (Exception ex)
            {

                // Reports the exception to App Center Crashes.
                Crashes.TrackError(ex);
                // Callers must tell this null apart from an empty list.
                return null;
            }
        }

        #endregion

        #region GeneralVideo

        /// <summary>
        /// Gets the list of GeneralVideos.
        /// </summary>
        /// <returns>The generalVideoss.</returns>
        /// <param name="trialId">Trial identifier.</param>
        /// <param name="assessmentId">Assessment identifier.</param>
        public async Task<List<GeneralVideo>> GetGeneralVideoBD(long trialId, long assessmentId)
        {
            // Failures are caught below and turned into a null result.
            try
            {
                // Arguments bind in order to TrialId and then AssessmentId.
                var _list = await connection.QueryAsync<GeneralVideo>("Select * from [GeneralVideo] where ((GeneralVideo.TrialId=?) AND (GeneralVideo.AssessmentId=?))", trialId, assessmentId);

                // Only the listed properties are copied; no location fields are read for videos.
                // Results are sorted by VideoNumber in ascending order.
                var list = _list.Select(t => new GeneralVideo
                {
                    TrialId = t.TrialId,
                    AssessmentId = t.AssessmentId,
                    ImageLocal = t.ImageLocal,
                    ImageLocalLow = t.ImageLocalLow,
                    ImageUpload = t.ImageUpload,
                    forUpload = t.forUpload,
                    VideoNumber = t.VideoNumber
                }).OrderBy(x => x.VideoNumber).ToList();

                // An empty list means no video rows matched.
                return list;
            }
            catch (Exception ex)
            {

                // Reports the exception and does not rethrow.
                Crashes.TrackError(ex);
                // Null means the read failed.
                return null;
            }
        }
        #endregion

        #region CombinationBD

        /// <summary>
        /// Gets the combination bd.
        /// </summary>
        /// <returns>The combination bd.</returns>
        /// <param name="assessmentId">Assessment identifier.</param>
        public async Task<List<CombinationsBD>> GetCombinationBD(long assessmentId)
        {
            // Failures are caught below and turned into a null result.
            try
            {
                // Selects the same rows as GetValuesCombination with only the assessment
                // identifier.
                var list = await connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] where (CombinationsBD.AssessmentId=?)", assessmentId);

                // Copies the same properties in a different written order, which does not change
                // the result, then sorts by Id.
                return list.Select(t => new CombinationsBD
                {
                    Id= t.Id,
                    Combination = t.Combination,
                    AssessmentId = t.AssessmentId,
                    NumPlot = t.NumPlot,
                    PlotId = t.PlotId,
                    NumSample = t.NumSample,
                    IsImage = t.IsImage,
                    IsUpload= t.IsUpload,
                    PartRateId = t.PartRateId,
                    PartRated =t.PartRated,
                    NumTreatment = t.NumTreatment,
                    Comment= t.Comment,
                    ServerOrder = t.ServerOrder,
                    InternalOrder = t.InternalOrder
                }).OrderBy(t => t.Id).ToList();
            }
            catch (Exception ex)
            {

                // Reports the exception to App Center Crashes.
                Crashes.TrackError(ex);
                // Null means the read failed, not that nothing matched.
                return null;
            }
        }

        #endregion
    }
}
