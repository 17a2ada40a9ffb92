/*
 * Manages predefined evaluations (crop, organism and method combinations) for the assessment being
 * edited, and uploads them to a REST server. Stored predefined evaluations are merged into the
 * in-memory Assesment crop/organism tree by the AddPredefiedAssessment overloads, which set
 * PendingUpladComb. UpdateAllPredefinedEvaluations later posts each stored one to
 * "/add/combination/" through AddEvalutanionsWithoutconfirmation. AddOrganism posts a combination
 * the user entered with confirmation "false", then resends it with "true" only after the user
 * accepts. GetAssessment and UpdateAssessment refetch the trial's assessments and overwrite
 * Assesment.Crops and PartsRated, which replaces any local additions.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net;
using MiroLix.Models;
using Microsoft.Maui.Controls;
using MiroLix.Common.Services;
using MiroLix.Common;
using Mopups.Pages;
using Newtonsoft.Json;
using Mopups.Services;
using System.Linq;
using MiroLix.Interfaces.Rest;



namespace MiroLix.ViewModels
{
	public partial class EditAssessmentViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Posts one stored predefined evaluation as multipart form data with confirmation "true",
		/// and returns true only when the server reports success. It returns false without a
		/// request when the connectivity check fails. It also returns false on any exception, after
		/// logging it and sending it to AppCenter crash tracking. On success it clears
		/// PendingUpladComb. On a duplicate-combination error it deletes the local record so later
		/// runs do not retry it.
		/// </summary>
		private async Task<bool> AddEvalutanionsWithoutconfirmation(PredefinedEvaluationBD evaluation)
		{
			try
			{
				var URL = Application.Current.Resources["UrlAPI"].ToString();
				// The connectivity check uses the same base URL from the application resources
				// that the upload uses.
				var isConnection = await apiService.CheckConnectionAsync(URL);
				if (isConnection)
				{
					var url = Application.Current.Resources["UrlAPI"].ToString();
					var pref = Application.Current.Resources["PrefAPI"].ToString();
					var formData = new MultipartFormDataContent();
					var formData2 = new MultipartFormDataContent();
					// When the shared cookie container is null or empty, it logs in again before
					// uploading so the request carries a session. It uses the last user name from
					// Preferences and the password from SecureStorage, with empty strings when
					// either is missing.
					if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
					{
						string LasstUserName = Preferences.Get("LastUserName", "");
						string Password = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
						await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", LasstUserName, Password);
						var uri = new Uri(url + pref + "/auth/login/");
						var hola = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
					}

					HttpContent CropContent = new StringContent(evaluation.CropId.ToString());
					formData.Add(CropContent, "crop");

					// Only one organism field is sent, chosen in priority order: OrganismId, then
					// OrganisCode, then Organism_type. For example, OrganismId 0 and OrganisCode 7
					// sends organism_code=7. If all three are zero, no organism field is sent.
					if (evaluation.OrganismId != 0)
					{

						HttpContent OrganismTypeContent = new StringContent(evaluation.OrganismId.ToString());
						formData.Add(OrganismTypeContent, "organism_type");


					}
					else if (evaluation.OrganisCode != 0)
					{
						HttpContent OrganismCodeContent = new StringContent(evaluation.OrganisCode.ToString());
						formData.Add(OrganismCodeContent, "organism_code");
					}
					else if (evaluation.Organism_type != 0)
					{
						HttpContent OrganismTypeContent = new StringContent(evaluation.Organism_type.ToString());
						formData.Add(OrganismTypeContent, "organism_type");
					}




					// A growth stage bound is sent only when its string parses as an int, and the
					// original string is what gets sent. For example, "12" is sent, while "" or
					// "12a" is left out.
					if ((evaluation.GsTo != null && evaluation.GsTo != "") && int.TryParse(evaluation.GsTo, out int gsTo))
					{
						HttpContent GsTo = new StringContent(evaluation.GsTo.ToString());
						formData.Add(GsTo, "gs_to");
					}
					if ((evaluation.GsFrom != null && evaluation.GsFrom != "") && int.TryParse(evaluation.GsFrom, out int value))
					{

						HttpContent GsFrom = new StringContent(evaluation.GsFrom.ToString());
						formData.Add(GsFrom, "gs_from");
					}
					HttpContent EvalMethodContent = new StringContent(evaluation.EvalMethodId.ToString());
					formData.Add(EvalMethodContent, "eval_method");

					HttpContent RatingTypeContent = new StringContent(evaluation.RatinTypeId.ToString());
					formData.Add(RatingTypeContent, "rating_type");

					HttpContent PartRateContent = new StringContent(evaluation.PartRatedCodeId.ToString());
					formData.Add(PartRateContent, "part_rated_code");

					HttpContent PhotoTypesContent = new StringContent(evaluation.PhotoTypeId.ToString());
					formData.Add(PhotoTypesContent, "photo_type");

					HttpContent SampleSize = new StringContent(evaluation.SampleSize.ToString());
					formData.Add(SampleSize, "sample_size");

					HttpContent SampleClass = new StringContent(evaluation.Class.ToString());
					formData.Add(SampleClass, "sample_class");

					HttpContent Subsamples_size = new StringContent(evaluation.SubsampleNumber.ToString());
					formData.Add(Subsamples_size, "subsamples_number");

					// Confirmation "true" asks the server to add the combination directly,
					// skipping the confirm round that AddOrganism goes through with "false".
					HttpContent Confirmation = new StringContent("true");
					formData.Add(Confirmation, "confirmation");

					// The handler reuses the cookie container held by MainViewModel's singleton so
					// the login session goes with the request. Redirects are not followed, so a
					// redirect comes back as the response itself.
					HttpClientHandler handler = new HttpClientHandler
					{
						UseCookies = true
					};
					handler.CookieContainer = MainViewModel.GetInstance().cookies;
					handler.AllowAutoRedirect = false;

					var response = await ApiService.GetListAsync<ResponseAddCombination>(url, pref, "/add/combination/", formData, handler);
					// With no result, or a "Wrong parameters" message, it checks whether the
					// evaluation's assessment still exists on the server. If it does not, it warns
					// the user and deletes the local assessment. This branch does not return;
					// execution continues to the result handling below.
					if (response.Result == null || response.Message != null && response.Message.Contains("Wrong parameters"))
					{
						// A non-null GetAssessment result also copies that assessment's Crops and
						// PartsRated into the current Assesment.
						if (await GetAssessment(evaluation.TrailId, evaluation.AssessmentId) == null)
						{
							await Application.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server databases", $"Trial {trial.Code} Assessment {Assesment.EvNumber}:{Environment.NewLine}This Assessment can not be updated because it doesn't exist in the server.{Environment.NewLine}It will be removed from the app!", "Accept");
							await dataService.DeleteAssessmentNotUpload(evaluation.AssessmentId, $" {trial.Code} {Assesment.EvNumber} ");
						}
					}


					var result = (ResponseAddCombination)response.Result;
					// This existence check uses the current Assesment's ids, not the evaluation's.
					// An assessment removed from the server ends the upload with a specific
					// message instead of the server's error text.
					if (!result.success)
					{
						//Checks if it was deleted from the server before print error
						if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
						{
							await Application.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server database", "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded", "Accept");
							return false;
						}
						//If the combination exists remove it from the predefined evaluation

						await Application.Current.MainPage.CustomDisplayAlert("Error add a predefined evaluation", $"{evaluation.DisplayData} {result.errors}", "Accept");

						// Either duplicate message means the server already holds this
						// combination, so the local copy is deleted and the method still returns
						// false.
						if (result.errors.Contains("Selected combination already exists") || result.errors.Contains("Combination already exist"))
						{
							await dataService.DeletePredefinedEvaluation(evaluation.Id);
						}
						return false;
					}
					else
					{
						// Only a reported success clears the pending flag set when combinations
						// are merged locally.
						PendingUpladComb = false;
						return true;
					}
				}
				else
				{
					return false;
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				Console.Write(ex.StackTrace);
				Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
				return false;
			
			}
        }
        /// <summary>
        /// Walks every crop and organism of Assesment and loads the stored predefined evaluations
        /// for that crop; the store is queried once per organism. An evaluation is appended as a
        /// new Combination when the crop and organism names match and no existing combination is
        /// equal on all compared fields. Returns true and sets PendingUpladComb when at least one
        /// was appended.
        /// </summary>
        private async Task<bool> AddPredefiedAssessment()
        {
            var change = false;
            foreach (Crop cropAss in Assesment.Crops)
            {
                foreach (Organism orgaCrop in cropAss.Organisms)
                {
                    foreach (PredefinedEvaluationBD predIns in await dataService.GetPredefinedEvaluationAss(Assesment.Id,cropAss.Id))
                    {
                        if (cropAss.CropType.Name == predIns.NameCrop )
                        {
                            // notAdded becomes true when an equal combination already exists,
                            // which blocks the append below.
                            var notAdded = false;
                            foreach (Combination combination in orgaCrop.Combinations)
                            {
                                // All fields must be exactly equal, including the organism's
                                // GsFrom and GsTo. A null stage in the evaluation therefore
                                // matches only a null stage on the organism.
                                if (combination.EvalMethodType.Name == predIns.Meethod
                               && combination.RatingType.Code == predIns.RatingType
                               && combination.PartRated.PhotoType.Code == predIns.PhotoType
                               && combination.PartRated.PartRatedCode.Code == predIns.Rated
                               && orgaCrop.GsFrom == predIns.GsFrom
                               && orgaCrop.GsTo == predIns.GsTo
                               )
                                {
                                    notAdded = true;
                                    break;
                                }

                            }
                            if (!notAdded && orgaCrop.OrganismType.Name == predIns.Organism)
                            {
                                // The card's Id is the predefined evaluation's own Id. Its nested
                                // PhotoType, RatingType and EvalMethodType objects are created
                                // empty and filled from the evaluation below.
                                var combinationCard = new Combination
                                {
                                    Id = predIns.Id,
                                    Sample_size = predIns.SampleSize,
                                    Subsamples_number = predIns.SubsampleNumber,
                                    PartRated = new PartRated
                                    {
                                        Id = predIns.PartRatedId,
                                        Name = predIns.Name,
                                        PhotoType = new PhotoType()
                                    },
                                    RatingType = new RatingType(),
                                    EvalMethodType = new EvalMethodType(),
                                    Class = predIns.Class,
                                };
                                combinationCard.PartRated.PhotoType.Id = predIns.PhotoTypeId;
                                combinationCard.PartRated.PhotoType.Code = predIns.PhotoType;
                                combinationCard.PartRated.PartRatedCode = new PartRatedCode
                                {
                                    Code = predIns.Rated
                                };
                                combinationCard.RatingType.Code = predIns.RatingType;
                                combinationCard.EvalMethodType.Name = predIns.Meethod;
                                // Combinations is an array, so it is copied to a list, extended
                                // and written back. The organism's stages are then overwritten
                                // with the evaluation's. For example, an organism at GsFrom "10"
                                // with an evaluation at "20" has no equal combination, so the card
                                // is added and the organism's GsFrom becomes "20".
                                var listCom = orgaCrop.Combinations.ToList();
                                listCom.Add(combinationCard);
                                orgaCrop.Combinations = listCom.ToArray();
                                orgaCrop.GsTo = predIns.GsTo;
                                orgaCrop.GsFrom = predIns.GsFrom;
                                notAdded = false;
                                change = true;
                                PendingUpladComb = true;
                            }
                        }
                    }
                }
            }
            return change;
        }


        /// <summary>
        /// Merges one predefined evaluation into every crop whose type name equals the evaluation's
        /// crop name, adding a new Organism that holds the new combination. It returns false at
        /// once when a compared organism already has an equal combination. Otherwise it returns
        /// true if any crop matched. Unlike the async overload it makes no store or network calls.
        /// </summary>
        private bool AddPredefiedAssessment(PredefinedEvaluationBD predIns)
        {
            var change = false;
            foreach (Crop cropAss in Assesment.Crops)
            {
                //When we add a predefined evaluation we only search if the combination doesn't exist but not check if it is predefined, therefore one predefined combination can be added before or after the organism is added
                if (cropAss.CropType.Name == predIns.NameCrop)
                {
                    Combination[] CombinationsNotNull = new Combination[0];
                    Organism OrganismExist = new Organism();
                    foreach (Organism orgaCrop in cropAss.Organisms)
                    {
                        foreach (Combination combination in orgaCrop.Combinations)
                        {
                            // Only organisms whose type name is the literal shown here, or the
                            // evaluation's organism, are compared against the evaluation.
                            if (orgaCrop.OrganismType.Name == "NNNNN" || orgaCrop.OrganismType.Name == predIns.Organism)
                            {
                                //Si es desconocido o el que esta capturado pasa normadamente
                                if (
                                    combination.EvalMethodType.Name == predIns.Meethod
                                    && combination.RatingType.Code == predIns.RatingType
                                    && combination.PartRated.PhotoType.Code == predIns.PhotoType
                                    && combination.PartRated.PartRatedCode.Code == predIns.Rated
                                    && (orgaCrop.GsFrom == predIns.GsFrom || predIns.GsFrom == null)
                                    && (orgaCrop.GsTo == predIns.GsTo || predIns.GsTo == null)
                                    )
                                {
                                    // This return leaves in place anything an earlier matching
                                    // crop already received in this loop, yet it still reports
                                    // false.
                                    return false;
                                }

                            }

                        }
                        // Keeps the combinations of the last organism whose stages equal the
                        // evaluation's exactly. The condition below only tests whether that array
                        // is non-empty.
                        if (orgaCrop.GsFrom == predIns.GsFrom && orgaCrop.GsTo == predIns.GsTo)
                        {
                            CombinationsNotNull = new Combination[orgaCrop.Combinations.Count()];
                            CombinationsNotNull = orgaCrop.Combinations;
                        }

                    }
                    var combinationCard = new Combination
                    {
                        Id = predIns.Id,
                        Sample_size = predIns.SampleSize,
                        Subsamples_number = predIns.SubsampleNumber,
                        PartRated = new PartRated
                        {
                            Id = predIns.PartRatedId,
                            Name = predIns.Name,
                            PhotoType = new PhotoType()
                        }
                    };
                    combinationCard.PartRated.PhotoType.Id = predIns.PhotoTypeId;
                    combinationCard.PartRated.PhotoType.Code = predIns.PhotoType;

                    // Looks for an entry in Assesment.PartsRated whose Name equals the
                    // evaluation's photo type code; only its presence matters, so the loop does
                    // not stop early. If there is none, a PartRated built from the evaluation's
                    // Name and PartRatedId is appended.
                    bool checkPhoto = false;
                    foreach (var item in Assesment.PartsRated)
                    {
                        if (item.Name == predIns.PhotoType)
                        {
                            checkPhoto = true;
                        }
                    }

                    if (!checkPhoto)
                    {
                        PartRated partRated = new PartRated();
                        partRated.Name = predIns.Name;
                        partRated.Id = predIns.PartRatedId;
                        var partRateListpart = Assesment.PartsRated.ToList();
                        partRateListpart.Add(partRated);
                        Assesment.PartsRated = partRateListpart.ToArray();
                    }


                    combinationCard.PartRated.PartRatedCode = new PartRatedCode
                    {
                        Code = predIns.Rated
                    };
                    combinationCard.RatingType = new RatingType
                    {
                        Code = predIns.RatingType
                    };
                    combinationCard.EvalMethodType = new EvalMethodType
                    {
                        Name = predIns.Meethod
                    };
                    combinationCard.Class = predIns.Class;
                    // listCom starts from OrganismExist's combinations only when every condition
                    // below holds; otherwise the new organism gets just this one card.
                    var listCom = new List<Combination>();
                    if (
                        CombinationsNotNull != null &&
                        CombinationsNotNull.Count() > 0 &&
                        OrganismExist != null &&
                        OrganismExist.Combinations != null
                        )
                    {
                        listCom = OrganismExist.Combinations.ToList();
                    }
                    listCom.Add(combinationCard);
                    OrganismExist.Combinations = new Combination[listCom.Count];
                    OrganismExist.Combinations = listCom.ToArray();
                    // The new organism takes its stages and type name from the evaluation, and
                    // PendingUpladComb is set so the combination counts as not yet uploaded.
                    OrganismExist.GsTo = predIns.GsTo;
                    OrganismExist.GsFrom = predIns.GsFrom;
                    OrganismExist.OrganismType = new OrganismType();
                    OrganismExist.OrganismType.Name = predIns.Organism;
                    PendingUpladComb = true;
                    // Organisms is an array too, so the new organism is appended through a list
                    // copy.
                    var orga = cropAss.Organisms.ToList();
                    orga.Add(OrganismExist);
                    cropAss.Organisms = orga.ToArray();
                    change = true;
                }
            }
            return change;
        }

        /// <summary>
        /// When the server is reachable, uploads every stored predefined evaluation in the order
        /// the store returns them. After each success it fetches that assessment, passes it to
        /// ChangeCombinationsId and deletes the local record. The first failure stops the loop,
        /// leaving that evaluation and the rest stored for a later call. Exceptions are logged and
        /// tracked, not rethrown.
        /// </summary>
        public async Task UpdateAllPredefinedEvaluations()
        {
            try
            {
                var URL = Application.Current.Resources["UrlAPI"].ToString();
                var isConnection = await apiService.CheckConnectionAsync(URL);
                if (isConnection)
                {
                    var listPred = await dataService.GetAllPredefinedEvaluationAss();

                    foreach (var PredEvalPend in listPred)
                    {
                        if (await AddEvalutanionsWithoutconfirmation(PredEvalPend))
                        {
                            // Besides returning the assessment, GetAssessment overwrites the
                            // current Assesment's Crops and PartsRated with those of the matching
                            // assessment.
                            var assessment = await GetAssessment(PredEvalPend.TrailId, PredEvalPend.AssessmentId);
                            await dataService.ChangeCombinationsId(assessment, PredEvalPend);
                            await dataService.DeletePredefinedEvaluation(PredEvalPend.Id);
                        }
                        else
                        {
                            break;
                        }
                    }
                    // The refresh runs whenever the store held any evaluations, even if the loop
                    // stopped at the first one. It reloads the currently open trial and
                    // assessment.
                    if (listPred != null && listPred.Count > 0)
                    {
                        await UpdateAssessment(this.trial.Id, this.Assesment.Id);
                    }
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
        /// Builds a combination from the values entered in the view model and posts it with
        /// confirmation "false". When the server rejects it with use 0, the combination already
        /// exists. Any other use is shown to the user, and on "Yes" the form is rebuilt and resent
        /// with confirmation "true". On that success the assessment is refreshed, the view model
        /// rebuilt and the popup closed.
        /// </summary>
        private async Task AddOrganism()
        {
            try
            {

                var url = Application.Current.Resources["UrlAPI"].ToString();
                var pref = Application.Current.Resources["PrefAPI"].ToString();
                var formData = new MultipartFormDataContent();
                var formData2 = new MultipartFormDataContent();

                HttpContent CropContent = new StringContent(IdCrop.ToString());
                formData.Add(CropContent, "crop");

                // For the "INSECTICIDES" indication an organism type is required; a zero id shows
                // an alert and stops before any request. Other indications send the organism code
                // with no zero check.
                if (NameIndication == "INSECTICIDES")
                {
                    if (IdOganismType == 0)
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Error Organism type", "This field is required", "Accept");
                        return;
                    }
                    HttpContent OrganismTypeContent = new StringContent(IdOganismType.ToString());
                    formData.Add(OrganismTypeContent, "organism_type");
                }
                else
                {
                    HttpContent OrganismCodeContent = new StringContent(IdOrganismoCode.ToString());
                    formData.Add(OrganismCodeContent, "organism_code");
                }

                HttpContent EvalMethodContent = new StringContent(IdEvalMethod.ToString());
                formData.Add(EvalMethodContent, "eval_method");

                HttpContent ClassContent = new StringContent(ValueClass.ToString());
                formData.Add(ClassContent, "sample_class");

                HttpContent RatingTypeContent = new StringContent(IdRatingType.ToString());
                formData.Add(RatingTypeContent, "rating_type");

                HttpContent PartRateContent = new StringContent(IdPartRateCodes.ToString());
                formData.Add(PartRateContent, "part_rated_code");

                HttpContent PhotoTypesContent = new StringContent(IdPhotoTypes.ToString());
                formData.Add(PhotoTypesContent, "photo_type");

                // Optional values are left out when null or empty, and they are sent as typed,
                // without the int check the stored-upload path does.
                if (this.ValueSampleSize != null && this.ValueSampleSize != "")
                {
                    HttpContent SampleSize = new StringContent(this.ValueSampleSize.ToString());
                    formData.Add(SampleSize, "sample_size");
                }


                if (this.ValueSubSampleSize != null && this.ValueSubSampleSize != "")
                {
                    HttpContent Subsamples_size = new StringContent(this.ValueSubSampleSize.ToString());
                    formData.Add(Subsamples_size, "subsamples_number");
                }

                if (this.ValueGsFrom != null && this.ValueGsFrom != "")
                {
                    HttpContent GsFrom = new StringContent(this.ValueGsFrom.ToString());
                    formData.Add(GsFrom, "gs_from");
                }

                if (this.ValueGsto != null && this.ValueGsto != "")
                {
                    HttpContent GsTo = new StringContent(this.ValueGsto.ToString());
                    formData.Add(GsTo, "gs_to");
                }
                // Confirmation "false" makes the server report how the combination would be used
                // instead of adding it, which the result handling below relies on.
                HttpContent Confirmation = new StringContent("false");
                formData.Add(Confirmation, "confirmation");



                HttpClientHandler handler = new HttpClientHandler
                {
                    UseCookies = true
                };


                handler.CookieContainer = MainViewModel.GetInstance().cookies;
                handler.AllowAutoRedirect = false;



                var response = await ApiService.GetListAsync<ResponseAddCombination>(url, pref, "/add/combination/", formData, handler);
                // A failed request first checks whether the assessment was deleted on the server,
                // so the user gets that message instead of the raw error.
                if (!response.IsSuccess)
                {
                    if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server database", "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded", "Accept");
                        return;
                    }
                    await Application.Current.MainPage.CustomDisplayAlert("Error", response.Message, "Accept");
                    return;
                }

                var result = (ResponseAddCombination)response.Result;
                if (!result.success)
                {
                    // use 0 ends with a "combination exists" message. Any other value means the
                    // server would add it for a particular use and needs the user's consent.
                    if (result.use == 0)
                    {
                        await Application.Current.MainPage.CustomDisplayAlert("Combination exists", "Selected combination already exists", "Accept");
                        return;
                    }
                    else
                    {
                        // use 1 is labelled "TRAINNING"; every other non-zero value is labelled
                        // "ASSESSMENT".
                        string UseCombination = "ASSESSMENT";
                        if (result.use == 1)
                        {
                            UseCombination = "TRAINNING";
                        }
                        // Formats the growth stages for the prompt. From "10" and to "20" gives "
                        // 10-20/", only to "20" gives " 20/", only from "10" gives " 10/", and
                        // neither gives "/".
                        string gsFormat = "";
                        if (this.ValueGsFrom != null && this.ValueGsFrom.Length > 0)
                        {
                            gsFormat = " " + this.ValueGsFrom;
                        }
                        if (this.ValueGsto != null && this.ValueGsto.Length > 0)
                        {
                            if (gsFormat != "")
                            {
                                gsFormat = gsFormat + "-";
                            }
                            else
                            {
                                gsFormat = gsFormat + " ";
                            }
                            gsFormat = gsFormat + this.ValueGsto;
                        }
                        gsFormat += "/";

                        // The prompt lists organism, stages, type, the _CalSel value, class,
                        // ssuSelect and part name separated by slashes, for example "X
                        // 10-20/T/C/2/S/P".
                        string NameEvalValue = this._nameOrgaSel + gsFormat + this._typeSel + "/" + this._CalSel + "/" + this.ValueClass.ToString() + "/" + ssuSelect + "/" + this.NamePart;
                        var restulValue = await Application.Current.MainPage.CustomDisplayAlert($"The following combination will be addedd for {UseCombination}", NameEvalValue + ". Do you want to continue?", "Yes", "No");
                        if (restulValue)
                        {
                            // The second form reuses the first form's HttpContent objects for
                            // crop, method, class, rating type, part rated code and photo type.
                            // The organism, optional values and confirmation get new content
                            // objects.
                            formData2.Add(CropContent, "crop");

                            if (NameIndication == "INSECTICIDES")
                            {
                                HttpContent OrganismTypeContent = new StringContent(IdOganismType.ToString());
                                formData2.Add(OrganismTypeContent, "organism_type");
                            }
                            else
                            {
                                HttpContent OrganismCodeContent = new StringContent(IdOrganismoCode.ToString());
                                formData2.Add(OrganismCodeContent, "organism_code");
                            }

                            formData2.Add(EvalMethodContent, "eval_method");

                            formData2.Add(ClassContent, "sample_class");

                            formData2.Add(RatingTypeContent, "rating_type");

                            formData2.Add(PartRateContent, "part_rated_code");

                            formData2.Add(PhotoTypesContent, "photo_type");

                            if (this.ValueSampleSize != null && this.ValueSampleSize != "")
                            {
                                HttpContent SampleSize = new StringContent(this.ValueSampleSize.ToString());
                                formData2.Add(SampleSize, "sample_size");
                            }


                            if (this.ValueSubSampleSize != null && this.ValueSubSampleSize != "")
                            {
                                HttpContent Subsamples_size = new StringContent(this.ValueSubSampleSize.ToString());
                                formData2.Add(Subsamples_size, "subsamples_number");
                            }

                            if (this.ValueGsFrom != null && this.ValueGsFrom != "")
                            {
                                HttpContent GsFrom = new StringContent(this.ValueGsFrom.ToString());
                                formData2.Add(GsFrom, "gs_from");
                            }

                            if (this.ValueGsto != null && this.ValueGsto != "")
                            {
                                HttpContent GsTo = new StringContent(this.ValueGsto.ToString());
                                formData2.Add(GsTo, "gs_to");
                            }
                            Confirmation = new StringContent("true");
                            formData2.Add(Confirmation, "confirmation");
                            // The resend uses the same handler, so it carries the same cookies and
                            // redirect setting.
                            response = await ApiService.GetListAsync<ResponseAddCombination>(url, pref, "/add/combination/", formData2, handler);

                            if (!response.IsSuccess)
                            {
                                if (await GetAssessment(Assesment.TrialId, Assesment.Id) == null)
                                {
                                    await Application.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server database", "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded", "Accept");
                                    return;
                                }
                                await Application.Current.MainPage.CustomDisplayAlert("Error", response.Message, "Accept");
                                return;
                            }
                            else
                            {
                                // After success the order matters: UpdateAssessment first replaces
                                // Crops and PartsRated, then EditAssessmentViewModelNew is called
                                // with the refreshed Assesment, and only then is the popup flag
                                // cleared and the top popup closed.
                                await Application.Current.MainPage.CustomDisplayAlert("Added the combintation", "The combination has been added successfully", "Accept");
                                await UpdateAssessment(trial.Id, Assesment.Id);
                                EditAssessmentViewModelNew(Assesment, trial);
                                isPopupAddOrganism = false;
                                await TryPopAsyncMopupService();
                            }



                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception here shows the same generic alert about part rated codes, whatever
                // step failed, and is then logged and tracked.
                await Application.Current.MainPage.CustomDisplayAlert("Error read Part Rated Codes", "Try again later", "Accept");
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

            }
        }



        /// <summary>
        /// Pops only when the Mopups stack holds at least one page, so calling it with no popup
        /// open does nothing.
        /// </summary>
        private async Task TryPopAsyncMopupService()
        {
            if (MopupService.Instance.PopupStack.Any())
            {
                await MopupService.Instance.PopAsync();
            }
        }
        /// <summary>
        /// Fetches every assessment of the trial from "/info/assessments/" and looks up the
        /// requested id in Trial_assessments. On a match it copies that entry's Crops and
        /// PartsRated into the current Assesment and returns the entry. It returns null when no
        /// entry matches, which callers read as "deleted from the server".
        /// </summary>
        private async Task<Assesment> GetAssessment(long idTrial, long idAssessment)
        {


            string url = "/info/assessments/";
            url = $"{url}" + $"?trial_id={idTrial}";
            var responsess = await _restClientService.GetAsync<TrialAssesment>(url);
            var bjResp = responsess.Entity;
            var response = new Response
            {
                IsSuccess = true,
                Result = bjResp
            };

            if (!response.IsSuccess)
            {
                return null;
            }
            var trialAss = (TrialAssesment)response.Result;
            foreach (var trialAssItem in trialAss.Trial_assessments)
            {
                if (trialAssItem.Id == idAssessment)
                {
                    this.Assesment.Crops = trialAssItem.Crops;
                    this.Assesment.PartsRated = trialAssItem.PartsRated;
                    return trialAssItem;
                }
            }
            return null;


        }

        /// <summary>
        /// Runs the same fetch as GetAssessment but returns nothing. When the id is found, the
        /// current Assesment's Crops and PartsRated are replaced; when it is not found, Assesment
        /// is left unchanged and no message is shown.
        /// </summary>
        private async Task UpdateAssessment(long idTrial, long idAssessment)
        {
            string url = "/info/assessments/";
            url = $"{url}" + $"?trial_id={idTrial}";
            var responsess = await _restClientService.GetAsync<TrialAssesment>(url);
            var bjResp = responsess.Entity;
            var response = new Response
            {
                IsSuccess = true,
                Result = bjResp
            };

            if (!response.IsSuccess)
            {
                await Application.Current.MainPage.CustomDisplayAlert("Error", "error updating combination list", "Accept");
                return;
            }
            var trialAss = (TrialAssesment)response.Result;
            foreach (var trial_as in trialAss.Trial_assessments)
            {
                if (trial_as.Id == idAssessment)
                {
                    this.Assesment.Crops = trial_as.Crops;
                    this.Assesment.PartsRated = trial_as.PartsRated;
                    return;
                }

            }


        }

        /// <summary>
        /// Posts the assessment id as the "assessment" field to "/act/launch_algorithms_calls/"
        /// using the shared cookie container. The outcome is only written to the console and is not
        /// reported to the caller.
        /// </summary>
        private async Task CallAlgorithms(string idAssessment)
        {
            var URL = Application.Current.Resources["UrlAPI"].ToString();
            var servicePrefix = Application.Current.Resources["PrefAPI"].ToString();



            var formData = new MultipartFormDataContent();
            HttpContent inspItem = new StringContent(idAssessment);
            formData.Add(inspItem, "assessment");

            HttpClientHandler handler = new HttpClientHandler
            {
                UseCookies = true
            };
            handler.CookieContainer = MainViewModel.GetInstance().cookies;
            handler.AllowAutoRedirect = false;


            var response = await ApiService.GetListAsync<Response>(URL, servicePrefix, "/act/launch_algorithms_calls/", formData, handler);

            if (!response.IsSuccess)
            {
                Console.WriteLine("Error launch_algorithms_calls");
                return;
            }

            Console.WriteLine("launch_algorithms_calls is ok");

        }

        /// <summary>
        /// Keeps the view and splits its height around the middle: the photo area gets half minus
        /// 50 and the data area half plus 50. For example, height 801 converts to 801, halves to
        /// 400 by integer division, and gives 350 and 450. Convert.ToInt16 rounds the height and
        /// throws OverflowException above 32767.
        /// </summary>
        public void SetPageView(View pageView)
        {
            this._pageView = pageView;
            this.SizePhoto = (Convert.ToInt16(pageView.Height) / 2) - 50;
            this.SizeData = (Convert.ToInt16(pageView.Height) / 2) + 50;
        }
        /// <summary>
        /// Makes the carousel image square, using the smaller of the view's height and width. For
        /// example, 300 by 500 gives 300 by 300. When height equals width, the width branch is
        /// taken, which gives the same size.
        /// </summary>
        public void SetCarouselView(View carouselView)
        {
            if (carouselView.Height < carouselView.Width)
            {
                this.ImageCarouselHeight = carouselView.Height;
                this.ImageCarouselWidth = carouselView.Height;
            }
            else
            {
                this.ImageCarouselHeight = carouselView.Width;
                this.ImageCarouselWidth = carouselView.Width;
            }


        }
    }
}
