/*
 * Keeps the device database in step when an assessment changes: it updates single columns of the
 * assessment row, rewrites the comma-ended id lists held in combination and sample rows, moves
 * every related row from an old assessment id to a new one, and deletes an assessment together
 * with its rows. Each method works through the connection field, and all but ChangeCombinationsId
 * catch any exception, report it through AppCenter Crashes.TrackError and then return false or
 * simply finish. SaveAssessChangeIdSample is the long path: it re-points the child tables first,
 * then renames the assessment row, then remaps combination, crop and organism ids using the old
 * and new Assesment objects, which it pairs crop by crop by array position. CancelAssessmentUpdate
 * matches rows by CopyId, which SaveAssessChangeIdSample resets to 0.
 */
using MiroLix.Models;
using System;
using System.Linq;
using System.Threading.Tasks;


namespace MiroLix.Common.Services
{
    /// <summary>
    /// A class that allows us to access the app database
    /// </summary>
    public sealed partial class DataService
    {
        #region methods

        /// <summary>
        /// Writes EvNumber, EvDate, Comment and SaveSer of the AssesmentBD row whose Id is id in
        /// one statement; the ? placeholders take the trailing arguments in order, so the argument
        /// list must follow the SET list with id last.
        /// </summary>
        public async Task UpdateAssessment(long id, string ev_number, DateTime ev_date, string comment, bool saveSer)
        {
            try
            {
                await connection.ExecuteAsync("UPDATE [" + nameof(AssesmentBD) + "] SET EvNumber = ?, " +
                    "EvDate = ?, Comment = ?, SaveSer = ? WHERE Id = ?",
                    ev_number, ev_date, comment, saveSer, id);
            }
            catch (Exception ex)
            {
                // Failures are reported and swallowed, so the awaiting caller sees a normal
                // completion whether or not the row changed; an unknown id also completes
                // normally, since the update then matches no row.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Sets only the SaveSer flag of one assessment row; the bool enters the SQL text as its C#
        /// string, True or False, and id as its decimal digits.
        /// </summary>
        public async Task UpadateSaveSerAssessment(long id, bool saveSer)
        {
            try
            {
                var result = await connection.QueryAsync<AssesmentBD>("update [" + nameof(AssesmentBD) + "] set SaveSer = " +
                    saveSer + " where Id==" + id);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Rewrites the Combination id lists stored for one assessment, replacing the id of
        /// predEval with the id of each matching combination found in the assessment's crop,
        /// organism and combination tree. It has no try/catch, so a failed query, or a null
        /// EvalMethodType, PartRated, RatingType or OrganismType met in the tree, throws to the
        /// caller.
        /// </summary>
        public async Task ChangeCombinationsId(Assesment assessment, PredefinedEvaluationBD predEval)
        {
            // Loads every CombinationsBD row of the assessment; each row is handled on its own and
            // later written back by PartRateId, NumPlot and NumSample.
            var resultComb = await connection.QueryAsync<CombinationsBD>("Select * from [" + nameof(CombinationsBD) + "]  where AssessmentId == " + assessment.Id);
            if (resultComb != null)
            {
                CombinationsBD[] arrayComb = resultComb.ToArray();
                if (arrayComb != null)
                {
                    for (int i = 0; i < arrayComb.Length; i++)
                    {
                        // Rows with a null or empty Combination are left untouched and never
                        // written back.
                        if(arrayComb[i].Combination != null && arrayComb[i].Combination != "")
                        {
                            // combi starts from the stored text of this row and collects every
                            // replacement made while the crop tree is walked.
                            string combi = arrayComb[i].Combination;
                            if (assessment.Crops != null)
                            {
                                for (int j = 0; j < assessment.Crops.Length; j++)//crops
                                {
                                    if (assessment.Crops[j].Organisms != null)
                                    {
                                        for (int k = 0; k < assessment.Crops[j].Organisms.Length; k++)//organism
                                        {
                                            if (assessment.Crops[j].Organisms[k].Combinations != null)
                                            {
                                                // A null GsFrom or GsTo on predEval acts as a
                                                // wildcard, so an organism passes when its bound
                                                // equals that of predEval or when predEval leaves
                                                // that bound null.
                                                if (assessment.Crops[j].Organisms[k].GsFrom == predEval.GsFrom || predEval.GsFrom == null)
                                                {
                                                    if (assessment.Crops[j].Organisms[k].GsTo == predEval.GsTo || predEval.GsTo == null)
                                                    {
                                                        for (int f = 0; f < assessment.Crops[j].Organisms[k].Combinations.Length; f++)//combinations
                                                        {
                                                            // A combination matches only when all four agree:
                                                            // evaluation method name with Meethod, part rated
                                                            // name with Name, rating type code with RatingType,
                                                            // and the organism's type name with Organism.
                                                            if (assessment.Crops[j].Organisms[k].Combinations[f].EvalMethodType.Name == predEval.Meethod &&
                                                                assessment.Crops[j].Organisms[k].Combinations[f].PartRated.Name == predEval.Name &&
                                                                assessment.Crops[j].Organisms[k].Combinations[f].RatingType.Code == predEval.RatingType &&
                                                                assessment.Crops[j].Organisms[k].OrganismType.Name == predEval.Organism)
                                                            {
                                                                // Ids are replaced together with their trailing
                                                                // comma, so the list is read as comma-ended ids;
                                                                // with predEval.Id 40 and a matching combination Id
                                                                // 95, the text 12,40,7, becomes 12,95,7,. Each later
                                                                // match applies its own replace to the already
                                                                // changed text.
                                                                var predId = predEval.Id.ToString() + ",";
                                                                var combiId = assessment.Crops[j].Organisms[k].Combinations[f].Id.ToString() + ",";
                                                                combi = combi.Replace(predId, combiId);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }

                                        // This write sits inside the crop loop, so it runs once
                                        // per crop whose Organisms array is not null, each time
                                        // storing the text as rewritten so far; the last write
                                        // holds every replacement. If Crops is null or no crop has
                                        // organisms, the row is not written at all.
                                        var result = await connection.QueryAsync<CombinationsBD>("update [" + nameof(CombinationsBD) + "] set Combination = ? " +
                                                        " where ((AssessmentId ==" + assessment.Id.ToString() + ")" +
                                                        " AND (PartRateId==" + arrayComb[i].PartRateId + ")" +
                                                        " AND (NumPlot==" + arrayComb[i].NumPlot + ")" +
                                                        " AND (NumSample==" + arrayComb[i].NumSample + "))", combi);
                                        // The same rewritten text is passed to
                                        // SaveCombintationSampleBD with the row's assessment id,
                                        // plot, sample and part rate id, once for every write
                                        // above.
                                        await SaveCombintationSampleBD(assessment.Id, arrayComb[i].NumPlot, arrayComb[i].NumSample, arrayComb[i].PartRateId, combi);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the EvNumber of the assessment row with Id assId; newEvNumber is bound through
        /// the ? placeholder, while assId is placed into the SQL text.
        /// </summary>
        public async Task SetChangeEvNumber(long assId, string newEvNumber)
        {
            try
            {
                var resultAss = await connection.QueryAsync<AssesmentBD>("update [" + nameof(AssesmentBD) + "] set " +
                                                    "EvNumber = ? where Id ==" + assId, newEvNumber);
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// This method changes the new assessment id in the tables related to it that are stored in the device database. 
        /// </summary>
        /// <param name="idOld">current id of the assessment</param>
        /// <param name="idNew">new id for the assessment</param>
        public async Task<bool> SaveAssessChangeIdSample(long idOld, long idNew, Assesment assessmentOld, Assesment assessmentNew)
        {

            // The steps below run one after another with no transaction around them, so when one
            // throws, the rows already changed keep their new ids and the method returns false.
            try
            {
                //sample
                var resultSample = await connection.QueryAsync<Sample>("update [" + nameof(Sample) + "] " +
                                                        "set AssessmentId=" + idNew +
                                                        " where AssessmentId ==" + idOld);
                //imageGeneral
                var resultImGeneral = await connection.QueryAsync<GeneralImage>("update [" + nameof(GeneralImage) + "] " +
                                                        "set AssessmentId=" + idNew +
                                                        " where AssessmentId ==" + idOld);

                //combinationBD
                var resultCombBD = await connection.QueryAsync<CombinationsBD>("update [" + nameof(CombinationsBD) + "] " +
                                                        "set AssessmentId = " + idNew +
                                                        " where AssessmentId==" + idOld);

                //PredefinedEvaluationBD
                var resultPred = await connection.QueryAsync<PredefinedEvaluationBD>("update [" + nameof(PredefinedEvaluationBD) + "]" +
                                                       "set AssessmentId = " + idNew + " where AssessmentId==" + idOld);
                // Predefined evaluations are moved from each old crop id to the new crop id at the
                // same array position, so the new Crops array must be at least as long as the old
                // one; a shorter one throws an index error that ends in a false result. This
                // CropId update is not limited to one assessment.
                if(assessmentNew.Crops != null && assessmentNew.Crops.Length > 0)
                {
                    if (assessmentOld.Crops != null && assessmentOld.Crops.Length > 0)
                    {
                        for (int pu = 0; pu < assessmentOld.Crops.Length; pu++)
                        {
                            await connection.QueryAsync<PredefinedEvaluationBD>("update [" + nameof(PredefinedEvaluationBD) + "]" +
                                                  "set CropId = " + assessmentNew.Crops[pu].Id + " where CropId==" + assessmentOld.Crops[pu].Id);
                        }
                    }
                }
                

                // The old assessment row is read before its Id changes, so PartRatesPen can be
                // rebuilt with every occurrence of the idOld text replaced by the idNew text, e.g.
                // with idOld 12 and idNew 340 each 12 becomes 340.
                var resultAssOld = await connection.QueryAsync<AssesmentBD>("Select * from [" + nameof(AssesmentBD) + "]  where Id == " + idOld);
                // Stays empty when the row has no PartRatesPen, so the update below then stores an
                // empty string in that column.
                string listPartRatePen = "";
                if (resultAssOld != null)
                {
                    AssesmentBD[] arrayAssOld = resultAssOld.ToArray();
                    if (arrayAssOld != null)
                    {
                        // Only the first returned row is used; when no row has Id idOld the index
                        // throws and the method returns false after the child tables were already
                        // moved.
                        if (arrayAssOld[0].PartRatesPen != null)
                        {
                            listPartRatePen = arrayAssOld[0].PartRatesPen.Replace(idOld.ToString(), idNew.ToString());
                        }
                    }

                };
              
                // The assessment row itself takes idNew as its Id and has CopyId cleared to 0; it
                // must come after the read above, since afterwards no row answers to idOld.
                var result2 = await connection.QueryAsync<AssesmentBD>("update [" + nameof(AssesmentBD) + "] set CopyId = 0, " +
                                                    "Id=" + idNew + ", PartRatesPen = ? where Id ==" + idOld, listPartRatePen);

                var result3 = await connection.QueryAsync<PredefinedEvaluationBD>("update [" + nameof(PredefinedEvaluationBD) + "] set " +
                                                    "AssessmentId = " + idNew + " where AssessmentId==" + idOld);
                // Samples are read under idNew, because the first step already moved them off
                // idOld.
                var resultSamples = await connection.QueryAsync<Sample>("Select * from [" + nameof(Sample) + "]  where AssessmentId == " + idNew);
                string combi = "";
                if (resultSamples != null)
                {
                    Sample[] arraySamples = resultSamples.ToArray();
                    if (arraySamples != null)
                    {
                        for (int i = 0; i < arraySamples.Length; i++)
                        {
                            // Samples with null or empty Combinations keep their text and are not
                            // rewritten.
                            if (arraySamples[i].Combinations != null && arraySamples[i].Combinations != "")
                            {
                                combi = arraySamples[i].Combinations;
                                // Crops are paired by index j between the old and new assessment,
                                // so both arrays need the same crop order and the new one at least
                                // as many crops.
                                if (assessmentOld.Crops != null && assessmentNew.Crops != null)
                                {
                                    for (int j = 0; j < assessmentOld.Crops.Length; j++)
                                    {
                                        if (assessmentOld.Crops[j].Organisms != null && assessmentNew.Crops[j].Organisms != null)
                                        {
                                            for (int k = 0; k < assessmentOld.Crops[j].Organisms.Length; k++)
                                            {
                                                if (assessmentOld.Crops[j].Organisms[k].Combinations != null &&
                                                    assessmentOld.Crops[j].Organisms[k].Combinations.Length > 0)
                                                {
                                                    for (int l = 0; l < assessmentNew.Crops[j].Organisms.Length; l++)
                                                    {
                                                        if (assessmentNew.Crops[j].Organisms[l].Combinations != null &&
                                                            assessmentNew.Crops[j].Organisms[l].Combinations.Length > 0)
                                                        {
                                                            // An old and a new organism at the same crop
                                                            // position are paired when both GsFrom and GsTo are
                                                            // equal; organism type is not compared in this pass,
                                                            // unlike the CombinationsBD pass below.
                                                            if (assessmentOld.Crops[j].Organisms[k].GsFrom == assessmentNew.Crops[j].Organisms[l].GsFrom
                                                                && assessmentOld.Crops[j].Organisms[k].GsTo == assessmentNew.Crops[j].Organisms[l].GsTo)
                                                            {
                                                                for (int m = 0; m < assessmentOld.Crops[j].Organisms[k].Combinations.Length; m++)
                                                                {
                                                                    for (int n = 0; n < assessmentNew.Crops[j].Organisms[l].Combinations.Length; n++)
                                                                    {
                                                                        // Combinations pair when their PartRated id and
                                                                        // EvalMethodType id agree, and the old id with its
                                                                        // comma is swapped for the new one; an old list
                                                                        // 7,15, with pairs 7 to 70 and 15 to 150 becomes
                                                                        // 70,15, and then 70,150,.
                                                                        if (assessmentOld.Crops[j].Organisms[k].Combinations[m].PartRated.Id ==
                                                                            assessmentNew.Crops[j].Organisms[l].Combinations[n].PartRated.Id &&
                                                                            assessmentOld.Crops[j].Organisms[k].Combinations[m].EvalMethodType.Id ==
                                                                            assessmentNew.Crops[j].Organisms[l].Combinations[n].EvalMethodType.Id)
                                                                        {
                                                                            var predId = assessmentOld.Crops[j].Organisms[k].Combinations[m].Id.ToString() + ",";
                                                                            var combiId = assessmentNew.Crops[j].Organisms[l].Combinations[n].Id.ToString() + ",";
                                                                            combi = combi.Replace(predId, combiId);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Written once per crop whose old and new Organisms
                                            // arrays are both present, each time with all
                                            // replacements so far, and matched by idNew with the
                                            // PartRatedId, PlotNumber and SampleNumber of the
                                            // sample read above.
                                            var resultSamples2 = await connection.QueryAsync<Sample>("update [" + nameof(Sample) + "] set Combinations = ? " +
                                                                               " where ((AssessmentId ==" + idNew + ")" +
                                                                               " AND (PartRatedId==" + arraySamples[i].PartRatedId + ")" +
                                                                               " AND (PlotNumber==" + arraySamples[i].PlotNumber + ")" +
                                                                               " AND (SampleNumber==" + arraySamples[i].SampleNumber + "))", combi);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // CombinationsBD rows, now under idNew, get the same remapping of comma-ended ids.
                var resultCombi = await connection.QueryAsync<CombinationsBD>("Select * from [" + nameof(CombinationsBD) + "]  where AssessmentId == " + idNew);
                string combi2 = "";
                if (resultCombi != null)
                {
                    CombinationsBD[] arrayCombi = resultCombi.ToArray();
                    if (arrayCombi != null)
                    {
                        for (int i = 0; i < arrayCombi.Length; i++)
                        {
                            if (arrayCombi[i].Combination != null && arrayCombi[i].Combination != "")
                            {
                                combi2 = arrayCombi[i].Combination;
                                if (assessmentOld.Crops != null && assessmentNew.Crops != null)
                                {
                                    for (int j = 0; j < assessmentOld.Crops.Length; j++)//crops
                                    {
                                        if (assessmentOld.Crops[j].Organisms != null && assessmentNew.Crops[j].Organisms != null)
                                        {
                                            for (int k = 0; k < assessmentOld.Crops[j].Organisms.Length; k++)//organism
                                            {
                                                if (assessmentOld.Crops[j].Organisms[k].Combinations != null &&
                                                    assessmentOld.Crops[j].Organisms[k].Combinations.Length > 0)
                                                {
                                                    for (int l = 0; l < assessmentNew.Crops[j].Organisms.Length; l++)//organism
                                                    {
                                                        if (assessmentNew.Crops[j].Organisms[l].Combinations != null &&
                                                            assessmentNew.Crops[j].Organisms[l].Combinations.Length > 0)
                                                        {
                                                            // Here organisms must also share OrganismType.Name
                                                            // besides GsFrom and GsTo before their combinations
                                                            // are paired.
                                                            if (assessmentOld.Crops[j].Organisms[k].GsFrom == assessmentNew.Crops[j].Organisms[l].GsFrom &&
                                                                assessmentOld.Crops[j].Organisms[k].GsTo == assessmentNew.Crops[j].Organisms[l].GsTo &&
                                                                assessmentOld.Crops[j].Organisms[k].OrganismType.Name ==
                                                                assessmentNew.Crops[j].Organisms[l].OrganismType.Name)
                                                            {
                                                                foreach (Combination combinOld in assessmentOld.Crops[j].Organisms[k].Combinations)//combination
                                                                {
                                                                    for (int m = 0; m < assessmentNew.Crops[j].Organisms[l].Combinations.Length; m++)//combinations
                                                                    {
                                                                        if (combinOld.PartRated.Id ==
                                                                            assessmentNew.Crops[j].Organisms[l].Combinations[m].PartRated.Id &&
                                                                            combinOld.EvalMethodType.Id ==
                                                                            assessmentNew.Crops[j].Organisms[l].Combinations[m].EvalMethodType.Id)
                                                                        {
                                                                            var predId = combinOld.Id.ToString() + ",";
                                                                            var combiId = assessmentNew.Crops[j].Organisms[l].Combinations[m].Id.ToString() + ",";
                                                                            combi2 = combi2.Replace(predId, combiId);
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Keyed by idNew with PartRateId, NumPlot and
                                            // NumSample, and, like the Sample write, repeated once
                                            // per crop with both Organisms arrays present.
                                            var resultCombi2 = await connection.QueryAsync<CombinationsBD>("update [" + nameof(CombinationsBD) + "] set Combination = ? " +
                                                            "where ((AssessmentId ==" + idNew.ToString() + ")" +
                                                            " AND (PartRateId==" + arrayCombi[i].PartRateId + ")" +
                                                            " AND (NumPlot==" + arrayCombi[i].NumPlot + ")" +
                                                            " AND (NumSample==" + arrayCombi[i].NumSample + "))", combi2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Builds pairs of GSChangesBD records, one for the old crop or organism and one
                // for the new, for each old crop or organism with a non-empty GsFrom or GsTo, and
                // hands each pair to InserOrReplaceNewGSChange.
                if (assessmentOld.Crops != null && assessmentNew.Crops != null)
                {
                    // The same two instances are refilled field by field before every call, so
                    // each call receives the values of the current pair.
                    GSChangesBD oldCropGs = new GSChangesBD();
                    GSChangesBD newCropGs = new GSChangesBD();
                    for (int j = 0; j < assessmentOld.Crops.Length; j++)//crops
                    {
                        if ((assessmentOld.Crops[j].GsFrom != null && assessmentOld.Crops[j].GsFrom != "") ||
                            (assessmentOld.Crops[j].GsTo != null && assessmentOld.Crops[j].GsTo != ""))
                        {
                            for (int jj = 0; jj < assessmentNew.Crops.Length; jj++)
                            {
                                // The test compares the new crop at position j with each new crop
                                // jj, so the pair is sent for every new crop whose CropType.Name
                                // equals that of the new crop at j, including j itself.
                                if (assessmentNew.Crops[j].CropType.Name == assessmentNew.Crops[jj].CropType.Name)
                                {
                                    oldCropGs.AssessmentId = assessmentOld.Id;
                                    oldCropGs.CropId = assessmentOld.Crops[j].Id;
                                    // Crop records carry OrganismId 0 and Type Crop; organism
                                    // records below carry CropId 0 and Type Organism, and the
                                    // remapping further down tells the kinds apart by which id is
                                    // nonzero.
                                    oldCropGs.OrganismId = 0;
                                    oldCropGs.Gs_from = assessmentOld.Crops[j].GsFrom;
                                    oldCropGs.Gs_to = assessmentOld.Crops[j].GsTo;
                                    oldCropGs.Type = "Crop";

                                    newCropGs.AssessmentId = assessmentNew.Id;
                                    newCropGs.CropId = assessmentNew.Crops[jj].Id;
                                    newCropGs.OrganismId = 0;
                                    // The new record takes GsFrom and GsTo from the old crop, so
                                    // the old bounds are carried over to the new crop id.
                                    newCropGs.Gs_from = assessmentOld.Crops[j].GsFrom;
                                    newCropGs.Gs_to = assessmentOld.Crops[j].GsTo;
                                    newCropGs.Type = "Crop";
                                    await InserOrReplaceNewGSChange(oldCropGs, newCropGs);
                                }
                            }
                        }
                        if (assessmentOld.Crops[j].Organisms != null && assessmentNew.Crops[j].Organisms != null)
                        {
                            for (int k = 0; k < assessmentOld.Crops[j].Organisms.Length; k++)//organism
                            {
                                if ((assessmentOld.Crops[j].Organisms[k].GsFrom != null && assessmentOld.Crops[j].Organisms[k].GsFrom != "") ||
                                    (assessmentOld.Crops[j].Organisms[k].GsTo != null && assessmentOld.Crops[j].Organisms[k].GsTo != ""))
                                {
                                    for (int kk = 0; kk < assessmentNew.Crops[j].Organisms.Length; kk++)
                                    {
                                        // Organisms are paired within the crop at the same index
                                        // by OrganismType.Name, so an old organism is sent once
                                        // for each new organism of that type, again with the old
                                        // organism's bounds.
                                        if (assessmentOld.Crops[j].Organisms[k].OrganismType.Name == assessmentNew.Crops[j].Organisms[kk].OrganismType.Name)
                                        {
                                       
                                            oldCropGs.AssessmentId = assessmentOld.Id;
                                            oldCropGs.CropId = 0;
                                            oldCropGs.OrganismId = assessmentOld.Crops[j].Organisms[k].Id;
                                            oldCropGs.Gs_from = assessmentOld.Crops[j].Organisms[k].GsFrom;
                                            oldCropGs.Gs_to = assessmentOld.Crops[j].Organisms[k].GsTo;
                                            oldCropGs.Type = "Organism";

                                            newCropGs.AssessmentId = assessmentNew.Id;
                                            newCropGs.CropId = 0;
                                            newCropGs.OrganismId = assessmentNew.Crops[j].Organisms[kk].Id;
                                            newCropGs.Gs_from = assessmentOld.Crops[j].Organisms[k].GsFrom;
                                            newCropGs.Gs_to = assessmentOld.Crops[j].Organisms[k].GsTo;
                                            newCropGs.Type = "Organism";
                                            await InserOrReplaceNewGSChange(oldCropGs, newCropGs);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // GSChangesBD rows still stored under idOld are moved to idNew, with their crop or
                // organism id translated through the old and new crop trees.
                var getGSBD = await connection.QueryAsync<GSChangesBD>("Select * from [" + nameof(GSChangesBD) + "]  where AssessmentId == " + idOld);
                if (getGSBD != null)
                {
                    GSChangesBD[] arrayGSBD = getGSBD.ToArray();
                    if (arrayGSBD != null)
                    {
                        // A row whose ids match no old crop or organism is not updated and stays
                        // under idOld.
                        for (int i = 0; i < arrayGSBD.Length; i++)
                        {
                            if (assessmentOld.Crops != null && assessmentNew.Crops != null)
                            {
                                // Both ids start from the stored values, so a crop row keeps its
                                // OrganismId and an organism row keeps its CropId in the update.
                                long nCropId = getGSBD[i].CropId;
                                long nOgId = getGSBD[i].OrganismId;
                                for (int j = 0; j < assessmentOld.Crops.Length; j++)
                                {
                                    // A crop row is matched to the old crop by id and moved to the
                                    // new crop at the same index; the break ends the crop scan
                                    // once the row is written.
                                    if (getGSBD[i].CropId != 0 && assessmentOld.Crops[j].Id == getGSBD[i].CropId)
                                    {
                                        nCropId = assessmentNew.Crops[j].Id;

                                        var resultGS = await connection.QueryAsync<GSChangesBD>("update [" + nameof(GSChangesBD) + "] set " +
                                                                                               "AssessmentId = " + idNew.ToString() +
                                                                                               ", CropId = " + nCropId.ToString() +
                                                                                               ", OrganismId = " + nOgId.ToString() +
                                                                                               " where ((AssessmentId==" + idOld +
                                                                                               ") AND (CropId==" + getGSBD[i].CropId +
                                                                                               ") AND (OrganismId==" + getGSBD[i].OrganismId +
                                                                                               "))");
                                        break;
                                    }
                                    else
                                    {
                                        if (assessmentOld.Crops[j].Organisms != null && assessmentNew.Crops[j].Organisms != null)
                                        {
                                            for (int k = 0; k < assessmentOld.Crops[j].Organisms.Length; k++)
                                            {
                                                // An organism row is matched by id within old crop
                                                // j, then given the id of the first new organism in
                                                // crop j with the same OrganismType.Name.
                                                if (getGSBD[i].OrganismId != 0 && assessmentOld.Crops[j].Organisms[k].Id == getGSBD[i].OrganismId)
                                                {
                                                    foreach (Organism orgNew in assessmentNew.Crops[j].Organisms)
                                                    {
                                                        if (assessmentOld.Crops[j].Organisms[k].OrganismType.Name == orgNew.OrganismType.Name)
                                                        {
                                                            nOgId = orgNew.Id;
                                                            var resultGS = await connection.QueryAsync<GSChangesBD>("update [" + nameof(GSChangesBD) + "] set " +
                                                                                           "AssessmentId = " + idNew.ToString() +
                                                                                           ", CropId = " + nCropId.ToString() +
                                                                                           ", OrganismId = " + nOgId.ToString() +
                                                                                           " where ((AssessmentId==" + idOld +
                                                                                           ") AND (CropId==" + getGSBD[i].CropId +
                                                                                           ") AND (OrganismId==" + getGSBD[i].OrganismId +
                                                                                           "))");
                                                            // This break leaves only the new-organism scan; the
                                                            // crop loop goes on, but any later update for this
                                                            // row matches nothing because its AssessmentId is
                                                            // already idNew.
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                // False covers every failure above, including the index errors from mismatched
                // crop arrays or a missing assessment row.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears PartRatesPen of one assessment to an empty string; true is returned even when no
        /// row has that Id, since an update matching nothing does not throw.
        /// </summary>
        public async Task<bool> DeletePartRatesPen(long id)
        {
            try
            {

                var resultI = await connection.QueryAsync<AssesmentBD>("update [" + nameof(AssesmentBD) + "] set " +
                                                                       "PartRatesPen = '" + "' where Id ==" + id);


                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// Sets CancelAssessment to true on every assessment row whose CopyId equals id, not on the
        /// row whose Id is id; rows already renamed by SaveAssessChangeIdSample have CopyId 0 and
        /// no longer match a nonzero id.
        /// </summary>
        public async Task<bool> CancelAssessmentUpdate(long id)
        {
            try
            {

                var resultI = await connection.QueryAsync<AssesmentBD>("update [" + nameof(AssesmentBD) + "] set " +
                                                                       "CancelAssessment = true where CopyId ==" + id);


                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// Removes one predefined evaluation by its own Id; the result is true also when no row
        /// matched.
        /// </summary>
        public async Task<bool> DeletePredefinedEvaluation(long idPre)
        {
            try
            {
                var resultPred = await connection.QueryAsync<PredefinedEvaluationBD>("delete from [" + nameof(PredefinedEvaluationBD) + "]" +
                                                      " where Id = " + idPre);
                return true;
            }
            catch (Exception ex)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        /// <summary>
        /// Method that deletes an assessment together with its related data. If some of its samples, images or videos
        /// have not been uploaded to the server yet, the user is asked to confirm first.
        /// </summary>

        public async Task<bool> DeleteAssessmentNotUpload(long idAss, string men = null)
        {
            // men is only placed into the alert text; when null it adds nothing to the message.
            try
            {
                // Four checks look for data not yet on the server: combinations that are neither
                // images nor uploaded, samples marked forUpload whose ImageLocal in lower case is
                // not noimages.png, and general images and videos marked forUpload.
                var arrayComb = await connection.QueryAsync<CombinationsBD>("Select * from [" + nameof(CombinationsBD) +
                                                                           "] where ((AssessmentId='" + idAss + "') AND (IsImage == false) AND (IsUpload == false))");

                var arraySamp = await connection.QueryAsync<Sample>("Select * from [" + nameof(Sample) +
                                                               "] where ((AssessmentId='" + idAss + "') AND (forUpload == true)" +
                                                               " AND (LOWER(ImageLocal) != 'noimages.png'))");
                var arrayGIm = await connection.QueryAsync<GeneralImage>("Select * from [" + nameof(GeneralImage) +
                                                              "] where ((AssessmentId='" + idAss + "') AND (forUpload == true))");
                var arrayVideo = await connection.QueryAsync<GeneralVideo>("Select * from [" + nameof(GeneralVideo) +
                                                             "] where ((AssessmentId='" + idAss + "') AND (forUpload == true))");
                // Any pending item in any of the four sets leads to the confirmation; otherwise
                // the delete runs without asking.
                if (arrayComb.Count > 0 || arraySamp.Count() > 0 || arrayGIm.Count > 0 || arrayVideo.Count > 0)
                {
                    // The question is shown on the current application MainPage, so the method
                    // must run where that page exists; otherwise the call throws and the method
                    // returns false with nothing deleted.
                    if (await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Delete assessment",
                        "This Assessment " + men + " has Samples which have not been uploaded to server. Are you sure the Assessment should be removed from the APP?", "Yes", "No"))
                    {
                        // The assessment row goes first, then its combinations, samples,
                        // GSChangesBD rows and predefined evaluations, each selected by assessment
                        // id.
                        await connection.QueryAsync<AssesmentBD>("delete from [" + nameof(AssesmentBD) +
                                           "] where AssesmentBD.Id = " + idAss);
                        await connection.QueryAsync<CombinationsBD>("delete from [" + nameof(CombinationsBD) +
                                                "] where AssessmentId=" + idAss);
                        await connection.QueryAsync<Sample>("delete from [" + nameof(Sample) +
                                        "] where AssessmentId=" + idAss);
                        await connection.QueryAsync<GSChangesBD>("delete from [" + nameof(GSChangesBD) +
                                        "] where AssessmentId=" + idAss);
                        var resultPred = await connection.QueryAsync<PredefinedEvaluationBD>("select * from [" + nameof(PredefinedEvaluationBD) +
                                                          "] where AssessmentId = " + idAss);
                        var resultd = await connection.QueryAsync<PredefinedEvaluationBD>("delete from [" + nameof(PredefinedEvaluationBD) +
                                                              "] where AssessmentId = " + idAss);
                        var resultPred1 = await connection.QueryAsync<PredefinedEvaluationBD>("select * from [" + nameof(PredefinedEvaluationBD) +
                                                                                              "] where AssessmentId = " + idAss);

                        return true;
                    }
                }
                else
                {
                    // The same deletions as the confirmed branch, run straight away when nothing
                    // is pending.
                    await connection.QueryAsync<AssesmentBD>("delete from [" + nameof(AssesmentBD) +
                                       "] where AssesmentBD.Id = " + idAss);
                    await connection.QueryAsync<CombinationsBD>("delete from [" + nameof(CombinationsBD) +
                                            "] where AssessmentId=" + idAss);
                    await connection.QueryAsync<Sample>("delete from [" + nameof(Sample) +
                                    "] where AssessmentId=" + idAss);
                    await connection.QueryAsync<GSChangesBD>("delete from [" + nameof(GSChangesBD) +
                                    "] where AssessmentId=" + idAss);
                    var resultPred = await connection.QueryAsync<PredefinedEvaluationBD>("select * from [" + nameof(PredefinedEvaluationBD) +
                                                      "] where AssessmentId = " + idAss);
                    var resultd = await connection.QueryAsync<PredefinedEvaluationBD>("delete from [" + nameof(PredefinedEvaluationBD) +
                                                          "] where AssessmentId = " + idAss);
                    var resultPred1 = await connection.QueryAsync<PredefinedEvaluationBD>("select * from [" + nameof(PredefinedEvaluationBD) +
                                                                                          "] where AssessmentId = " + idAss);
                    return true;
                }
                // Reached only when the user answers No, so false here means the assessment was
                // kept.
                return false;
            }
            catch (Exception ex)
            {
                // An exception part way through the deletes leaves the tables already cleared as
                // they are and reports false.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return false;
            }
        }
        #endregion

    }
}
