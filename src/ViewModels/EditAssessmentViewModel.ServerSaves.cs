/*
 * Part of EditAssessmentViewModel that moves the sample carousel to a sample or part rated chosen
 * from an action sheet, posts assessment edits, sample evaluations and crop or organism GS changes
 * to the REST server as multipart forms, and starts the sample and general-view upload runs. Each
 * save method follows the same path: check the connection, fall back to a local write or queue
 * when offline, log in only if the shared cookie container is empty, post the form, then read
 * Response.success. The methods share view-model state, including IsRunning, IsEnable, PenUpload,
 * Assesment, ListAssessment and IndListAss.
 */
using System.ComponentModel;
using System.Net;

using MiroLix.Common;
using MiroLix.Common.Interfaces;
using MiroLix.Common.Services;
using MiroLix.Interfaces.Rest;
using MiroLix.Models;
using MiroLix.Models.Http;
using MiroLix.Services.Rest;
using MiroLix.Views;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace MiroLix.ViewModels
{
	public partial class EditAssessmentViewModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Builds the list of sample numbers for the plot in PlotCarrusel, lets the user pick one,
		/// and sets MyPosition to that sample's index in MyDataSource. Both loops compare through
		/// ToString, so the plot and sample numbers are matched as text. An empty list shows no
		/// sheet and leaves the position unchanged.
		/// </summary>
		public async Task GoSelectSampleCarrusel()
		{
			try
			{
				List<string> numbers = new List<string>();

				foreach (CarouselData s in MyDataSource)
				{
					if (s.NumPlotCar.ToString() == PlotCarrusel)
					{
						numbers.Add(s.NumSampleCar.ToString());
					}
				}

				if (numbers.Count > 0)
				{
					// The action sheet returns the chosen button text; the check below treats the
					// literal "Cancel" as backing out.
					string SelectNum = await App.Current.MainPage.CustomDisplayActionSheet("Select Sample number:", "Cancel", null, numbers.ToArray());

                    if (SelectNum == "Cancel")
					{
						return;
					}

					//get number
					int i = 0;
					// The index counts every item, including those of other plots, so it is an
					// absolute position in MyDataSource. Example: items (plot 1 sample 1), (plot 1
					// sample 2), (plot 2 sample 1), PlotCarrusel "2", choice "1": i becomes 1,
					// then 2, then the loop breaks, so MyPosition = 2. If nothing matches, i ends
					// equal to the item count.
					foreach (CarouselData s in MyDataSource)
					{
						if (s.NumPlotCar.ToString() == PlotCarrusel)
						{
							if (s.NumSampleCar.ToString() == SelectNum)
							{
								break;
							}
						}
						i++;
					}
					//set position
					MyPosition = i;

				}
			}
			catch (Exception er)
			{
				// The error is reported to crash tracking before the alert is awaited, so the
				// report does not depend on the user dismissing it.
				Crashes.TrackError(er);
				await App.Current.MainPage.CustomDisplayAlert("Error changePlotCarrusel", er.Message, "ACCEPT");
			}
		}

		/// <summary>
		/// Works like GoSelectSampleCarrusel, but offers the distinct PartRated values of the
		/// current plot from _samples and moves MyPosition to the first sample of that plot with
		/// the chosen part.
		/// </summary>
		public async Task GoSelectPRCarrosuel()
		{
			try
			{
				List<string> numbers = new List<string>();

				foreach (Sample s in _samples)
				{
					// int.Parse throws when PlotCarrusel is not a whole number; the exception goes
					// to the catch block, which shows an alert. Samples numbered 99999 are left
					// out of the choices.
					if ((s.PlotNumber.ToString() == PlotCarrusel) && (s.SampleNumber != 99999) && (s.PlotNumber == int.Parse(PlotCarrusel)))
					{
						numbers.Add(s.PartRated);
					}
				}
				// Distinct keeps the first occurrence of each value in order, e.g.
				// ["Leaf","Stem","Leaf"] becomes ["Leaf","Stem"].
				numbers = numbers.Distinct().ToList();

				if (numbers.Count > 0)
				{
					string SelectNum = await App.Current.MainPage.CustomDisplayActionSheet("Select Sample number:", "Cancel", null, numbers.ToArray());
					if (SelectNum == "Cancel")
					{
						return;
					}

					//get number
					int i = 0;
					// This search does not apply the 99999 filter, so the position is that of the
					// first sample of the plot with that part rated, whatever its sample number.
					foreach (Sample s in _samples)
					{
						if ((s.PlotNumber.ToString() == PlotCarrusel) && (s.PartRated == SelectNum))
						{
							break;
						}
						i++;
					}
					//set position
					MyPosition = i;

				}
			}
			catch (Exception er)
			{
				await App.Current.MainPage.CustomDisplayAlert("Error changePlotCarrusel", er.Message, "ACCEPT");
				Crashes.TrackError(er);
			}
		}

		/// <summary>
		/// Posts an assessment's evaluation number, date and comment to /edit/assessment/ and
		/// mirrors the values in the local database. The last argument to UpdateAssessment is true
		/// on every path where the server did not accept the change, and false only after a
		/// successful post. Returns true only in that success case.
		/// </summary>
		public async Task<bool> goSaveAssessmentUp(long idAssess, string evNumber, DateTime evDate, string comment)
		{
			try
			{
				PenUpload = "";
				string urlBase = Application.Current.Resources["UrlAPI"].ToString();
				// Offline, the change is written locally with the flag true and the method returns
				// false without contacting the server.
				if (!await apiService.CheckConnectionAsync(urlBase))
				{
					await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
					await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);
					IsRunning = false;
					IsEnable = false;
					return false;
				}

				//login and get cookies
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					string url = Application.Current.Resources["UrlAPI"].ToString();
					string pref = Application.Current.Resources["PrefAPI"].ToString();
					string login = Preferences.Get("LastUserName", "");
					string pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
					// A login happens only when the shared cookie container is empty. It uses the
					// last user name (Preferences) and password (SecureStorage).
					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", login, pass);
					Uri uri = new Uri(url + pref + "/auth/login/");
					var typedCollection = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
				}

				//send assessment
				HttpContent contentIdAss = new StringContent(idAssess.ToString());
				HttpContent contentEvNum = new StringContent(evNumber);
				// The date is sent as yyyy-MM-dd only, so any time part of evDate is dropped.
				HttpContent contentEvDate = new StringContent(evDate.ToString("yyyy-MM-dd"));
				// The comment field is added only when comment is not null, so a null comment
				// omits the field, while an empty string sends it empty.
				HttpContent contentComment = new StringContent("");
				if (comment != null)
				{
					contentComment = new StringContent(comment);
				}

				var handler = DependencyService.Get<MiroLix.Common.Interfaces.IApiService>();
				var content = new MultipartFormDataContent();
				content.Add(contentIdAss, "assessment");
				content.Add(contentEvNum, "ev_number");
				content.Add(contentEvDate, "ev_date");
				if (comment != null)
				{
					content.Add(contentComment, "comment");
				}

				// If the response has no Entity, reading success throws, and the catch block
				// handles it as an offline failure.
				var rest = await _restClientService.PostAsync<Response>("/edit/assessment/", content);
				// A rejected post stores the values locally with the flag true and shows two
				// alerts in sequence.
				if (!rest.Entity.success)
				{
					await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Changes have not been saved in the SelraVan server", "Accept");
					await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);
					IsRunning = false;
					IsEnable = false;
					await App.Current.MainPage.CustomDisplayAlert("Error edit assessment", "Fail in the update try again", "ACCEPT");
					IsRunning = false;
					IsEnable = false;
					return false;
				}

				// update ind DB
				await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, false);
				// Reached only after the local write with the flag false.
				return true;
			}
			catch (Exception er)
			{
				// Any exception, including one from login or the post, still saves the values
				// locally with the flag true before reporting the error.
				await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
				IsRunning = false;
				IsEnable = false;

				await dataService.UpdateAssessment(idAssess, evNumber, evDate, comment, true);

				Crashes.TrackError(er);
				return false;
			}
		}

		/// <summary>
		/// Posts one sample's combinations and optional comment to /edit/evaluation/. Offline it
		/// returns false with only an alert; unlike the assessment saves, nothing is written
		/// locally here.
		/// </summary>
		public async Task<bool> GoSaveCombinationUp(CombinationsBD combination)
		{
			try
			{
				PenUpload = "";
				string urlBase = Application.Current.Resources["UrlAPI"].ToString();
				if (!await apiService.CheckConnectionAsync(urlBase))
				{
					await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
					IsRunning = false;
					IsEnable = false;
					return false;
				}

				//login and get cookies
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					// As in the other save methods, a login runs only when the shared cookie
					// container is null or empty; later requests reuse its cookies.
					string url = Application.Current.Resources["UrlAPI"].ToString();
					string pref = Application.Current.Resources["PrefAPI"].ToString();
					string login = Preferences.Get("LastUserName", "");
					string pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", login, pass);
					Uri uri = new Uri(url + pref + "/auth/login/");
					var typedCollection = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
				}
				HttpContent contentAssessmentId = new StringContent(combination.AssessmentId.ToString());
				HttpContent contentPlot = new StringContent(combination.PlotId.ToString());
				HttpContent contentNumber = new StringContent(combination.NumSample.ToString());
				HttpContent contentPartRated = new StringContent(combination.PartRateId.ToString());
				// Every ":.0" in the combination text becomes ":0" before sending, e.g. "3:.0" is
				// sent as "3:0".
				HttpContent contentCombinations = new StringContent(combination.Combination.Replace(":.0", ":0"));
				var handler = DependencyService.Get<MiroLix.Common.Interfaces.IApiService>();
				var content = new MultipartFormDataContent();
				content.Add(contentAssessmentId, "assessment");
				content.Add(contentPlot, "plot");
				content.Add(contentNumber, "number");
				content.Add(contentPartRated, "part_rated");
				content.Add(contentCombinations, "combinations");

				// sample_comment is sent only for a non-null, non-empty comment.
				if (!string.IsNullOrEmpty(combination.Comment))
				{
					content.Add(new StringContent(combination.Comment), "sample_comment");
				}

				var rest = await _restClientService.PostAsync<Response>("/edit/evaluation/", content);
				Response result = rest.Entity;
				if (!result.success)
				{
					// The server's error text is matched exactly; any other wording reaches the
					// generic alert below.
					if (result.errors== "Error. The combination does not belong to the assessment.")
                    {
						await App.Current.MainPage.CustomDisplayAlert("Error combination update", "Assessment combination ID is not valid for this Assessment", "ACCEPT");
						IsRunning = false;
						IsEnable = false;
						return false;
					}
					else if (result.errors== "Wrong parameters")
                    {

						// check the Assessment if not exist do nothing
						var resultAss=await GetAssessment(Assesment.TrialId,Assesment.Id);
						// For "Wrong parameters", the view model's current Assesment (not
						// combination.AssessmentId) is looked up on the server; a null result
						// means it no longer exists there. If it still exists, control continues
						// to the generic alert.
						if (resultAss == null)
                        {
							await App.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server database", "This Assessment was removed from the server, so the images and the evaluations cannot be uploaded", "Accept");
							IsEnable = false;
							return false;
						}
					}
                    // The generic failure path shows the server's error text and returns false.
                    IsRunning = false;
					IsEnable = false;
					await App.Current.MainPage.CustomDisplayAlert("Error edit assessment", "Fail in the enter visual evaluations without images: " + result.errors, "ACCEPT");
					IsRunning = false;
					IsEnable = false;
					return false;
				}

				return true;
			}
			catch (Exception er)
			{
				await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
				IsRunning = false;
				IsEnable = false;
				Crashes.TrackError(er);
				return false;
			}
		}

		/// <summary>
		/// Sends a crop GS change to /edit/crop_gs/ and returns a status string: "NoConnection"
		/// when queued offline, "true" on success, "false" on a rejected post or exception.
		/// </summary>
		public async Task<string> goSaveChangeGSCrop(long assessmentId, long cropId, string valueGSFrom, string valueGSTo)
        {
			try
			{
				string urlBase = Application.Current.Resources["UrlAPI"].ToString();
				if (!await apiService.CheckConnectionAsync(urlBase))
				{
					// Offline, the change is stored as a GSChangesBD row of Type "Crop" with
					// OrganismId 0, via an insert-or-replace call.
					GSChangesBD newChange = new GSChangesBD();
					newChange.AssessmentId = assessmentId;
					newChange.CropId = cropId;
					newChange.OrganismId =0;
					newChange.Gs_from = valueGSFrom;
					newChange.Gs_to = valueGSTo;
					newChange.Type = "Crop";
					await dataService.InserOrReplaceGSChange(newChange);
					// SaveSer is set both on the in-memory Assesment and in the database, so the
					// two stay in step.
					this.Assesment.SaveSer = true;
					await dataService.UpadateSaveSerAssessment(assessmentId, true);
					return "NoConnection";
				}

				//login and get cookies
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					string url = Application.Current.Resources["UrlAPI"].ToString();
					string pref = Application.Current.Resources["PrefAPI"].ToString();
					string login = Preferences.Get("LastUserName", "");
					string pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", login, pass);
					Uri uri = new Uri(url + pref + "/auth/login/");
					var typedCollection = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
				}
				// Online, only the crop id and the two GS values are posted; assessmentId is used
				// only by the offline queue.
				HttpContent contentCrop = new StringContent(cropId.ToString());
				HttpContent contentGSFrom = new StringContent(valueGSFrom);
				HttpContent contentGSTo = new StringContent(valueGSTo);
				var handler = DependencyService.Get<MiroLix.Common.Interfaces.IApiService>();
				var content = new MultipartFormDataContent();
				content.Add(contentCrop, "crop");
				content.Add(contentGSFrom, "gs_from");
				content.Add(contentGSTo, "gs_to");
				var rest = await _restClientService.PostAsync<Response>("/edit/crop_gs/", content);
				Response result = rest.Entity;
				// A rejected post shows the server's errors and then a second alert, and clears
				// the busy flags.
				if (!result.success)
				{
					await App.Current.MainPage.CustomDisplayAlert("Error saving Crop GSs", result.errors, "Accept");
					IsRunning = false;
					IsEnable = false;
					await App.Current.MainPage.CustomDisplayAlert("Error edit assessment", "Fail in the enter visual evaluations without images, try again", "ACCEPT");
					IsRunning = false;
					IsEnable = false;
					return "false";
				}

				return "true";
			}
			catch (Exception er)
			{
				// An exception returns "false" and does not queue the change locally.
				await App.Current.MainPage.CustomDisplayAlert("Exception saving Crop GSs", "Changes have not been saved in the SelraVan server", "Accept");
				Crashes.TrackError(er);
				return "false";
			}
		}

		/// <summary>
		/// Organism counterpart of goSaveChangeGSCrop, with the same three return strings, posting
		/// to /edit/organism_gs/.
		/// </summary>
		public async Task<string> goSaveChangeGSOrganism(long assessmentId, long organismId, string valueGSFrom, string valueGSTo)
        {
			try
			{
				string urlBase = Application.Current.Resources["UrlAPI"].ToString();
				if (!await apiService.CheckConnectionAsync(urlBase))
				{
					// The queued row mirrors the crop case with CropId 0 and Type "Organism".
					GSChangesBD newChange = new GSChangesBD();
					newChange.AssessmentId = assessmentId;
					newChange.CropId = 0;
					newChange.OrganismId = organismId;
					newChange.Gs_from = valueGSFrom;
					newChange.Gs_to = valueGSTo;
					newChange.Type = "Organism";
					await dataService.InserOrReplaceGSChange(newChange);
					this.Assesment.SaveSer = true;
					await dataService.UpadateSaveSerAssessment(assessmentId, true);
					return "NoConnection";
				}

				//login and get cookies
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					string url = Application.Current.Resources["UrlAPI"].ToString();
					string pref = Application.Current.Resources["PrefAPI"].ToString();
					string login = Preferences.Get("LastUserName", "");
					string pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", login, pass);
					Uri uri = new Uri(url + pref + "/auth/login/");
					var typedCollection = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
				}

				HttpContent contentCrop = new StringContent(organismId.ToString());
				HttpContent contentGSFrom = new StringContent(valueGSFrom);
				HttpContent contentGSTo = new StringContent(valueGSTo);
				var handler = DependencyService.Get<MiroLix.Common.Interfaces.IApiService>();
				var content = new MultipartFormDataContent();
				// The organism id is sent under the form field "organism".
				content.Add(contentCrop, "organism");
				content.Add(contentGSFrom, "gs_from");
				content.Add(contentGSTo, "gs_to");
				var rest = await _restClientService.PostAsync<Response>("/edit/organism_gs/", content);
				Response result = rest.Entity;
				// On rejection this method shows one alert and leaves IsRunning and IsEnable as
				// they were.
				if (!result.success)
				{
					await App.Current.MainPage.CustomDisplayAlert("Exception saving Organism GSs", result.errors, "Accept");
					return "false";
				}

				return "true";
			}
			catch (Exception er)
			{
				await App.Current.MainPage.CustomDisplayAlert("Exception saving Organism GSs", "Changes have not been saved in the SelraVan server", "Accept");
				Crashes.TrackError(er);
				return "false";
			}
		}

		/// <summary>
		/// Saves the assessment header from the edit screen. IsEnable acts as a busy guard: a call
		/// made while it is true returns false at once. Besides the offline and server-failure
		/// paths, this method can delete the local assessment when the server no longer has it.
		/// </summary>
		public async Task<bool> GoSaveAssessment(long idAssess, string evNumber, DateTime evDate, string comment)
		{
			bool resultSave = false;
			try
			{
                // This check must stay before the flags are set, or two quick calls could both
                // post.
                if (IsEnable)
                {
					return resultSave;
                }
                IsEnable = true;
				IsRunning = true;
				//remove button
				PenUpload = "";
				string urlBase = Application.Current.Resources["UrlAPI"].ToString();

				if (!await apiService.CheckConnectionAsync(urlBase))
				{
					// The local write uses the view model's Assesment and DateAssessment values,
					// not the method's parameters, so the caller should keep them in step.
					await dataService.UpdateAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment, true);

					string userLocal = Preferences.Get("LastUserName", "");
					string ev = Assesment.EvNumber;
					// isMy is true only when the assessment's User equals the last logged-in user
					// name and its EvDate is today or later; an earlier date forces false.
					bool isMy = (Assesment.User == userLocal); if (Assesment.EvDate.Date < DateTime.Now.Date) { isMy = false; }

					// The organism data is rebuilt with isMy and the evaluation number; offline
					// this path returns true, unlike the other save methods.
					await AddDataOrganims(false, isMy, ev, 0, 0,true);

					IsEnable = false;
					IsRunning = false;
					return true;
				}

				//login and get cookies
				if (MainViewModel.GetInstance().cookies == null || MainViewModel.GetInstance().cookies.Count < 1)
				{
					string url = Application.Current.Resources["UrlAPI"].ToString();
					string pref = Application.Current.Resources["PrefAPI"].ToString();
					string login = Preferences.Get("LastUserName", "");
					string pass = await SecureStorage.Default.GetAsync("LastPassword") ?? "";
					await MainViewModel.GetInstance().Login.GetCookiesAsync(url, pref, "/auth/login/", login, pass);
					Uri uri = new Uri(url + pref + "/auth/login/");
					var typedCollection = MainViewModel.GetInstance().cookies.GetCookies(uri).Cast<Cookie>();
				}

				//send assessment
				HttpContent contentIdAss = new StringContent(idAssess.ToString());
				HttpContent contentEvNum = new StringContent(evNumber);
				HttpContent contentEvDate = new StringContent(evDate.ToString("yyyy-MM-dd"));
				HttpContent contentComment = new StringContent("");
				if (comment != null)
				{
					contentComment = new StringContent(comment);
				}

				var handler = DependencyService.Get<MiroLix.Common.Interfaces.IApiService>();
				var content = new MultipartFormDataContent();
				content.Add(contentIdAss, "assessment");
				content.Add(contentEvNum, "ev_number");
				content.Add(contentEvDate, "ev_date");
				if (comment != null)
				{
					content.Add(contentComment, "comment");
				}

				// Sends the parameter values, built the same way as in goSaveAssessmentUp.
				var rest = await _restClientService.PostAsync<Response>("/edit/assessment/", content);
				Response result = rest.Entity;
				if (!result.success)
				{
                    #region DELETE ROW THIS DOESNT EXIST IN THE SERVER

                    // A null Result, or a Message containing "Wrong parameters", triggers a server
                    // lookup to decide whether the assessment still exists.
                    if (result.Result == null || ((result.Message != null) && (result.Message.Contains("Wrong parameters"))))
					{
						// The lookup uses the trial field's Id together with idAssess.
						var resultAss=await GetAssessment(trial.Id,idAssess);
						if (resultAss == null)
                        {
							await App.Current.MainPage.CustomDisplayAlert("Assessment doesn't exist in the server databases", "Trial "+trial.Code+" Assessment "+Assesment.EvNumber+ ":"+Environment.NewLine+"This Assessment can not be updated because it doesn't exist in the server."+Environment.NewLine + 
								"It will be removed from the app!" , "Accept");

							// The assessment is deleted locally and the page is popped without
							// animation before navigating to the trial's assessment list; this
							// path returns false without clearing the busy flags.
							await dataService.DeleteAssessmentNotUpload(idAssess, " " + trial.Code + " " + Assesment.EvNumber+" ");
							
							await App.Current.MainPage.Navigation.PopAsync(false);
							MainViewModel.GetInstance().GoTrialAssessmentsViewModel();
							return false;
						}
						else
                        {
							// If the assessment still exists and the server sent error text, that
							// text is shown and the values are saved locally with the flag true.
							if (!String.IsNullOrEmpty(result.errors))
							{
								await App.Current.MainPage.CustomDisplayAlert("Error edit assessment", result.errors, "ACCEPT");
								// update ind DB
								await dataService.UpdateAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment, true);
								IsRunning = false;
								IsEnable = false;
								return false;
							}
						}
					}

					#endregion

					// update ind DB
					await dataService.UpdateAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment, true);
					// Any remaining failure saves locally with the flag true, clears the flags and
					// asks the user to retry.
					IsRunning = false;
					IsEnable = false;
					await App.Current.MainPage.CustomDisplayAlert("Error edit assessment", "Fail in the update try again", "ACCEPT");
					return false;
				}

				// update ind DB
				await dataService.UpdateAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment, false);

				// resultSave is set only here, so every other path, including the catch block,
				// returns false.
				resultSave = true;
				IsRunning = false;
				IsEnable = false;
			}
			catch (Exception er)
			{
				// An exception clears the busy flags and stores the values locally with the flag
				// true.
				await App.Current.MainPage.CustomDisplayAlert("App is working offline", "Indications cannot be changed", "Accept");
				IsRunning = false;
				IsEnable = false;
				await dataService.UpdateAssessment(Assesment.Id, DateAssessment.Code, DateAssessment.EvDate, Assesment.Comment, true);
				Crashes.TrackError(er);
			}
			return resultSave;
		}

		/// <summary>
		/// Chooses the assessments to handle from typeUpload ("ALL", "TRIAL", or any other value
		/// for a single assessment) and hands the first one to UploadGeneralImage.
		/// </summary>
		public async Task UploadImagesVideos(string typeUpload, long idTrial, long idAssessment)
		{
			if (typeUpload == "ALL")
			{
				ListAssessment = await dataService.GetAllAssessments();
			}
			else if (typeUpload == "TRIAL")
			{
				ListAssessment = await dataService.GetAssessmentsBD(idTrial);
			}
			else
			{
				ListAssessment = await dataService.GetAssessmentBD(idTrial, idAssessment);
			}

			// The list and IndListAss = 0 are kept in fields, where the called method can read
			// them.
			if (ListAssessment != null && ListAssessment.Count > 0)
			{
				IndListAss = 0;
				await UploadGeneralImage(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id, ListAssessment[IndListAss].CodeTrial);
			}
		}


		/// <summary>
		/// Upload All Samples
		/// </summary>
		public async Task UploadAllSamples(string typeUpload, long idTrial, long idAssessment,  List<Assesment> listAss =null, List<Trial> listTrials=null)
		{
			// Stores the upload scope in two sets of fields (GB and IV) and resets the upload
			// flags before choosing which assessments to process.
			typeUploadGB = typeUpload;
			idTrialUploadGB = idTrial;
			RepeatMessage = false;

			typeUploadIV = typeUpload;
			idTrialIV = idTrial;
			idAssessmentIV = idAssessment;

			//set vars to upload all
			IsSamplesUpload = true;
			BoolUploadSample = false;
			BoolUploadGeneral = false;

			// If no sample images or videos are pending but general ones are, the user is told
			// there are no samples; the method then carries on.
			bool ExitImagVideForUploaadSampIndAll = await dataService.ExitImagVideForUploaad();

			if (!ExitImagVideForUploaadSampIndAll)
			{
				var ExitGeneralImage = await dataService.ExitImagVideGeneral();
				if (ExitGeneralImage)
				{
					await App.Current.MainPage.CustomDisplayAlert("Upload images", "There are no Samples to upload", "Accept");
				}
			}

			//get list assessment to upload
			if (typeUpload == "ALL")
			{
				VisibleChecImg = true;
				// For "ALL", every assessment (optionally limited by listTrials) is sorted by
				// TrialId.
				AllListAssessment = await dataService.GetAllAssessments(listTrials);
				AllListAssessment = AllListAssessment.OrderBy(n => n.TrialId).ToList();
				if (AllListAssessment != null && AllListAssessment.Count() > 0)
				{
					// Only the first trial's assessments go into ListAssessment; AllListAssessment
					// keeps the full list.
					ListAssessment = await dataService.GetAssessmentsBD(AllListAssessment[0].TrialId);
				}
				else
				{
					await App.Current.MainPage.CustomDisplayAlert("Upload All Samples", "There are no Samples to upload", "Accept");
					return;
				}
			}
			else if (typeUpload == "TRIAL")
			{
				VisibleChecImg = true;
				// For "TRIAL", a list passed in by the caller replaces the database query.
				if(listAss==null)
                {
					ListAssessment = await dataService.GetAssessmentsBD(idTrial);
                }
				else
                {
					ListAssessment = listAss;
                }
			}
			else
			{
				// Any other typeUpload selects one assessment and hides the image check.
				VisibleChecImg = false;
				ListAssessment = await dataService.GetAssessmentBD(idTrial, idAssessment);
			}

			//upload photos/videos
			if (ListAssessment != null && ListAssessment.Count > 0)
			{
				// The run starts at index 0 with an empty AllNumber, and ActualTrialId records the
				// first entry's trial.
				IndListAss = 0;
				AllNumber = "";
				ActualTrialId = ListAssessment[IndListAss].TrialId;

				await GoUploadSamplesAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id,
					ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
			}
		}


		/// <summary>
		/// upload all general views
		/// </summary>
		public async Task UploadAllGeneralViews(string typeUpload, long idTrial, long idAssessment,  List<Assesment> listAss = null)
		{
			// Same selection steps as UploadAllSamples, but for general views: it does not set the
			// GB fields, has no pending-sample pre-check, and starts
			// goUploadGeneralViewsAssessment.
			RepeatMessage = false;

			typeUploadIV = typeUpload;
			idTrialIV = idTrial;
			idAssessmentIV = idAssessment;

			//set vars to upload all
			IsSamplesUpload = true;
			BoolUploadSample = false;
			BoolUploadGeneral = false;

			//get list assessment to upload
			if (typeUpload == "ALL")
			{
				VisibleChecImg = true;
				// Unlike the sample upload, "ALL" here queries every assessment without a trial
				// filter.
				AllListAssessment = await dataService.GetAllAssessments();
				AllListAssessment = AllListAssessment.OrderBy(n => n.TrialId).ToList();
				if (AllListAssessment != null && AllListAssessment.Count() > 0)
				{
					ListAssessment = await dataService.GetAssessmentsBD(AllListAssessment[0].TrialId);
				}
				else
				{
					await App.Current.MainPage.CustomDisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
					return;
				}
			}
			else if (typeUpload == "TRIAL")
			{
				VisibleChecImg = true;
				if (listAss != null)
				{
					ListAssessment = listAss;
				}
				else
                {
					ListAssessment = await dataService.GetAssessmentsBD(idTrial);
				}
				
			}
			else
			{
				VisibleChecImg = false;
				ListAssessment = await dataService.GetAssessmentBD(idTrial, idAssessment);
			}

			//upload photos/videos
			if (ListAssessment != null && ListAssessment.Count > 0)
			{
				IndListAss = 0;
				AllNumber = "";
				ActualTrialId = ListAssessment[IndListAss].TrialId;

				// Only the first assessment in ListAssessment is passed in; IndListAss and
				// ListAssessment stay in fields.
				await goUploadGeneralViewsAssessment(ListAssessment[IndListAss].TrialId, ListAssessment[IndListAss].Id,
					ListAssessment[IndListAss].CodeTrial, ListAssessment[IndListAss].EvNumber);
			}
		}



	}
}
