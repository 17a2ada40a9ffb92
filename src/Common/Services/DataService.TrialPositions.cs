/*
 * Part of the DataService database layer, working through a shared SQLite connection field. It
 * writes a sample's comment into both the combination and sample tables, and reads, replaces and
 * deletes trial and trial-position rows. Nested types supply the open flags, a JSON naming
 * strategy that lowercases property names, and the shape of one combination item.
 */
using SQLite;
using MiroLix.Models;
using MiroLix.Models.Database;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MiroLix.Common.Services
{
    public sealed partial class DataService
    {
        /// <summary>
        /// Created once with the type; being private, it is reached only from inside DataService.
        /// </summary>
        private static readonly DataService _instance = new DataService();

        public static class Constants
        {
            /// <summary>
            /// Opens the database read-write, creates the file if it is absent, and shares SQLite's
            /// cache between connections in the process.
            /// </summary>
            public const SQLite.SQLiteOpenFlags Flags = SQLite.SQLiteOpenFlags.ReadWrite | SQLite.SQLiteOpenFlags.Create | SQLite.SQLiteOpenFlags.SharedCache;
        }

        /// <summary>
        /// Upserts by assessment, part rated, plot number and sample number; plotId, partRated and
        /// numTreatment are used only when a new combination row is created.
        /// </summary>
        public async Task UpdateCombinationComment(
            long assessmentId,
            long partRatedId,
            string partRated,
            long plotId,
            long numPlot,
            long numSample,
            long numTreatment,
            string comment)
        {
            // The lookup key leaves out plotId and numTreatment, so two rows differing only there
            // count as the same combination.
            var combinationList = await this.connection.QueryAsync<CombinationsBD>("Select * from [CombinationsBD] " +
                "where ((AssessmentId==?) AND (PartRateId==?) AND (NumPlot==?) AND (NumSample==?))",
                assessmentId, partRatedId, numPlot, numSample);

            if (combinationList.Count > 0)
            {
                // QueryAsync runs the UPDATE statement here, and its returned list is discarded.
                await this.connection.QueryAsync<CombinationsBD>("update [CombinationsBD] " +
                    "set Comment = ? where ((AssessmentId==?) AND (PartRateId==?) AND (NumPlot==?) AND (NumSample==?))",
                    comment, assessmentId, partRatedId, numPlot, numSample);
            }
            else
            {
                // A new row starts with an empty JSON array of combination items, so only its
                // comment carries data.
                var newComb = new CombinationsBD
                {
                    AssessmentId = assessmentId,
                    NumSample = numSample,
                    PlotId = plotId,
                    NumPlot = numPlot,
                    PartRateId = partRatedId,
                    PartRated = partRated,
                    Comment = comment,
                    NumTreatment = numTreatment,
                    Combination = "[]"
                };

                await this.InsertOrReplace(newComb);
            }

            // Runs in both branches, so the matching Sample row always receives the same comment;
            // its key columns are named PartRatedId, PlotNumber and SampleNumber.
            await this.connection.QueryAsync<Sample>("update [Sample] " +
                   "set  Comment = ? where ((AssessmentId==?) AND (PartRatedId==?) AND (PlotNumber==?) AND (SampleNumber==?))",
                   comment, assessmentId, partRatedId, numPlot, numSample);
        }

        /// <summary>
        /// Returns null when no trial has that id.
        /// </summary>
        public async Task<TrialBD> GetTrialByIdAsync(long trialId)
            => await connection.Table<TrialBD>().FirstOrDefaultAsync(t => t.Id == trialId);

        /// <summary>
        /// True when InsertOrReplace reports at least one affected row.
        /// </summary>
        public async Task<bool> UpdateTrial(TrialBD dbModel)
            => await connection.InsertOrReplaceAsync(dbModel) > 0;

        public async Task<TrialPositionDb> GetTrialPositionByTrialIdAsync(long trialId)
            => await connection.Table<TrialPositionDb>().FirstOrDefaultAsync(t => t.TrialId == trialId);

        /// <summary>
        /// False when no row matched the model's primary key.
        /// </summary>
        public async Task<bool> TrialPositionDeleteAsync(TrialPositionDb dbModel)
            => await connection.DeleteAsync(dbModel) > 0;

        public async Task<bool> TrialPositionInsertOrUpdateAsync(TrialPositionDb dbModel)
            => await connection.InsertOrReplaceAsync(dbModel) > 0;

        public async Task<IEnumerable<TrialPositionDb>> TrialPositionGetAllAsync()
            => await connection.Table<TrialPositionDb>().ToListAsync();

        /// <summary>
        /// Json.NET property names become all lowercase, for example NumPlot becomes numplot.
        /// </summary>
        public class LowercaseNamingStrategy : NamingStrategy
        {
            protected override string ResolvePropertyName(string name) => name.ToLowerInvariant();
        }

        /// <summary>
        /// One entry of the combination JSON array: an id, its number and an optional missing flag.
        /// </summary>
        public class ItemComb
        {
            public long Id { get; set; }

            /// <summary>
            /// The number as read, whole or decimal (12 or 12.5), so it is written back unchanged.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// A null Missing is left out of written JSON, so only flagged items carry the key.
            /// </summary>
            [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
            public bool? Missing { get; set; }
        }
    }
}
