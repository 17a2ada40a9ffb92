/*
 * Loads trials and their assessments from the local SQLite store and turns the flat storage rows
 * (TrialBD, AssesmentBD) into the Trial and Assesment models. It also keeps each assessment's
 * PartRatePen list up to date. Every method sends a parameterised query through the shared
 * connection field, copies the rows into fresh storage objects, and then expands text columns:
 * comma-separated lists are split, and JSON columns are parsed with Newtonsoft.Json. The
 * assessment readers first re-serialize some text columns into JSON string literals, so a missing
 * value becomes the literal text "null", which later steps test for. SavePartRatePen is the only
 * writer here; it reads the stored JSON array, changes or adds one entry, and writes the whole
 * array back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MiroLix.Models;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Returns every stored trial as a Trial, newest first. Rows are read and sorted, then
        /// converted one by one. There is no catch, so a query error or unparsable JSON in Plots or
        /// Organism_codes reaches the caller.
        /// </summary>
        public async Task<List<Trial>> GetAllTrails()
        {
            // The whole table is read into memory; sorting happens in LINQ below, not in SQL.
            var all = await connection.QueryAsync<TrialBD>("Select * from [TrialBD]");
            // The sort key is a tuple: the calendar day of Latest_assessment_date_ignoring_samples
            // (the time of day is dropped through Date), then Id, both descending. For example,
            // trials with Id 3 and Id 5 assessed on the same day at 08:00 and 17:00 come out as 5
            // then 3, because the times are ignored and the larger Id wins the tie.
            var trialsBD = all.ToArray().Select(t => new TrialBD
            {
                Code = t.Code,
                Crops = String.Join(",", t.Crops),
                Id = t.Id,
                NumAssessments = t.NumAssessments,
                NumImages = t.NumImages,
                NumPlots = t.NumPlots,
                Organisms = String.Join(",", t.Organisms),
                StringCrops = t.StringCrops,
                StringOrganisms = t.StringOrganisms,
                Owner_group_id = t.Owner_group_id,
                Latest_assessment_date = t.Latest_assessment_date,
                Latest_assessment_date_ignoring_samples = t.Latest_assessment_date_ignoring_samples,
                Latest_assessment_date_ignoring_samples_until_today = t.Latest_assessment_date_ignoring_samples_until_today,
                Title = t.Title,
                Plots = t.Plots,
                Year = t.Year,
                Organism_codes = t.Organism_codes,
                Use = t.Use,
                IsFavorite = t.IsFavorite,
                IconFavorite = t.IconFavorite

            }).OrderByDescending(x => (x.Latest_assessment_date_ignoring_samples.Date.Ticks, x.Id)).ToList(); ;

            // An empty table gives an empty list, never null.
            var lstTrials = new List<Trial>();
            foreach (var t in trialsBD) {

              // Crops and Organisms are stored as comma-joined text and split back here, so an
              // empty string gives a one-element array holding an empty string, not an empty
              // array. Plots and Organism_codes hold JSON arrays, and the JSON text null yields a
              // null array.
              Trial trial = new Trial
                {
                    Code = t.Code,
                    Crops = t.Crops.Split(','),
                    Id = t.Id,
                    NumAssessments = t.NumAssessments,
                    NumImages = t.NumImages,
                    NumPlots = t.NumPlots,
                    Organisms = t.Organisms.Split(','),
                    StringCrops = t.StringCrops,
                    StringOrganisms = t.StringOrganisms,
                    Owner_group_id = t.Owner_group_id,
                    Latest_assessment_date = t.Latest_assessment_date,
                    Latest_assessment_date_ignoring_samples = t.Latest_assessment_date_ignoring_samples,
                    Latest_assessment_date_ignoring_samples_until_today = t.Latest_assessment_date_ignoring_samples_until_today,
                    Title = t.Title,
                    Use = t.Use,
                    Year = t.Year,
                    Plots = JsonConvert.DeserializeObject<Plot[]>(t.Plots),
                    Organism_codes = JsonConvert.DeserializeObject<OrganismCodes[]>(t.Organism_codes),
                    IsFavorite = t.IsFavorite,
                    IconFavorite = t.IconFavorite
                };
                lstTrials.Add(trial);
            }
            
              

            return lstTrials;
        }

        /// <summary>
        /// Looks up a single trial by Id and converts it the same way GetAllTrails does. It returns
        /// null when no row matches.
        /// </summary>
        public async Task<Trial> GetTrailId(long idTrial)
        {
            // The ? placeholder is bound to idTrial by the SQLite library, so the value travels as
            // a parameter rather than being pasted into the SQL text.
            var all = await connection.QueryAsync<TrialBD>("Select * from [TrialBD] where Id = ?", idTrial);

            var trialsBD = all.ToArray().Select(t => new TrialBD
            {
                Code = t.Code,
                Crops = String.Join(",", t.Crops),
                Id = t.Id,
                NumAssessments = t.NumAssessments,
                NumImages = t.NumImages,
                NumPlots = t.NumPlots,
                Organisms = String.Join(",", t.Organisms),
                StringCrops = t.StringCrops,
                StringOrganisms = t.StringOrganisms,
                Owner_group_id = t.Owner_group_id,
                Latest_assessment_date = t.Latest_assessment_date,
                Latest_assessment_date_ignoring_samples = t.Latest_assessment_date_ignoring_samples,
                Latest_assessment_date_ignoring_samples_until_today = t.Latest_assessment_date_ignoring_samples_until_today,
                Title = t.Title,
                Plots = t.Plots,
                Year = t.Year,
                Organism_codes = t.Organism_codes,
                Use = t.Use,
                IsFavorite = t.IsFavorite,
                IconFavorite = t.IconFavorite

            }).OrderByDescending(x => (x.Latest_assessment_date_ignoring_samples.Date.Ticks, x.Id)).ToList(); ;
            
            // The loop body returns on its first pass, so only the first row after the descending
            // sort is converted. If several rows shared the Id, the one with the latest assessment
            // day, then the highest Id, would be returned.
            if (trialsBD.Count > 0) foreach (var t in trialsBD)
                    return new Trial
                    {
                        Code = t.Code,
                        Crops = t.Crops.Split(','),
                        Id = t.Id,
                        NumAssessments = t.NumAssessments,
                        NumImages = t.NumImages,
                        NumPlots = t.NumPlots,
                        Organisms = t.Organisms.Split(','),
                        StringCrops = t.StringCrops,
                        StringOrganisms = t.StringOrganisms,
                        Owner_group_id = t.Owner_group_id,
                        Latest_assessment_date = t.Latest_assessment_date,
                        Latest_assessment_date_ignoring_samples = t.Latest_assessment_date_ignoring_samples,
                        Latest_assessment_date_ignoring_samples_until_today = t.Latest_assessment_date_ignoring_samples_until_today,
                        Title = t.Title,
                        Use = t.Use,
                        Year = t.Year,
                        Plots = JsonConvert.DeserializeObject<Plot[]>(t.Plots),
                        Organism_codes = JsonConvert.DeserializeObject<OrganismCodes[]>(t.Organism_codes),
                        IsFavorite = t.IsFavorite,
                        IconFavorite = t.IconFavorite
                    };
            return null;

        }

        /// <summary>
        /// Collects the PartRatePen entries of every assessment into one flat list, in row order.
        /// On any failure it writes the error to the console, reports it through App Center Crashes
        /// and returns null. Callers must therefore tell null (error) apart from an empty list
        /// (nothing stored).
        /// </summary>
        public async Task<List<PartRatePen>> GetAllPartRatePen()
        {

            try
            {
                // In SQL, a NULL column compared with '' is not true, so rows whose PartRatesPen
                // is NULL are skipped along with empty ones. The C# emptiness check below still
                // guards each value.
                var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where PartRatesPen != ''");
                var asessmentBD = all.ToArray().Select(t => new AssesmentBD
                {
                    PartRatesPen = t.PartRatesPen
                }).ToList();

                List<PartRatePen> lstPartRatePen = new List<PartRatePen>();
                // Only the PartRatesPen column is copied into the projected objects, since nothing
                // else is read in this method.
                if (asessmentBD.Count > 0) foreach (string p in asessmentBD.Select(assessmentDB => assessmentDB.PartRatesPen))
                    {
                        if (!string.IsNullOrEmpty(p))
                        {
                            // Each column holds a JSON array of PartRatePen objects. Entries from
                            // all rows are appended, so two assessments holding two entries each
                            // give four items.
                            var ass = JsonConvert.DeserializeObject<PartRatePen[]>(p).ToList();
                            lstPartRatePen.AddRange(ass);
                        }
                    }

                return lstPartRatePen;
            }
            catch (Exception ex)
            {
                // The console output is followed by the App Center report. The null return lets
                // the caller carry on without the list.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
                return null;
            }
        }
        /// <summary>
        /// Returns the PartRatePen entries stored on one assessment, or an empty list when the row
        /// is missing or its column is empty. Unlike GetAllPartRatePen it has no catch, so query
        /// and JSON errors reach the caller.
        /// </summary>
        public async Task<List<PartRatePen>> GetPartRatePen(long IdAssessment)
        {

            var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where Id=?", IdAssessment);
            var asessmentBD = all.ToArray().Select(t => new AssesmentBD
            {
                PartRatesPen = t.PartRatesPen
            }).ToList();

            List<PartRatePen> lstPartRatePen = new List<PartRatePen>();
            if (asessmentBD.Count > 0) foreach (string p in asessmentBD.Select(assessmentDB => assessmentDB.PartRatesPen))
                {
                    if (!string.IsNullOrEmpty(p))
                    {
                        var ass = JsonConvert.DeserializeObject<PartRatePen[]>(p).ToList();
                        // The list is replaced, not extended. If more than one row matched, the
                        // entries of the last non-empty row are returned.
                        lstPartRatePen = ass;
                    }
                }

            return lstPartRatePen;
        }
        /// <summary>
        /// Sets the result for one rated part on one assessment and adds an entry if the part has
        /// none yet. The row is marked through SaveSer. When no row has the given Id, nothing is
        /// written and true is still returned; false comes only from a caught, reported exception.
        /// </summary>
        public async Task<bool> SavePartRatePen(long IdAssessment, long IdPartRated, int result)
        {
            try
            {
                var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where Id=?", IdAssessment);
                var asessmentBD = all.ToArray().Select(t => new AssesmentBD
                {
                    PartRatesPen = t.PartRatesPen
                }).ToList();

                List<PartRatePen> lstPartRatePen = new List<PartRatePen>();
                if (asessmentBD.Count > 0)
                {
                    // A fresh Assesment serves only as a holder for the parsed array. If more than
                    // one non-empty row were returned, the last one wins.
                    Assesment assessment = new Assesment();
                    foreach (string p in asessmentBD.Select(assessmentDB => assessmentDB.PartRatesPen))
                    {
                        if (!string.IsNullOrEmpty(p))
                        {
                            assessment.PartRatesPen = JsonConvert.DeserializeObject<PartRatePen[]>(p);
                        }
                    }
                    bool find = false;
                    if (assessment.PartRatesPen != null)
                    {

                        // Every entry with a matching IdPartRated is updated, not just the first,
                        // and find records that at least one matched.
                        foreach (PartRatePen p in assessment.PartRatesPen)
                        {
                            if (p.IdPartRated == IdPartRated)
                            {
                                p.Resul = result;
                                find = true;
                            }
                        }
                        // The edited entries are copied into a list so a new entry can be
                        // appended. When the column was empty, lstPartRatePen stays the empty list
                        // created above.
                        lstPartRatePen = assessment.PartRatesPen.ToList();
                    }
                    // Worked case: the stored array is [{IdPartRated 7, Resul 1}]. A call with
                    // IdPartRated 7 and result 3 changes that entry to Resul 3. A call with 9 and
                    // 2 leaves it and appends {IdAssessment, IdPartRated 9, Resul 2}, giving two
                    // entries.
                    if (!find)
                    {
                        PartRatePen p = new PartRatePen();
                        p.IdAssessment = IdAssessment;
                        p.IdPartRated = IdPartRated;
                        p.Resul = result;
                        lstPartRatePen.Add(p);
                    }
                    // The whole array is serialized again, so the column always holds the complete
                    // list, not just the changed entry.
                    assessment.PartRatesPen = lstPartRatePen.ToArray();
                    var listPartRatePenString = JsonConvert.SerializeObject(assessment.PartRatesPen);
                    // The update is sent through QueryAsync, and its returned rows are not used.
                    // Besides the new JSON text, it sets SaveSer on the row.
                    await connection.QueryAsync<AssesmentBD>("update [AssesmentBD] set PartRatesPen = ?, SaveSer = true where Id==?", listPartRatePenString, IdAssessment);

                }

                return true;
            }
            catch (Exception ex)
            {
                // If the failure came before the update ran, the stored array is left as it was;
                // the caller only sees false.
                Crashes.TrackError(ex);
                return false;
            }
        }


        /// <summary>
        /// Finds the latest assessment of a trial dated strictly before dateAssetAct and returns it
        /// as an Assesment. It returns null when there is none or when an error was caught and
        /// reported.
        /// </summary>
        public  async Task<Assesment> GetPreviusAssessmentsBD(long trialId, DateTime dateAssetAct)
        {
            try
            {
                var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where TrialId=?", trialId);
                // SampleTypes and PartRatesPen go through SerializeObject, which turns the stored
                // text into a JSON string literal: a,b becomes "a,b" with the quotes, and a NULL
                // column becomes the four letters null. The checks and the
                // DeserializeObject<string> calls further down depend on this wrapping.
                var asessmentBD = all.ToArray().Select(t => new AssesmentBD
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
                    PartRatesPen = JsonConvert.SerializeObject(t.PartRatesPen),
                    State = t.State,
                    TrialId = t.TrialId,
                    Use = t.Use,
                    User = t.User,
                    SaveSer = t.SaveSer

                }).OrderByDescending(x => x.EvDate).ToList();

                if (asessmentBD.Count > 0)
                {
                    foreach (AssesmentBD a in asessmentBD)
                    {
                        // Rows are sorted by EvDate descending, so the first row to pass this test
                        // is the most recent earlier one. Example: with assessments on days 10, 5
                        // and 1 and dateAssetAct on day 5, days 10 and 5 fail the strict
                        // comparison, and the day-1 assessment is returned.
                        if (a.EvDate < dateAssetAct)
                        {
                            // Crops and PartsRated were not wrapped in the projection, so they are
                            // parsed as JSON directly.
                            var assessment = new Assesment
                            {
                                CodeTrial = a.CodeTrial,
                                Comment = a.Comment,
                                Crops = JsonConvert.DeserializeObject<Crop[]>(a.Crops),
                                EvDate = a.EvDate,
                                EvNumber = a.EvNumber,
                                Id = a.Id,
                                NumImages = a.NumImages,
                                NumPlots = a.NumPlots,
                                NumPlotsWithImages = a.NumPlotsWithImages,
                                NumPlotsWithAssessments = a.NumPlotsWithAssessments,
                                CopyId = a.CopyId,
                                CancelAssessment = a.CancelAssessment,
                                PartsRated = JsonConvert.DeserializeObject<PartRated[]>(a.PartsRated)

                            };
                            // The text "null" here means the column was NULL before wrapping.
                            // Skipping it leaves PartRatesPen unset on the model.
                            if (a.PartRatesPen != "null")
                            {
                                // The inner call unwraps the string literal back to the stored
                                // text, and the outer call parses that text as a PartRatePen
                                // array.
                                assessment.PartRatesPen = JsonConvert.DeserializeObject<PartRatePen[]>(JsonConvert.DeserializeObject<string>(a.PartRatesPen));
                            }
                            // Unwrapping gives back the stored comma-separated text, so "a,b"
                            // becomes ["a","b"]. For a NULL column the unwrap returns null, and ?.
                            // keeps SampleTypes null instead of throwing.
                            assessment.SampleTypes = JsonConvert.DeserializeObject<string>(a.SampleTypes)?.Split(',');
                            assessment.State = a.State;
                            assessment.TrialId = a.TrialId;
                            assessment.Use = a.Use;
                            assessment.User = a.User;
                            assessment.SaveSer = a.SaveSer;
                            return assessment;
                        }

                    }
                    // Reached when every assessment of the trial is dated on or after
                    // dateAssetAct.
                    return null;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any query or JSON failure is reported and treated the same as "no previous
                // assessment".
                Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Converts every assessment of one trial, using the same wrapping and unwrapping as
        /// GetPreviusAssessmentsBD. No sort is applied, so the order is whatever the database
        /// returns. Exceptions are not caught here, and an unknown trialId yields an empty list.
        /// </summary>
        public async Task<List<Assesment>> GetAssessmentsBD(long trialId) {

            var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD] where TrialId=?", trialId);
            var asessmentBD = all.ToArray().Select(t => new AssesmentBD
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
                PartRatesPen = JsonConvert.SerializeObject(t.PartRatesPen),
                State = t.State,
                TrialId = t.TrialId,
                Use = t.Use,
                User = t.User,
                SaveSer = t.SaveSer

            }).ToList();

            List<Assesment> lstAssessments = new List<Assesment>();
            if (asessmentBD.Count > 0) foreach (AssesmentBD a in asessmentBD)
                {
                    var assessment = new Assesment
                    {
                        CodeTrial = a.CodeTrial,
                        Comment = a.Comment,
                        Crops = JsonConvert.DeserializeObject<Crop[]>(a.Crops),
                        EvDate = a.EvDate,
                        EvNumber = a.EvNumber,
                        Id = a.Id,
                        NumImages = a.NumImages,
                        NumPlots = a.NumPlots,
                        NumPlotsWithImages = a.NumPlotsWithImages,
                        NumPlotsWithAssessments = a.NumPlotsWithAssessments,
                        CopyId = a.CopyId,
                        CancelAssessment = a.CancelAssessment,
                        PartsRated = JsonConvert.DeserializeObject<PartRated[]>(a.PartsRated)

                    };
                    // Same NULL test as in GetPreviusAssessmentsBD; it relies on the
                    // SerializeObject wrapping in the projection above.
                    if (a.PartRatesPen != "null")
                    {
                        assessment.PartRatesPen = JsonConvert.DeserializeObject<PartRatePen[]>(JsonConvert.DeserializeObject<string>(a.PartRatesPen));
                    }
                    // Splits the unwrapped sample types; a NULL column leaves SampleTypes null.
                    assessment.SampleTypes = JsonConvert.DeserializeObject<string>(a.SampleTypes)?.Split(',');
                    assessment.State = a.State;
                    assessment.TrialId = a.TrialId;
                    assessment.Use = a.Use;
                    assessment.User = a.User;
                    assessment.SaveSer = a.SaveSer;
                    lstAssessments.Add(assessment);
                }
            return lstAssessments;

        }



        /// <summary>
        /// Applies the same conversion to every assessment in the table, whatever its trial, with
        /// no sort and no catch.
        /// </summary>
        public async Task<List<Assesment>> GetAllAssessments()
        {

            var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD]");
            var asessmentBD = all.ToArray().Select(t => new AssesmentBD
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
                PartRatesPen = JsonConvert.SerializeObject(t.PartRatesPen),
                State = t.State,
                TrialId = t.TrialId,
                Use = t.Use,
                User = t.User,
                SaveSer = t.SaveSer

            }).ToList();

            List<Assesment> lstAssessments = new List<Assesment>();
            if (asessmentBD.Count > 0) foreach (AssesmentBD a in asessmentBD)
                {
                    var assessment = new Assesment
                    {
                        CodeTrial = a.CodeTrial,
                        Comment = a.Comment,
                        Crops = JsonConvert.DeserializeObject<Crop[]>(a.Crops),
                        EvDate = a.EvDate,
                        EvNumber = a.EvNumber,
                        Id = a.Id,
                        NumImages = a.NumImages,
                        NumPlots = a.NumPlots,
                        NumPlotsWithImages = a.NumPlotsWithImages,
                        NumPlotsWithAssessments = a.NumPlotsWithAssessments,
                        CopyId = a.CopyId,
                        CancelAssessment = a.CancelAssessment,
                        PartsRated = JsonConvert.DeserializeObject<PartRated[]>(a.PartsRated)

                    };
                    if (a.PartRatesPen != "null")
                    {
                        assessment.PartRatesPen = JsonConvert.DeserializeObject<PartRatePen[]>(JsonConvert.DeserializeObject<string>(a.PartRatesPen));
                    }
                    assessment.SampleTypes = JsonConvert.DeserializeObject<string>(a.SampleTypes)?.Split(',');
                    assessment.State = a.State;
                    assessment.TrialId = a.TrialId;
                    assessment.Use = a.Use;
                    assessment.User = a.User;
                    assessment.SaveSer = a.SaveSer;
                    lstAssessments.Add(assessment);
                }
            return lstAssessments;

        }

        /// <summary>
        /// Works like GetAllAssessments, but keeps only assessments whose TrialId equals the Id of
        /// some trial in listTrial.
        /// </summary>
        public async Task<List<Assesment>> GetAllAssessments(List<Trial>listTrial)
        {

            var all = await connection.QueryAsync<AssesmentBD>("Select * from [AssesmentBD]");
            var asessmentBD = all.ToArray().Select(t => new AssesmentBD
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
                PartRatesPen = JsonConvert.SerializeObject(t.PartRatesPen),
                State = t.State,
                TrialId = t.TrialId,
                Use = t.Use,
                User = t.User,
                SaveSer = t.SaveSer

            }).ToList();

            List<Assesment> lstAssessments = new List<Assesment>();
            if (asessmentBD.Count > 0) foreach (AssesmentBD a in asessmentBD)
                {
                    // List.Find is a linear scan, so the work grows with the number of rows times
                    // the number of trials. An assessment whose trial is not in the list is
                    // skipped entirely.
                    var ListTrial = listTrial.Find(x=> x.Id == a.TrialId);
                    if (ListTrial != null)
                    {
                        var assessment = new Assesment
                        {
                            CodeTrial = a.CodeTrial,
                            Comment = a.Comment,
                            Crops = JsonConvert.DeserializeObject<Crop[]>(a.Crops),
                            EvDate = a.EvDate,
                            EvNumber = a.EvNumber,
                            Id = a.Id,
                            NumImages = a.NumImages,
                            NumPlots = a.NumPlots,
                            NumPlotsWithImages = a.NumPlotsWithImages,
                            NumPlotsWithAssessments = a.NumPlotsWithAssessments,
                            CopyId = a.CopyId,
                            CancelAssessment = a.CancelAssessment,
                            PartsRated = JsonConvert.DeserializeObject<PartRated[]>(a.PartsRated)

                        };
                        if (a.PartRatesPen != "null")
                        {
                            assessment.PartRatesPen = JsonConvert.DeserializeObject<PartRatePen[]>(JsonConvert.DeserializeObject<string>(a.PartRatesPen));
                        }
                        assessment.SampleTypes = JsonConvert.DeserializeObject<string>(a.SampleTypes)?.Split(',');
                        assessment.State = a.State;
                        assessment.TrialId = a.TrialId;
                        assessment.Use = a.Use;
                        assessment.User = a.User;
                        assessment.SaveSer = a.SaveSer;
                        lstAssessments.Add(assessment);
                    }
                }
            // Assessments keep the database row order, not the order of listTrial.
            return lstAssessments;

        }
    }
}
