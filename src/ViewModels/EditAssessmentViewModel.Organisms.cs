/*
 * Builds the display model of one assessment from its crops, organisms and combinations, and loads
 * organism reference lists from the REST API. UpdateSettingAssessment reads the image-mode
 * preference and sets titles and icons, then calls AddDataOrganims. AddDataOrganims groups one row
 * per combination under its crop and keeps one sample-count entry per part-rated name. When not in
 * the edit-combination popup, it calls AddDataOrganimsComb to fill DataCombination for the
 * carousel's part rated, then copies stored sample values into the matching rows. Locally stored
 * GS changes and pending part-rate counts from dataService take precedence over the assessment
 * data when IconUpload shows the upload-off icon or the API cannot be reached.
 */
using System.ComponentModel;
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Models;
using Plugin.Media.Abstractions;
using System.Linq;
using MiroLix.Services;
using CommunityToolkit.Mvvm.Messaging;
using Newtonsoft.Json;
using MiroLix.Interfaces.Rest;

namespace MiroLix.ViewModels
{ 
    public partial class EditAssessmentViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds DateAssessment from Assesment. evNumber becomes the code and iconW forces
        /// SaveSer on. vNotas and eDate set note visibility and date or note editing. A non-zero
        /// idPartRate makes valuePR the samples-per-plot count for the part rated with that id. Any
        /// exception is logged and sent to AppCenter Crashes; DateAssessment and IsWaiting are then
        /// left as they were.
        /// </summary>
        public async Task AddDataOrganims(bool vNotas, bool eDate, string evNumber, long idPartRate = 0, long valuePR = 0, bool iconW = false)
        {
            try
            {
                EditAssessmentClass assess = new EditAssessmentClass();

                this.assesment.Id = this.Assesment.Id;

                assess.CodeTrial = this.Assesment.CodeTrial;

                assess.Code = evNumber;

                if (iconW)
                {
                    assess.SaveSer = true;
                }
                else
                {
                    assess.SaveSer = this.Assesment.SaveSer;

                }

                assess.Comment = this.Assesment.Comment;

                assess.VisibleNotas = false;

                assess.userAssess = this.Assesment.User;
                var dateS = this.Assesment.EvDate;

                // The date is copied only for years after 2000. A default DateTime (year 1) leaves
                // Date and EvDate at the new object's defaults.
                if (this.Assesment.EvDate.Year > 2000)
                {
                    assess.Date =this. Assesment.EvDate.ToString("yyyy-MM-dd");
                    assess.EvDate = this.Assesment.EvDate;
                }
                assess.NumPlots = this.Assesment.NumPlots;

                List<GropsAssessment> assessments = new List<GropsAssessment>();
                // varDis becomes true only when crops carry at least two different varieties other
                // than the empty string. For crops "A", "", "A", nVari is "A" and varDis stays
                // false; for "A", "B", varDis is true.
                bool varDis = false;
                string nVari = "";

                foreach (Crop crop in this.Assesment.Crops)
                {
                    if (crop.Variety != "")
                    {
                        if (nVari == "")
                        {
                            nVari = crop.Variety;
                        }
                        else if (nVari != crop.Variety)
                        {
                            varDis = true;
                        }
                    }
                }

                // Maps a part-rated name to the first part-rated id seen for it, so every
                // combination sharing that name opens the same id in its select command.
                Dictionary<string, long> listComIncl = new Dictionary<string, long>();

                // Flattens crop, organism and combination into one list ordered by InternalOrder.
                // OrderBy is stable, so ties keep crop and then organism order.
                var combinations = (from crop in this.Assesment.Crops from organism in crop.Organisms from comb in organism.Combinations select new { crop, organism, comb }).OrderBy(x => x.comb.InternalOrder).ToList();

                foreach (var item in combinations)
                {
                    Crop crop = item.crop;
                    Organism organism = item.organism;
                    Combination comb = item.comb;

                    DataGrop data = new DataGrop
                    {
                        Organism = organism.OrganismType.Name
                    };

                    // A per-row variety is shown only when crops differ. Otherwise the shared
                    // variety goes into the group name below.
                    if (varDis)
                    {
                        data.Variety = crop.Variety;
                    }
                    else
                    {
                        data.Variety = "";
                    }

                    data.RatingType = comb.RatingType.Code;
                    data.Meethod = comb.EvalMethodType.Name;
                    data.Rated = comb.PartRated.PartRatedCode.Code;
                    data.PhotoType = comb.PartRated.PhotoType.Code;

                    // Because && binds tighter than ||, this tests whether either bound is
                    // non-empty. With GsFrom "12" and GsTo "31" the size is " 12-31", with a
                    // leading space. A "None" on either side gives "".
                    if (organism.GsFrom != null && organism.GsFrom != "" || organism.GsTo != null && organism.GsTo != "")
                    {
                        if (organism.GsFrom != "None" && organism.GsTo != "None")
                        {
                            data.Size = $" {organism.GsFrom}-{organism.GsTo}";
                        }
                        else
                        {
                            data.Size = "";
                        }
                    }
                    else
                    {
                        data.Size = "";
                    }

                    data.SampleSize = comb.Sample_size;
                    data.IdOrganism = organism.Id;
                    data.Indication = organism.OrganismType.Indication;
                    // A missing class defaults to "1".
                    data.Class = comb.Class ?? "1";





                    // Rows whose organism is "NNNNN" get no Gs text from this block.
                    if (data.Organism != "NNNNN")
                    {
                        // A null bound, or both bounds empty, gives the placeholder "GS__/__".
                        // Both "None" gives no text. Otherwise ".0" is removed from each bound, so
                        // "12.0" and "31.0" become "GS: 12 / 31".
                        if (organism.GsFrom == null || organism.GsTo == null || (organism.GsFrom == "" && organism.GsTo == ""))
                        {
                            data.Gs = "GS__/__";
                        }
                        else if (organism.GsFrom == "None" && organism.GsTo == "None")
                        {
                            data.Gs = "";
                        }
                        else
                        {
                            data.Gs = $"GS: {organism.GsFrom.Replace(".0", "")} / {organism.GsTo.Replace(".0", "")}";
                        }

                        // With the upload-off icon, the first locally stored GS change for this
                        // organism (crop id 0) replaces the text built above.
                        if (IconUpload == "ic_upload_off.png")
                        {
                            List<MiroLix.Models.GSChangesBD> change = await dataService.GetGSChange(this.Assesment.Id, 0, organism.Id);

                            if (change != null && change.Count > 0)
                            {
                                data.Gs = "GS: ";

                                // An empty start is shown as "_/". An empty end leaves the text as
                                // it is, for example "GS: 12/".
                                if (change[0].Gs_from != null && change[0].Gs_from != "")
                                {
                                    data.Gs += change[0].Gs_from + "/";
                                }
                                else
                                {
                                    data.Gs += "_/";
                                }

                                if (change[0].Gs_to != null && change[0].Gs_to != "")
                                {
                                    data.Gs += change[0].Gs_to;
                                }
                                else
                                {
                                    data.Gs = data.Gs ?? "";
                                }
                            }
                        }
                    }

                    // The command captures this iteration's organism and crop, so each row opens
                    // its own GS change.
                    data.ChangeGsOrganism = new Microsoft.Maui.Controls.Command(() =>
                    {
                        GoChangeGsOrganism(organism, crop.CropType.Name, crop.Variety);
                    });

                    // Selecting a combination is wired only for the assessment's own user, and
                    // only when the evaluation date is today or later. Otherwise SelectCombination
                    // is left unset.
                    var user = Microsoft.Maui.Storage.Preferences.Get("LastUserName", "");

                    if (this.Assesment.User == user)
                    {
                        if (this.Assesment.EvDate.Date >= DateTime.Now.Date)
                        {
                            // Uses the largest subsample count among this crop's combinations with
                            // the same part-rated name. Counts 5 and 10 for the same name give 10.
                            long nsamplesPlot = comb.Subsamples_number;

                            foreach (Organism org in crop.Organisms)
                            {
                                foreach (Combination combi in org.Combinations)
                                {
                                    if (comb.PartRated.Name == combi.PartRated.Name)
                                    {
                                        if (nsamplesPlot < combi.Subsamples_number)
                                        {
                                            nsamplesPlot = combi.Subsamples_number;
                                        }
                                    }
                                }
                            }

                            // Reuses the id stored for this part-rated name if an earlier
                            // combination already added it.
                            long idPr = comb.PartRated.Id;

                            if (listComIncl != null)
                            {
                                if (listComIncl.ContainsKey(comb.PartRated.Name))
                                {
                                    idPr = listComIncl[comb.PartRated.Name];
                                }
                                else
                                {
                                    listComIncl.Add(comb.PartRated.Name, idPr);
                                }
                            }

                            // The lambda reads data.DisplayData when the command runs, not when it
                            // is created.
                            data.SelectCombination = new Microsoft.Maui.Controls.Command(() =>
                            {
                                GoSelectCombination(data.DisplayData, this.Assesment.Id, idPr, comb.PartRated.Name, comb.PartRated.PartRatedCode.Code, comb.Id, nsamplesPlot, comb.RatingType.Code);
                            });
                        }
                    }

                    // bnExist stays true while no existing group has this crop's name. A new group
                    // is then created below.
                    bool bnExist = true;
                    foreach (GropsAssessment gr in assessments)
                    {
                        // A crop named "C" whose crops share variety "V" groups under "C/V". When
                        // varieties differ, the name is just "C".
                        string nameGroup = crop.CropType.Name;

                        if (!varDis && nVari != "")
                        {
                            nameGroup += "/" + nVari;
                        }
                        if (gr.name == nameGroup)
                        {
                            gr.Add(data);
                            bnExist = false;
                            break;
                        }
                    }

                    if (bnExist)
                    {
                        GropsAssessment gropAss = new GropsAssessment();
                        gropAss.Add(data);
                        gropAss.name = crop.CropType.Name;

                        if (!varDis && nVari != "")
                        {
                            gropAss.name += "/" + nVari;
                        }

                        // "__" stands for a missing crop GS bound until the crop's own values or a
                        // local change replace it.
                        gropAss.GsFrom = "__";

                        if (crop.GsFrom != null && crop.GsFrom != "")
                        {
                            gropAss.GsFrom = crop.GsFrom;
                        }

                        gropAss.GsTo = "__";
                        if (crop.GsTo != null && crop.GsTo != "")
                        {
                            gropAss.GsTo = crop.GsTo;
                        }

                        gropAss.IsSample = IsSampleImages;


                        // With the upload-off icon, the first local GS change for this crop
                        // (organism id 0) overrides the bounds. Missing parts fall back to "__",
                        // and IsSample is switched off.
                        if (IconUpload == "ic_upload_off.png")
                        {
                            List<MiroLix.Models.GSChangesBD> change = await dataService.GetGSChange(this.Assesment.Id, crop.Id, 0);

                            if (change != null && change.Count > 0)
                            {
                                if (change[0].Gs_from != null && change[0].Gs_from != "")
                                {
                                    gropAss.GsFrom = change[0].Gs_from;
                                }
                                else
                                {
                                    gropAss.GsFrom = "__";
                                }

                                if (change[0].Gs_to != null && change[0].Gs_to != "")
                                {
                                    gropAss.GsTo = change[0].Gs_to;
                                }
                                else
                                {
                                    gropAss.GsTo = "__";
                                }
                            }
                            gropAss.IsSample = false;
                        }

                        gropAss.IconAddOrgPre = _iconAddOrgPre;

                        // Both commands capture this iteration's crop. ChangeGsCrop also captures
                        // the new group so the change can be applied to it.
                        gropAss.GoAddOrg = new Microsoft.Maui.Controls.Command(() =>
                        {
                            goAddOrgRat(crop.CropType.Name, crop.Variety);
                        });

                        gropAss.ChangeGsCrop = new Microsoft.Maui.Controls.Command(() =>
                        {
                            goChangeGsCrop(gropAss, crop.Id);
                        });

                        assessments.Add(gropAss);
                    }

                    // exitG records whether this part-rated name already has a sample-count entry.
                    bool exitG = false;

                    if (assess.GroupsSamplesPLot != null)
                    { 
                        foreach (GropsSamplePlot gr in assess.GroupsSamplesPLot)
                        {
                            // An existing entry keeps the largest subsample count seen, so 5 then
                            // 8 gives 8. A matching idPartRate then replaces it with valuePR.
                            if (gr.PartRates == comb.PartRated.Name)
                            {
                                if (gr.SamplesPlot < comb.Subsamples_number)
                                {
                                    gr.SamplesPlot = comb.Subsamples_number;
                                }

                                if (idPartRate != 0)
                                {
                                    if (idPartRate == comb.PartRated.Id)
                                    {                                       
                                        gr.SamplesPlot = valuePR; 
                                    }
                                }

                                exitG = true;
                                break;
                            }
                        }
                    }

                    // Throws if the "UrlAPI" application resource is missing, which ends in the
                    // catch below. The connection check runs once per combination.
                    string url = Microsoft.Maui.Controls.Application.Current.Resources["UrlAPI"].ToString();

                    bool bChek = await apiService.CheckConnectionAsync(url);

                    if (!bChek)
                    {
                        // When offline, pending part-rate results stored locally replace
                        // SamplesPlot for every entry with the same IdPartRated.
                        List<MiroLix.Models.PartRatePen> partRatePens = await dataService.GetPartRatePen(this.Assesment.Id);

                        if (partRatePens != null && partRatePens.Count > 0)
                        {
                            foreach (MiroLix.Models.PartRatePen pen in partRatePens)
                            {
                                if (assess.GroupsSamplesPLot != null)
                                {
                                    foreach (GropsSamplePlot gr in assess.GroupsSamplesPLot)
                                    {
                                        if (gr.IdPartRated == pen.IdPartRated)
                                        {
                                            gr.SamplesPlot = pen.Resul;
                                        } 
                                    }
                                }
                            }
                        }
                    }

                    // The first combination of a part-rated name creates its entry. The override
                    // with valuePR is applied the same way as for an existing entry.
                    if (!exitG)
                    {
                        GropsSamplePlot gropsSamplePlot = new GropsSamplePlot
                        {
                            PartRates = comb.PartRated.Name,
                            SamplesPlot = comb.Subsamples_number
                        };

                        if (idPartRate != 0)
                        {
                            if (idPartRate == comb.PartRated.Id)
                            {
                                gropsSamplePlot.SamplesPlot = valuePR;
                            }
                        }

                        gropsSamplePlot.IdAssessment = this.Assesment.Id;
                        gropsSamplePlot.IdPartRated = comb.PartRated.Id;

                        // IdPartRated ends as the id of the last entry in Assesment.PartsRated
                        // with the same name, or stays the combination's own id if none match.
                        foreach (MiroLix.Models.PartRated partRated in this.Assesment.PartsRated)
                        {
                            if (partRated.Name == comb.PartRated.Name)
                            {
                                gropsSamplePlot.IdPartRated = partRated.Id;
                            }
                        }

                        if (assess.GroupsSamplesPLot == null)
                        {
                            assess.GroupsSamplesPLot = new List<GropsSamplePlot>();
                        }

                        assess.GroupsSamplesPLot.Add(gropsSamplePlot);                      
                    }
                }

                // Each sample-count entry adds 25 to the list height, so three entries give 75.
                if (assess.GroupsSamplesPLot != null)
                {
                    assess.HeightList = 25 * assess.GroupsSamplesPLot.Count;
                }
                else
                {
                    assess.HeightList = 0;
                }

                assess.gropsAssessments = assessments;

                assess.VisibleNotas = vNotas;
                assess.EnabledDate = eDate;
                assess.EnabledDateNote = !eDate;

                // Notes become editable and underlined only when eDate is true, the stored user
                // name equals the assessment's user, and the evaluation date is today or later.
                // Every other case leaves them read-only.
                if (eDate)
                {
                    var user = Microsoft.Maui.Storage.Preferences.Get("LastUserName", "");

                    if (this.Assesment.User == user)
                    {
                        if (this.Assesment.EvDate.Date >= DateTime.Now.Date)
                        {
                            assess.Uline = TextDecorations.Underline;
                            assess.EnabledNotes = true;
                            assess.NoteReadOnly = false;
                        }
                        else
                        {
                            assess.Uline = TextDecorations.None;
                            assess.EnabledNotes = false;
                            assess.NoteReadOnly = true;
                        }
                    }
                    else
                    {
                        assess.Uline = TextDecorations.None;
                        assess.EnabledNotes = false;
                        assess.NoteReadOnly = true;
                    }
                }
                else
                {
                    assess.Uline = TextDecorations.None;
                    assess.EnabledNotes = false;
                    assess.NoteReadOnly = true;
                }

                // Each command awaits its handler, so the handlers run asynchronously when the UI
                // invokes them.
                assess.NotesCommand = new Microsoft.Maui.Controls.Command(async () =>
                {
                    await GoNotesCommand();
                });

                assess.SaveNotesCommand = new Microsoft.Maui.Controls.Command(async () =>
                {
                    await GoSaveNotesCommand();
                });

                assess.SelectCode = new Microsoft.Maui.Controls.Command(async () =>
                {
                    await GoSelectCode();
                });

                assess.ShowMessage = new Microsoft.Maui.Controls.Command(async () =>
                {
                    await ShowMessageComm();
                });


                if (assess != null)
                {
                    // Stored values are filled in only outside the edit-combination popup, and
                    // only when at least one sample-count entry exists.
                    if (!isPopupEditCombination)
                    {
                        if (assess.GroupsSamplesPLot!=null && assess.GroupsSamplesPLot.Count > 0)
                        {

                            // Defaults to the first entry's count. The loop below replaces it when
                            // an entry matches the carousel's part rated.
                            this.numMaxSample = assess.GroupsSamplesPLot[0].SamplesPlot;

                            // The returned task is not awaited. With bMen left false the method
                            // reaches no await, so it runs to the end and sets DataCombination
                            // before the next line.
                            AddDataOrganimsComb(PRCarrusel);

                            if (this.DataCombination != null)
                            {
                                foreach (GropsSamplePlot gr in assess.GroupsSamplesPLot)
                                {
                                    // If several entries share the carousel's name, the last one
                                    // sets the count and the part-rated id.
                                    if (gr.PartRates == this.PRCarrusel)
                                    {
                                        this.numMaxSample = gr.SamplesPlot;
                                        this.partRatesId = gr.IdPartRated;
                                    }
                                }

                                for (int nGrupo = 0; nGrupo < assess.gropsAssessments.Count; nGrupo++)
                                {
                                    foreach (DataGrop groupAss in assess.gropsAssessments[nGrupo].dataGrop)
                                    {
                                        foreach (MiroLix.Models.EditCombination dataCom in this.DataCombination)
                                        {
                                            // A row matches a carousel combination when method,
                                            // organism, photo type, size, rated code and rating
                                            // type agree.
                                            if ((groupAss.Meethod == dataCom.Meethod) &&
                                                (groupAss.Organism == dataCom.Organism) &&
                                                (groupAss.PhotoType == dataCom.PhotoType))
                                            {
                                                // EditCombination.Size keeps "None" bounds, for
                                                // example " None-None", while the row's size is ""
                                                // for them, so any size containing "None" is
                                                // accepted.
                                                if ((groupAss.Size == dataCom.Size) || (dataCom.Size.Contains("None")))
                                                {
                                                    if ((groupAss.Rated == dataCom.Rated) &&
                                                        (groupAss.RatingType == dataCom.RatingType))
                                                    {
                                                        // Plot and sample default to the combination
                                                        // counters. Non-empty carousel texts are parsed
                                                        // instead, and a non-numeric text throws
                                                        // FormatException, which the catch below handles.
                                                        long nSample = NumSampCom;
                                                        long nPlot = numPlotCom;

                                                        if(SampleCarrusel!=null && SampleCarrusel !="")
                                                        {
                                                            nSample = isPopupEditCombination ? NumPlotCom : int.Parse(this.SampleCarrusel);
                                                        }

                                                        if (PlotCarrusel != null && PlotCarrusel != "")
                                                        {
                                                                if (isPopupEditCombination)
                                                            {
                                                                    nPlot = NumSampCom;
                                                                }
                                                          else
                                                            {
                                                                   nPlot = int.Parse(this.PlotCarrusel);
                                                            }
                                                        }
         

                                                        // When _samples is null, ValueComb is left
                                                        // untouched, not even set to "".
                                                        if (_samples != null)
                                                        {
                                                            // Looks for the in-memory sample at this plot,
                                                            // sample number and part-rated id.
                                                            var sample = _samples.Find(x => x.PlotNumber == nPlot &&
                                                                                        x.SampleNumber == nSample &&
                                                                                        x.PartRatedId == this.partRatesId);


                                                            if (groupAss.ValueComb == null)
                                                            {
                                                                groupAss.ValueComb = "";
                                                            }

                                                            if (sample != null)
                                                            {
                                                                // Numbers are parsed with a specific culture built
                                                                // from the current culture's name.
                                                                JsonSerializerSettings settings = new JsonSerializerSettings
                                                                {
                                                                    Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name)
                                                                };

                                                                // Rewrites the text ":.0" as ":0" before parsing, so
                                                                // "Value":.0 becomes "Value":0.
                                                                var comb = JsonConvert.DeserializeObject<MiroLix.Models.CombinationValue[]>
                                                                     (sample.Combinations.Replace(":.0", ":0"), settings);

                                                                // Every matching id overwrites ValueComb. A value
                                                                // flagged Missing is shown as ".", otherwise the
                                                                // value's string form is used.
                                                                foreach (MiroLix.Models.CombinationValue com in comb)
                                                                {
                                                                    if (dataCom.Id == com.Id)
                                                                    {
                                                                        // A row with no variety accepts any carousel
                                                                        // variety; otherwise the varieties must be equal.
                                                                        if ((groupAss.Variety == null) || (groupAss.Variety == dataCom.Variety))
                                                                        {
                                                                            if ((com.Missing.HasValue == false) || (com.Missing.Value == false))
                                                                            {
                                                                                groupAss.ValueComb = com.Value.ToString();
                                                                            }
                                                                            else
                                                                            {
                                                                                groupAss.ValueComb = ".";
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Falls back to locally stored combinations for the
                                                                // same plot, part-rated name and sample, skipping
                                                                // strings of three characters or fewer such as "[]".
                                                                // This query runs once for every matching
                                                                // row-and-combination pair.
                                                                var comb = (await dataService.GetCombinationBD(this.Assesment.Id))
                                                                                .Find(x => x.NumPlot == nPlot && x.PartRated == this.PRCarrusel && x.NumSample == nSample && x.Combination.Length > 3);

                                                                if (comb != null)
                                                                {
                                                                    JsonSerializerSettings settings = new JsonSerializerSettings
                                                                    {
                                                                        Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name)
                                                                    };

                                                                    var combv = JsonConvert.DeserializeObject<MiroLix.Models.CombinationValue[]>
                                                                        (comb.Combination.Replace(":.0", ":0"), settings);

                                                                    foreach (MiroLix.Models.CombinationValue com in combv)
                                                                    {
                                                                        if (dataCom.Id == com.Id)
                                                                        {
                                                                            if ((groupAss.Variety == null) || (groupAss.Variety == dataCom.Variety))
                                                                            {
                                                                                if ((com.Missing.HasValue == false) || (com.Missing.Value == false))
                                                                                {
                                                                                    groupAss.ValueComb = com.Value.ToString();
                                                                                }
                                                                                else
                                                                                {
                                                                                    groupAss.ValueComb = ".";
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
                                }
                            }
                        }
                    }
                }

                // This needs at least one group when the flag is set; with none, the indexer
                // throws into the catch below.
                if (this.PendingUpladComb)
                {
                    assess.gropsAssessments[0].ChangeComb = true;
                }

                // The model is published only after every step above has finished without an
                // exception.
                this.DateAssessment = assess;

                IsWaiting = false;
            }
            catch (Exception ex)
            {
                // The error is written to the console and reported to AppCenter Crashes, and the
                // method returns normally.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Sets image mode, titles and icons, optionally reloads the carousel, and then rebuilds
        /// the assessment model through AddDataOrganims.
        /// </summary>
        public async Task UpdateSettingAssessment(bool bAddDataCarrosuel)
        {
            // A stored "true" in any letter case selects sample images. Any other stored value
            // selects general views, and a missing key also selects sample images.
            if (Microsoft.Maui.Storage.Preferences.ContainsKey("SampleImages"))
            {
                string nameIma = Microsoft.Maui.Storage.Preferences.Get("SampleImages", "");
                nameIma = nameIma.ToUpper();


                if (Microsoft.Maui.Storage.Preferences.Get("SampleImages", "").ToUpper() == "TRUE")
                {
                    IsGeneralImage = false;
                }
                else
                {
                    IsGeneralImage = true;
                    IsSampleImages = false;
                }
            }
            else
            {
                IsGeneralImage = false;
            }

            // Reads the field isGeneralImage, not the property, to make sample mode the opposite
            // of general mode.
            this.IsSampleImages = !isGeneralImage;


            if (this.IsSampleImages)
            {
                this.TxtChangeSamGen = "Change to General Views";
            }
            else
            {
                this.TxtChangeSamGen = "Change to Sample images";
            }

            // In general-view mode the camera icon is shown only when the evaluation date is today
            // or later.
            if (IsGeneralImage)
            {
                if (this.Assesment.EvDate.Date < DateTime.Now.Date)
                {
                    this.IconCombination = "";
                }
                else
                {
                    this.IconCombination = "ic_videocam.png";
                }

                this.TxtTitle = "General Views";
            }
            else
            {
                this.IconCombination = "ic_list_alt.png";
                this.TxtTitle = "Samples";
            }

            // The carousel is reloaded before the organism data is rebuilt.
            if (bAddDataCarrosuel)
            {
                await AddDataCarosuel();
            }

            var user = Microsoft.Maui.Storage.Preferences.Get("LastUserName", "");

            string nameCode = this.Assesment.EvNumber;

            bool bEditDate = true;

            // The date stays editable unless the evaluation is more than four days old. On the
            // 10th, an evaluation on the 6th stays editable and one on the 5th does not.
            if (this.Assesment.EvDate.Date < DateTime.Now.Date.AddDays(-4))
            {
                bEditDate = false;
            }

            // No part-rated override is passed, so sample counts come only from the combinations
            // and any pending local values.
            await AddDataOrganims(false, bEditDate, nameCode, 0, 0);

            // This runs after the rebuild, so AddDataOrganims still saw the previous IconUpload.
            // With no parts rated, the combination and upload icons are cleared.
            if (this.Assesment.PartsRated == null || this.Assesment.PartsRated.Count() < 1)
            {
                this.IconCombination = "";
                this.IconCamara = "ic_fullscreen.png";
                this.IconUpload = "";
            }
        }

        /// <summary>
        /// Fills DataCombination with one carousel entry per combination whose part-rated name
        /// equals namePR, ordered by combination id, and stores namePR in SuuPR. When bMen is true
        /// and any organism is "NNNNN", an alert is shown after the list is set. Exceptions are
        /// logged and reported, leaving DataCombination as it was.
        /// </summary>
        public async Task AddDataOrganimsComb(string namePR, bool bMen = false)
        {
            try
            {
                this.SuuPR = namePR;
                List<MiroLix.Models.EditCombination> comCarr = new List<MiroLix.Models.EditCombination>();

                bool bOrg = false;
                bool varDis = false;
                string nVari = "";

                // Uses the same rule as AddDataOrganims: a per-row variety only when at least two
                // different varieties other than "" exist.
                foreach (Crop crop in this.Assesment.Crops)
                {
                    if (crop.Variety != "")
                    {
                        if (nVari == "")
                        {
                            nVari = crop.Variety;
                        }
                        else if (nVari != crop.Variety)
                        {
                            varDis = true;
                        }
                    }
                }

                foreach (Crop crop in this.Assesment.Crops)
                {
                    foreach (Organism organism in crop.Organisms)
                    {
                        foreach (Combination combination in organism.Combinations)
                        {
                            MiroLix.Models.EditCombination dataCom = new MiroLix.Models.EditCombination();

                            dataCom.Id = combination.Id;

                            // An organism name containing "NNNNN" shows the crop name in the Crop
                            // label and sets bOrg for the alert.
                            if (organism.OrganismType.Name.Contains("NNNNN"))
                            {
                                bOrg = true;
                                dataCom.Crop = crop.CropType.Name;
                                dataCom.Size = "";
                            }
                            else
                            {
                                dataCom.Crop = organism.OrganismType.Name;

                                // The label gets the GS range only when a bound is present and
                                // neither is "None". An organism "X" with bounds "12" and "31"
                                // reads "X 12-31".
                                if (!string.IsNullOrEmpty(organism.GsFrom) || !string.IsNullOrEmpty(organism.GsTo))
                                {
                                    if (organism.GsFrom != "None" && organism.GsTo != "None")
                                    {
                                        dataCom.Crop += " " + organism.GsFrom + "-" + organism.GsTo;
                                    }
                                }
                            }

                            if (varDis)
                            {
                                dataCom.Variety = crop.Variety;
                            }
                            else
                            {
                                dataCom.Variety = "";
                            }

                            dataCom.Organism = organism.OrganismType.Name;
                            // This overwrites the size set above for every organism and keeps
                            // "None" bounds, so such sizes contain "None".
                            dataCom.Size = !string.IsNullOrEmpty(organism.GsFrom) || !string.IsNullOrEmpty(organism.GsTo) ? " " + organism.GsFrom + "-" + organism.GsTo : "";
                            dataCom.RatingType = combination.RatingType.Code;
                            dataCom.Meethod = combination.EvalMethodType.Name;
                            dataCom.Class = combination.Class ?? "1";
                            dataCom.Rated = combination.PartRated.PartRatedCode.Code;
                            dataCom.PhotoType = combination.PartRated.PhotoType.Code;
                            dataCom.Name = combination.PartRated.Name;
                            // Editing is disabled while uploading and for any evaluation dated
                            // before today.
                            dataCom.IsEnab = !IsUpload;

                            if (this.Assesment.EvDate.Date < DateTime.Now.Date)
                            {
                                dataCom.IsEnab = false;
                            }

                            dataCom.Use = "";
                            // Only the first character of Use is kept, and a null Use is shown as
                            // "?". An empty Use makes Substring throw into the catch below.
                            if (combination.Use != null)
                            {
                                dataCom.Use = combination.Use.Substring(0, 1);
                            }
                            else
                            {
                                dataCom.Use = "?";
                            }

                            // Entries are built for every combination but kept only for the
                            // requested part-rated name.
                            if (combination.PartRated.Name == namePR)
                            {
                                comCarr.Add(dataCom);
                            }
                        }
                    }
                }

                this.DataCombination = comCarr.OrderBy(c => c.Id).ToList();
                // bOrg is set by any "NNNNN" organism in any crop, even one outside namePR.
                if (bOrg && bMen)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Alert", "Only for visualization purpose: Organism NNNNN has been replaced by Crop", "Accept");
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Requests the organism indication list from the REST client and returns it. On any
        /// exception it shows an alert, logs the error and returns null.
        /// </summary>
        private async Task<List<MiroLix.Models.Indications>> LoadOrganismIndicationFromAPI()
        {
            try
            {
                string reqUrl = "/info/organism_indications/";

                // A null Entity passes the cast below, and reading Indications on it then throws,
                // which ends in the catch path.
                var response = (await _restClientService.GetAsync<MiroLix.Models.OrganismIndicationResponse>(reqUrl)).Entity;

                var responseM = new MiroLix.Models.Response
                {
                    IsSuccess = true,
                    Result = response
                };

                if (!responseM.IsSuccess)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", responseM.Message, "Accept");
                    return null;
                }

                var lstIndication = ((MiroLix.Models.OrganismIndicationResponse)responseM.Result).Indications;

                return lstIndication;
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error read indication", "Try again later", "Accept");
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Requests the organism codes for the current IdIndication and IdCrop. With 3 and 7 the
        /// request is "/info/organism_codes/?indication=3&amp;crop=7". It returns null when the
        /// list is absent or any exception occurs, after showing an alert.
        /// </summary>
        private async Task<List<MiroLix.Models.OrganismValue>> LoadOrganismFromAPI()
        {
            try
            {
                string reqUrl = "/info/organism_codes/";

                reqUrl = $"{reqUrl}?indication={this.IdIndication.ToString()}&crop={this.IdCrop.ToString()}";

                var response = (await _restClientService.GetAsync<MiroLix.Models.OrganismResponse>(reqUrl)).Entity;

                var responseM = new MiroLix.Models.Response
                {
                    IsSuccess = true,
                    Result = response
                };

                if (!responseM.IsSuccess)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", responseM.Message, "Accept");
                    return null;
                }

                var responseOrg = (MiroLix.Models.OrganismResponse)responseM.Result;

                // A response without Organism_Codes yields null rather than an empty list.
                if (responseOrg.Organism_Codes != null)
                {
                    return responseOrg.Organism_Codes;
                }

                return null;

            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error read indication", "Try again later", "Accept");
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }
        }

        /// <summary>
        /// Requests the organism types for the current IdOrganismoCode through the "organism_code"
        /// query parameter, for example "/info/organism_types/?organism_code=5". On any exception
        /// it shows an alert, logs the error and returns null.
        /// </summary>
        private async Task<List<MiroLix.Models.OrganismTypeValue>> LoadOrganismTypeFromAPI()
        {
            try
            {
                string reqUrl = "/info/organism_types/";

                reqUrl = $"{reqUrl}?organism_code={this.IdOrganismoCode.ToString()}";

                var response = (await _restClientService.GetAsync<MiroLix.Models.OrganismTypeResponse>(reqUrl)).Entity;

                var responseM = new MiroLix.Models.Response
                {
                    IsSuccess = true,
                    Result = response
                };

                if (!responseM.IsSuccess)
                {
                    await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error", responseM.Message, "Accept");
                    return null;
                }

                var lstOrgT = ((MiroLix.Models.OrganismTypeResponse)responseM.Result).Organisms;

                return lstOrgT;
            }
            catch (Exception ex)
            {
                await Microsoft.Maui.Controls.Application.Current.MainPage.DisplayAlert("Error read orgnisms type", "Try again later", "Accept");
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                return null;
            }

        }

    }
}
