/*
 * Adds one predefined evaluation combination, chosen by index from a PredefinedEvaluations list,
 * to the current assessment, either through the server API or as a local record when the API is
 * unreachable. Online, it posts the combination to the add/combination endpoint twice: first with
 * confirmation false so the server can say whether it already exists or how it would be used,
 * then, after the user agrees, with confirmation true, and finally reloads the assessment and
 * calls TryPopAsyncMopupService. Offline, it fills a PredefinedEvaluationBD from the combination
 * and the view-model selections, asks for a sample size when the combination has none, and inserts
 * the record when AddPredefiedAssessment returns true. Both paths read shared view-model state
 * such as IdCrop, IdOrganismoCode, IdOganismType, ValueGsFrom and ValueGsto. Any exception ends in
 * a generic alert and a crash report.
 */
using System.ComponentModel;
using System.Net.Http;
using System.Net.Http.Headers;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Models;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.AppCenter.Crashes;
using Mopups.Interfaces;
using Mopups.Services;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using File = System.IO.File;
using Console = System.Console;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    #region Method   

    /// <summary>
    /// Every step reads evaluation.Predefined_Combintaions[ind], so an index outside the list
    /// throws and is handled by the catch at the end. The user sees results only through alerts and
    /// popups, and the method returns early on any cancel, validation failure or server error.
    /// </summary>
    private async Task AddEvalutanions(PredefinedEvaluations evaluation,int ind)
    {
        try
        {
            // The base URL comes from the app resource dictionary. If the key is missing, the
            // lookup throws, and the catch turns that into the generic error alert.
            string url = Application.Current.Resources["UrlAPI"].ToString();

            var connection = false;
            // This reachability check decides the whole route. When it is true, every path in the
            // block below ends in a return, so the code after the block only runs offline.
            connection = await apiService.CheckConnectionAsync(url);
            if (connection)
            {
                string pref = Application.Current.Resources["PrefAPI"].ToString();
                // formData carries the first, unconfirmed request. formData2 is filled only after
                // the user accepts the server's answer.
                var formData = new MultipartFormDataContent();
                var formData2 = new MultipartFormDataContent();
                // The same crop content object is added to both forms, and so are the eval method,
                // rating type, part rated and photo type contents created below. None of them is
                // recreated for the second form.
                HttpContent cropContent = new StringContent(IdCrop.ToString());
                formData.Add(cropContent, "crop");
                // Without a predefined organism type, the organism comes from the view-model
                // selection. organism_code is always sent, and organism_type is added only when
                // IdIndication is 1 and a type id is set. The confirmed request instead sends
                // exactly one of these two fields.
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    formData.Add(new StringContent(IdOrganismoCode.ToString()), "organism_code");
                    if (IdIndication == 1 && IdOganismType != 0)
                    {
                        formData.Add(new StringContent(IdOganismType.ToString()), "organism_type");
                    }
                }
                else
                {
                    formData.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Organism_type.Id.ToString()),
                        "organism_type");
                }

                // Each id is read through nested objects on the combination, so a null
                // Eval_method_type, Rating_type or Part_rated throws here and reaches the catch.
                HttpContent evalMethodContent =
                    new StringContent(evaluation.Predefined_Combintaions[ind].Eval_method_type.Id.ToString());
                formData.Add(evalMethodContent, "eval_method");
                HttpContent ratingTypeContent =
                    new StringContent(evaluation.Predefined_Combintaions[ind].Rating_type.Id.ToString());
                formData.Add(ratingTypeContent, "rating_type");
                HttpContent partRateContent =
                    new StringContent(evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Id.ToString());
                formData.Add(partRateContent, "part_rated_code");
                HttpContent photoTypesContent =
                    new StringContent(evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Id.ToString());
                formData.Add(photoTypesContent, "photo_type");

                // A class of 0 is rejected before any request is sent, and the user is asked to
                // update the predefined evaluations first.
                if (evaluation.Predefined_Combintaions[ind].Sample_class == 0)
                {
                    await Application.Current.MainPage.DisplayAlert("Incorrect Class value",
                        "You have to update predefined Evaluations before adding a new one", "Accept");
                    return;
                }
                formData.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Sample_class.ToString()),
                    "sample_class");

                // On this path sSize is sent as text: either exactly as typed, or the stored
                // number converted with ToString. It is never parsed.
                var sSize = "";
                // The prompt label is the organism name, then an optional Gs range, then the
                // rating code, method, class, photo type and part code, separated by slashes.
                // Example: type 'Weed' with GsFromCode '10' and GsToCode '20' gives 'Weed
                // 10-20/RC/M/3/PT/PC'. With only GsToCode set, the range part is ' 20'.
                if (evaluation.Predefined_Combintaions[ind].Sample_size == null)
                {
                    var ValueGs = "";
                    var organismName = "";
                    if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                    {
                        organismName = _nameOrgaSel;
                        if (ValueGsFrom != "" && ValueGsto != "")
                        {
                            ValueGs = " " + ValueGsFrom + "-" + ValueGsto;
                        }
                    }
                    else
                    {
                        if (evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode != null
                            && evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode.Length > 0)
                        {
                            ValueGs = " " + evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode;
                        }

                        if (evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode != null
                            && evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode.Length > 0)
                        {
                            if (ValueGs != "")
                            {
                                ValueGs += "-";
                            }
                            else
                            {
                                ValueGs += " ";
                            }

                            ValueGs += evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode;
                        }

                        organismName = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                    }
                    ValueGs += "/";
                    var nameCombination = organismName + ValueGs +
                                          evaluation.Predefined_Combintaions[ind].Rating_type.Code + "/"
                                          + evaluation.Predefined_Combintaions[ind].Eval_method_type.Name + "/"
                                          + evaluation.Predefined_Combintaions[ind].Sample_class + "/"
                                          + evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Name + "/"
                                          + evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Code;
                    // The prompt repeats while the user submits an empty string. Cancel returns
                    // null, which abandons the add before anything is sent.
                    do
                    {
                        sSize = await Application.Current.MainPage.DisplayPromptAsync(
                            title: "Sample size value required",
                            message: "The combination " + nameCombination + " needs a sample size:", accept: "Ok",
                            cancel: "Cancel",
                            maxLength: 6, keyboard: Keyboard.Numeric,
                            placeholder: "Enter the sample size here");
                        if (sSize == null)
                        {
                            return;
                        }
                    } while (sSize == "");
                }
                else
                {
                    sSize = evaluation.Predefined_Combintaions[ind].Sample_size.ToString();
                }

                formData.Add(new StringContent(sSize), "sample_size");
                formData.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Subsamples_number.ToString()),
                    "subsamples_number");
                // The first request is marked confirmation false. The success and use fields of
                // the reply decide what happens next.
                formData.Add(new StringContent("false"), "confirmation");

                // Cookies come from the container returned by MainViewModel.GetInstance(), so
                // cookies held there go with both requests. Redirects are not followed, so a
                // redirect reply comes back as the response itself.
                var handler = new HttpClientHandler { UseCookies = true };
                handler.CookieContainer = MainViewModel.GetInstance().cookies;
                handler.AllowAutoRedirect = false;

                // The prefix and the endpoint path are passed to ApiService.GetListAsync
                // separately. Further down, the reply's Result is cast to ResponseAddCombination.
                Response response = await ApiService.GetListAsync<ResponseAddCombination>(url, pref,
                    "/add/combination/", formData, handler);
                if (!response.IsSuccess)
                {
                    // This validation message triggers a check on whether the assessment still
                    // exists. A null from GetAssessment means it is gone, and the user is told
                    // uploads cannot proceed. If the assessment is found, the generic alert below
                    // shows the server message instead.
                    if (response.Message.Contains(
                            "Select a valid choice. That choice is not one of the available choices"))
                    {
                        if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
                        {
                            await Application.Current.MainPage.DisplayAlert(
                                "Assessment doesn't exist in the server database",
                                "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded",
                                "Accept");
                            return;
                        }
                    }

                    // Any other failure of the first request shows the server message and returns
                    // without popping the popup.
                    await Application.Current.MainPage.DisplayAlert("Error", response.Message, "Accept");
                    return;
                }

                // combinationName repeats the label logic above for the duplicate and confirmation
                // alerts, but applies a different slash rule.
                var gsText = "";
                var organismText = "";
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    organismText = _nameOrgaSel;
                    if (ValueGsFrom != "" && ValueGsto != "")
                    {
                        gsText = " " + ValueGsFrom + "-" + ValueGsto;
                    }
                }
                else
                {
                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode != null
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode.Length > 0)
                    {
                        gsText = " " + evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode;
                    }

                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode != null
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode.Length > 0)
                    {
                        if (gsText != "")
                        {
                            gsText += "-";
                        }
                        else
                        {
                            gsText += " ";
                        }

                        gsText += evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode;
                    }

                    organismText = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                }

                // With a predefined type, gsText gets a slash here and another on the next line,
                // and the range is dropped if the type name already contains both codes. So name
                // 'Weed 10-20' and name 'Weed', each with codes 10 and 20, both give 'Weed
                // 10-20//RC/...'. Without a type, only one slash is added.
                if (evaluation.Predefined_Combintaions[ind].Organism_type != null)
                {
                    if (organismText.Contains(evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode)
                        && organismText.Contains(evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode))
                    {
                        gsText = "/";
                    }
                    else
                    {
                        gsText += "/";
                    }
                }
                gsText += "/";
                var combinationName = organismText + gsText
                                      + evaluation.Predefined_Combintaions[ind].Rating_type.Code + "/"
                                      + evaluation.Predefined_Combintaions[ind].Eval_method_type.Name + "/"
                                      + evaluation.Predefined_Combintaions[ind].Sample_class + "/"
                                      + evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Name + "/"
                                      + evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Code;

                var result = (ResponseAddCombination)response.Result;
                // A successful first reply ends the method at once, with no confirmation request,
                // alert or reload.
                if (result.success)
                {
                    return;
                }

                // use 0 means the combination is reported as already present in the assessment, so
                // nothing more is sent.
                if (result.use == 0)
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Combination exists",
                        "Combination: " + combinationName + " already exist in the Assessment, so it cannot be added again.",
                        "Accept");
                    return;
                }

                // use 1 shows TRAINNING in the prompt. Any value other than 0 or 1 falls back to
                // ASSESSMENT.
                var combinationType = "ASSESSMENT";
                if (result.use == 1)
                {
                    combinationType = "TRAINNING";
                }

                // Answering No stops here. The second request is only sent after the user
                // explicitly agrees.
                if (!await PageExtensions.CustomDisplayAlert(Application.Current.MainPage,
                        "The following combination will be addedd for " + combinationType,
                        combinationName + ". Do you want to continue?", "Yes", "No"))
                {
                    return;
                }

                formData2.Add(cropContent, "crop");
                // Unlike the first request, exactly one organism field is sent when no predefined
                // type exists: organism_type if IdOganismType is positive, otherwise
                // organism_code.
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    if (IdOganismType > 0)
                    {
                        formData2.Add(new StringContent(IdOganismType.ToString()), "organism_type");
                    }
                    else
                    {
                        formData2.Add(new StringContent(IdOrganismoCode.ToString()), "organism_code");
                    }
                }
                else
                {
                    formData2.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Organism_type.Id.ToString()),
                        "organism_type");
                }
                formData2.Add(evalMethodContent, "eval_method");
                formData2.Add(ratingTypeContent, "rating_type");
                formData2.Add(partRateContent, "part_rated_code");
                formData2.Add(photoTypesContent, "photo_type");
                // gs_from and gs_to come from the view-model values and are sent only when
                // non-empty. The first request never includes them.
                if (ValueGsFrom != null && ValueGsFrom != "")
                {
                    formData2.Add(new StringContent(ValueGsFrom.ToString()), "gs_from");
                }
                if (ValueGsto != null && ValueGsto != "")
                {
                    formData2.Add(new StringContent(ValueGsto.ToString()), "gs_to");
                }
                formData2.Add(new StringContent(sSize), "sample_size");
                formData2.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Sample_class.ToString()),
                    "sample_class");
                formData2.Add(new StringContent(evaluation.Predefined_Combintaions[ind].Subsamples_number.ToString()),
                    "subsamples_number");
                // confirmation true marks this as the accepted request. It reuses the sample size
                // already collected, so the user is not prompted again.
                formData2.Add(new StringContent("true"), "confirmation");

                Response confirmResponse = await ApiService.GetListAsync<ResponseAddCombination>(url, pref,
                    "/add/combination/", formData2, handler);
                // Any failure of the confirmed request triggers the assessment existence check,
                // not only the invalid-choice message. The popup is popped only on the generic
                // error path.
                if (!confirmResponse.IsSuccess)
                {
                    if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
                    {
                        await PageExtensions.CustomDisplayAlert(Application.Current.MainPage,
                            "Assessment doesn't exist in the server database",
                            "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded",
                            "Accept");
                        return;
                    }

                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Error",
                        confirmResponse.Message, "Accept");
                    await TryPopAsyncMopupService();
                    return;
                }

                await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Added the combintation",
                    "The combination has been added successfully", "Accept");
                // On success, UpdateAssessment runs for this trial and assessment, then
                // EditAssessmentViewModelNew rebuilds the view model. After that the add-organism
                // flag is cleared and the popup is popped.
                await UpdateAssessment(trial.Id, Assesment.Id);
                await EditAssessmentViewModelNew(Assesment, trial);
                isPopupAddOrganism = false;
                await TryPopAsyncMopupService();
                return;
            }

            // The offline record id comes from the local clock as day, hour, minute, second and
            // tenth of a second. For example, the 9th at 14:30:15.7 gives '091430157', parsed to
            // 91430157. The largest possible value, 312359599, fits in an int.
            PredefinedEvaluationBD newPredefinedEval = new PredefinedEvaluationBD
            {
                Id = int.Parse(DateTime.Now.ToString("ddHHmmssf")),
                AssessmentId = (long)this.Assesment.Id,
                TrailId = (long)trial.Id,
                CropId = IdCrop,
                NameCrop = NameCrop
            };
            // When IdIndication is 1, the organism comes from the view-model selection if the
            // combination has no type, and otherwise from the combination's own type.
            if (IdIndication == 1)
            {
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    if (OrganismTypeValueSel != null)
                    {
                        // The selected organism type is copied into the combination itself. This
                        // changes the evaluation passed in, and later field and label code sees
                        // this type.
                        evaluation.Predefined_Combintaions[ind].Organism_type = new PredefinedOrganismType();
                        evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode = OrganismTypeValueSel.Gs_from_code;
                        evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode = OrganismTypeValueSel.Gs_to_code;
                        evaluation.Predefined_Combintaions[ind].Organism_type.Id = OrganismTypeValueSel.Id;
                        evaluation.Predefined_Combintaions[ind].Organism_type.Name = OrganismTypeValueSel.Name;
                    }
                    newPredefinedEval.OrganismId = this.IdOganismType;
                    newPredefinedEval.Organism = this.NameOrganismoType;
                    newPredefinedEval.OrganisCode = IdOrganismoCode;
                }
                else
                {
                    newPredefinedEval.OrganismId = evaluation.Predefined_Combintaions[ind].Organism_type.Id;
                    newPredefinedEval.Organism = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                    newPredefinedEval.GsFrom = evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode;
                    newPredefinedEval.GsTo = evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode;
                    newPredefinedEval.Organism_type = evaluation.Predefined_Combintaions[ind].Organism_type.Id;
                }
            }
            else if (!connection && Preferences.ContainsKey(key: "InsecticidesOrganismCode"))
            {
                // OrgaList stays empty, and no organism code is set, when NameIndication matches
                // none of the three names or the cached JSON deserializes to null.
                var OrgaList = new List<OrganismValue>();
                if(NameIndication == "INSECTICIDES")
                {
                    OrganismResponse? Orga = Newtonsoft.Json.JsonConvert.DeserializeObject<OrganismResponse>(
                        Preferences.Get(key: "InsecticidesOrganismCode", defaultValue: ""));
                    if (Orga != null)
                    {
                        OrgaList = Orga.Organism_Codes;
                    }
                }
                else if (NameIndication == "HERBICIDES")
                {
                    OrganismResponse? Orga = Newtonsoft.Json.JsonConvert.DeserializeObject<OrganismResponse>(
                        Preferences.Get(key: "HevicidesOrganismCode", defaultValue: ""));
                    if (Orga != null)
                    {
                        OrgaList = Orga.Organism_Codes;
                    }
                }
                else if (NameIndication == "FUNGICIDES")
                {
                    OrganismResponse? Orga = Newtonsoft.Json.JsonConvert.DeserializeObject<OrganismResponse>(
                        Preferences.Get(key: "FungicidesOrganismCode", defaultValue: ""));
                    if (Orga != null)
                    {
                        OrgaList = Orga.Organism_Codes;
                    }
                }

                // Organism_Codes may itself be null, hence this check. The first entry whose code
                // plus ' - ' plus scientific name equals NameOrganismo wins: code 'AB' with name
                // 'Cd ef' matches only 'AB - Cd ef'.
                if (OrgaList != null)
                {
                    foreach (var organism_code in OrgaList)
                    {
                        if (organism_code.code + " - " + organism_code.Scientific_name == NameOrganismo)
                        {
                            newPredefinedEval.OrganisCode = organism_code.Id;
                            newPredefinedEval.Organism = organism_code.code;
                            newPredefinedEval.GsFrom = ValueGsFrom;
                            newPredefinedEval.GsTo = ValueGsto;
                            break;
                        }
                    }
                }
                
            }

            // A non-empty ValueGsFrom overwrites the combination's range codes, creating an
            // organism type if none exists. ValueGsto is copied alongside it.
            if (ValueGsFrom != null && ValueGsFrom!="")
            {
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    evaluation.Predefined_Combintaions[ind].Organism_type = new PredefinedOrganismType();
                }
                evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode = ValueGsFrom.ToString();
                evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode = ValueGsto.ToString();
            }

            // These ids and the display fields further down are copied from the combination
            // whichever organism branch was taken.
            newPredefinedEval.EvalMethodId = evaluation.Predefined_Combintaions[ind].Eval_method_type.Id;
            newPredefinedEval.RatinTypeId = evaluation.Predefined_Combintaions[ind].Rating_type.Id;
            newPredefinedEval.PhotoTypeId = evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Id;
            // These lines fill organism fields still at 0 or null from the combination's type. The
            // Name check that follows then overwrites Organism whenever the type has a non-null
            // name, even a code set from the offline cache.
            if (evaluation.Predefined_Combintaions[ind].Organism_type != null)
            {
                if (newPredefinedEval.OrganismId == 0)
                {
                    newPredefinedEval.OrganismId = evaluation.Predefined_Combintaions[ind].Organism_type.Id;
                }
                if (newPredefinedEval.Organism == null)
                {
                    newPredefinedEval.Organism = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                }
                if (evaluation.Predefined_Combintaions[ind].Organism_type != null
                    && evaluation.Predefined_Combintaions[ind].Organism_type.Name != null)
                {
                    newPredefinedEval.Organism = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                }
                if (newPredefinedEval.Organism_type == 0)
                {
                    newPredefinedEval.Organism_type = evaluation.Predefined_Combintaions[ind].Organism_type.Id;
                }
            }

            var newValue = "";
            // This is the same prompt as on the online path, except that the label falls back to
            // newPredefinedEval.Organism when the type has no name. Cancel returns before anything
            // is saved, but changes already made to the combination above remain.
            if (evaluation.Predefined_Combintaions[ind].Sample_size == null)
            {
                var ValueGs="";
                var organismName="";
                if (evaluation.Predefined_Combintaions[ind].Organism_type == null)
                {
                    organismName = _nameOrgaSel;
                    if (ValueGsFrom != "" && ValueGsto != "")
                    {
                        ValueGs = " " + ValueGsFrom + "-" + ValueGsto;
                    }
                }
                else
                {
                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode != null 
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode.Length>0)
                    {
                        ValueGs = " " + evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode;
                    }

                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode != null 
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode.Length > 0)
                    {
                        if ( ValueGs != "" )
                        {
                            ValueGs += "-";
                        }
                        else
                        {
                            ValueGs += " ";
                        }

                        ValueGs += evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode;
                    }

                    if (evaluation.Predefined_Combintaions[ind].Organism_type.Name != null)
                    {
                        organismName = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                    }
                    else
                    {
                        organismName = newPredefinedEval.Organism;
                    }
                    
                }
                ValueGs += "/";
                var nameCombination = organismName+ValueGs +
                                      evaluation.Predefined_Combintaions[ind].Rating_type.Code+"/"
                                      + evaluation.Predefined_Combintaions[ind].Eval_method_type.Name+"/"
                                      +evaluation.Predefined_Combintaions[ind].Sample_class+"/"
                                      +evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Name+"/"
                                      +evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Code;
                do
                {
                    newValue = await Application.Current.MainPage.DisplayPromptAsync(
                        title: "Sample size value required",
                        message: "The combination " + nameCombination + " needs a sample size:", accept: "Ok",
                        cancel: "Cancel",
                        maxLength: 6, keyboard: Keyboard.Numeric,
                        placeholder: "Enter the sample size here");
                    if (newValue == null)
                    {
                        return;
                    }
                } while (newValue == "");

                // long.Parse throws on text that is not a whole number, such as '1.5', and the
                // catch then shows the generic error alert.
                newPredefinedEval.SampleSize = long.Parse(newValue);
            }
            else
            {
                newPredefinedEval.SampleSize = (long)evaluation.Predefined_Combintaions[ind].Sample_size;
            }

            newPredefinedEval.SubsampleNumber = evaluation.Predefined_Combintaions[ind].Subsamples_number;
            newPredefinedEval.PartRatedId = evaluation.Predefined_Combintaions[ind].Part_rated.Id;
            newPredefinedEval.PartRatedCodeId = evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Id;
            newPredefinedEval.RatingType = evaluation.Predefined_Combintaions[ind].Rating_type.Code;
            newPredefinedEval.Meethod = evaluation.Predefined_Combintaions[ind].Eval_method_type.Name;
            newPredefinedEval.Class = evaluation.Predefined_Combintaions[ind].Sample_class.ToString();
            newPredefinedEval.Rated = evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Code;
            newPredefinedEval.PhotoType = evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Name;
            newPredefinedEval.Name = evaluation.Predefined_Combintaions[ind].Part_rated.Name;

            // Only a true result from AddPredefiedAssessment writes the record through dataService
            // and reports it as saved offline. A false result is treated as an existing
            // combination.
            bool exitComb= AddPredefiedAssessment(newPredefinedEval);

            if (exitComb)
            {
                await dataService.Insert(newPredefinedEval);
            }
            // The alert name is built only from the combination's type and leaves out the sample
            // class. For example, type 'Weed' with codes 10 and 20 gives 'Weed 10-20/RC/M/PT/PC'.
            var name2 = "";
            
            if (evaluation.Predefined_Combintaions[ind].Organism_type != null)
            {
                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode != null
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode.Length>0)
                    {
                        name2 = " " + evaluation.Predefined_Combintaions[ind].Organism_type.GsFromCode;
                    }

                    if (evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode != null 
                        && evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode.Length > 0)
                    {
                        if (name2 != "")
                        {
                            name2 += "-";
                        }
                        else
                        {
                            name2 += " ";
                        }

                        name2 += evaluation.Predefined_Combintaions[ind].Organism_type.GsToCode;
                    }
            }
            name2 += "/";
            var name3 = "";
            if (evaluation.Predefined_Combintaions[ind].Organism_type != null)
            {
                if (evaluation.Predefined_Combintaions[ind].Organism_type.Name != null
                    && evaluation.Predefined_Combintaions[ind].Organism_type.Name.Length > 0)
                {
                    name3 = evaluation.Predefined_Combintaions[ind].Organism_type.Name;
                }
                else
                {
                    name3 = newPredefinedEval.Organism;
                }
            }
            // This falls back to the record's Organism when the type has no usable name or there
            // is no type at all.
            if (name3 == null  || name3=="")
            {
                name3 = newPredefinedEval.Organism;
            }
            var name = name3
                       + name2
                       + evaluation.Predefined_Combintaions[ind].Rating_type.Code+ "/"
                       + evaluation.Predefined_Combintaions[ind].Eval_method_type.Name+ "/"
                       + evaluation.Predefined_Combintaions[ind].Part_rated.PhotoType.Name+ "/"
                       + evaluation.Predefined_Combintaions[ind].Part_rated.PartRatedCode.Code;
            if (exitComb)
            {
                await PageExtensions.CustomDisplayAlert(Application.Current.MainPage,
                    "App is working offline", "New combination " + name + " has not been saved in the SelraVan Server",
                    "Accept");
            }
            else
            {
                // Because connection is false here, this check reduces to ind != 1, so the
                // duplicate alert shows for every index except 1.
                if (connection || ind != 1)
                {
                    await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Combination exists",
                        "Selected combination already exists", "Accept");
                }
            }

            // Both outcomes reload the view model and pop the popup, so a duplicate combination
            // also dismisses it.
            await EditAssessmentViewModelNew(Assesment, trial);

            isPopupAddOrganism = false;
            await TryPopAsyncMopupService();
        }
        catch (Exception ex)
        {
            // Every exception in the method, including parse and index errors, ends here with the
            // same alert title, console output and an App Center error report.
            await PageExtensions.CustomDisplayAlert(Application.Current.MainPage, "Error read Part Rated Codes", "Try again later",
                "Accept");
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            Crashes.TrackError(ex);
        }
    }
    
    #endregion
}
