/*
 * Downloads one assessment's samples from the server for every plot of the current trial and
 * writes them into the local store as combination rows. It stops at once if the API base URL is
 * unreachable, then requests each plot's samples in turn and gathers them into one list. Before
 * writing, it makes sure the store holds at least one sample per plot for this trial and
 * assessment. Each server sample becomes a CombinationsBD row handed to the data service, which
 * passes a user-choice string from one call to the next; a null choice aborts and returns to the
 * trial assessments screen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Newtonsoft.Json;
using System.Linq;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Helpers;

using MopupsPopupPage = Mopups.Pages.PopupPage;
using MiroLix.Models.Http;

namespace MiroLix.ViewModels
{
    public partial class EditAssessmentViewModel: INotifyPropertyChanged
    {
        #region Methods


        /// <summary>
        /// idTrial and idAssessment key the local store lookup, the plots come from the class's
        /// trial field, and evalNamer is used only in the error alert.
        /// </summary>
        public async Task<Assesment> GetSamplesSer(long idAssessment, long idTrial, string evalNamer, string use, DateTime dateAss)
        {
            try
            {

                var url = Application.Current.Resources["UrlAPI"].ToString();
                var connection = await apiService.CheckConnectionAsync(url);
                // With no reachable server, nothing is fetched and nothing is written locally.
                if (!connection)
                {
                    return null;
                }
                List<SampleServer> ListSampleSer = new List<SampleServer>();
                // There is one request per plot, each awaited in turn. A failed or empty reply for
                // a plot is skipped, so the list may hold samples from only some plots.
                foreach (var item in trial.Plots)
                {
                    var controller1 = "/info/samples_decimal/";
                    controller1 = controller1 + "?assessment=" + idAssessment + "&plot=" + item.Id;


                    var response1 = await _restClientService.GetAsync<SampleServerResponse>(controller1);
                    if (response1.IsSuccessful)
                    {
                        var result1 = response1.Entity;
                        if (result1 != null && result1.samples != null && result1.samples.Count > 0)
                        {
                            foreach (var itm in result1.samples)
                            {
                                ListSampleSer.Add(itm);
                            }
                        }
                    }

                }

                //CHECK IF EXITS ALREADY THIS TRIAL, ASSESSMENT
                string OptionSelUser = "";                
                List<Models.Sample> ListSampleBD = new List<Models.Sample>();

                ListSampleBD = await dataService.GetSamplesBD(idTrial, idAssessment);
                // When the store has nothing for this trial and assessment, one sample per plot is
                // inserted. Each has fixed sample and part-rated numbers, blank text fields and
                // the noimages.png image, and is flagged for upload.
                if (ListSampleBD == null || ListSampleBD.Count <= 0)
                {
                    foreach (var num in trial.Plots)
                    {
                        Models.Sample nplot = new Models.Sample
                        {
                            TrialId = trial.Id,
                            AssessmentId = idAssessment,
                            PlotNumber = num.Number,
                            PlotId = num.Id,
                            SampleNumber = 99999,
                            TreatNumber = num.TreatNumber,
                            PartRatedId = 2147483647,
                            Combinations = "",
                            forUpload = true,
                            PartRated = "",
                            ImageLocal = "noimages.png",
                            ImageLocalLow = "noimages.png",
                            ImageUpload = "",
                        };
                        ListSampleBD.Add(nplot);
                    }
                    await dataService.Insert(ListSampleBD);
                }


                // OldComb holds the last row actually written, so the first server sample is
                // compared against a freshly constructed instance.
                CombinationsBD OldComb = new CombinationsBD();
                foreach (var comb in ListSampleSer)
                {
                    CombinationsBD newComb = new CombinationsBD();
                    newComb.Id = comb.order;
                    newComb.AssessmentId = idAssessment;
                    newComb.IsImage = false;
                    newComb.IsUpload = true;
                    newComb.NumSample = comb.order;
                    newComb.NumPlot = comb.plot.Number;
                    newComb.PlotId = comb.plot.Id;
                    newComb.NumTreatment = comb.plot.TreatNumber;
                    newComb.PartRated = comb.part_rated.Name;
                    newComb.PartRateId = comb.part_rated.Id;
                    var combinations = await GetCombinations(comb.evaluations);
                    newComb.Combination = combinations;
                    // A sample is skipped only when every compared key matches the last written
                    // row and its combination text is shorter than 4 characters. For example, take
                    // two consecutive samples for the same plot, sample, treatment and part. With
                    // a combination of length 2 the second is not written; with length 5 it is
                    // written anyway.
                    if (OldComb.AssessmentId != newComb.AssessmentId || OldComb.NumPlot != newComb.NumPlot
                        || OldComb.NumSample != newComb.NumSample || OldComb.NumTreatment != newComb.NumTreatment
                        || OldComb.PartRated != newComb.PartRated || OldComb.PartRateId != newComb.PartRateId
                        || newComb.Combination.Length >= 4)
                    {
                        OldComb = newComb;
                        // The returned string is fed into the next call, so the user's answer
                        // carries across the inserts of this download.
                        OptionSelUser = await dataService.InserOrReplaceOnlyCombination(newComb, OptionSelUser, trial.Id);
                        // A null answer ends the download. The page is popped and the app moves to
                        // the trial assessments view, and the remaining samples are not written.
                        if (OptionSelUser == null)
                        {
                            var mainViewModel = MainViewModel.GetInstance();
                            await Application.Current.MainPage.Navigation.PopAsync(false);
                            mainViewModel.GoTrialAssessmentsViewModel();
                            return null;
                        }
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Any exception, whether from one plot request or one store write, stops the whole
                // download and shows a single alert naming the assessment.
                await Application.Current.MainPage.CustomDisplayAlert("Server call error", "It has not been possible to receive the answer of assessment: " + evalNamer, "Accept");
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }

        }
        #endregion

    }
}
