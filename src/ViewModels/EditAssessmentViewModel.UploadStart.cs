/*
 * Decides whether an assessment's samples and general evaluations are ready to upload, and drives
 * the upload and the analysis screens. ShowMessageBack, ShowMessageComplete and goUpload apply the
 * same three checks. The first looks for a sample with an image marked for upload but fewer than
 * four combination characters. The second looks for an un-uploaded, non-image combination longer
 * than three characters. The third is the result of SeeMensajeNoImageNoValue. ShowMessageBack and
 * goUpload turn these checks into message flags and popups, while ShowMessageComplete only returns
 * a verdict. GoEditAssAnalysis fills the shared MainViewModel list of assessments to analyse and
 * picks online or offline mode, and GoHeadMap opens the edit analysis page on the main thread.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging;
using MiroLix.Common;
using MiroLix.Common.Services;
using MiroLix.Models;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using MiroLix.Helpers;
using SkiaSharp;
using MiroLix.Views;
using System.ComponentModel;
using Microsoft.Maui.Platform;
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;
using System.Linq;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace MiroLix.ViewModels;

public partial class EditAssessmentViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Returns true when the caller may go on with no popup: notifications are turned off, there is
    /// nothing to report, or an exception occurred. Returns false after pushing
    /// PopupUploadMessageEdit.
    /// </summary>
    public async Task<bool> ShowMessageBack()
    {

				try
				{
						IndicatorMessageEdit = false;
						// When the setting ShowNotificationsAboutStatusOfTrialsAndAssessments is
						// off, every later check is skipped.
						var showMessages = await _appSettingsService.GetAppSettings();
						if (!showMessages.ShowNotificationsAboutStatusOfTrialsAndAssessments)
						{
								return true;
						}


						
						// Keeps a sample if it has a real image pending upload, or if it has at
						// least four combination characters. For example, a sample with forUpload
						// false and Combinations "ABCD" is still kept.
						List<Sample> samples = await dataService.GetSamplesBD(Assesment.TrialId, Assesment.Id);
						List<Sample> samplesUpload = new List<Sample>();
						foreach (Sample item in samples)
						{
								// The placeholder name is compared in lower case, so
								// "NoImages.PNG" also counts as having no image.
								if ((item.forUpload && item.ImageLocal.ToLower() != "noimages.png") ||
										item.Combinations.Length >= 4) //si un Sample va para upload o si ya lo completo una sola vez
								{
										samplesUpload.Add(item);
								}
						}


						// Length > 3 is the same test as the Length >= 4 used for samples. A match
						// means a general evaluation has started capture but has not been
						// uploaded.
						CombinationsBD combinationsBD = (await dataService.GetCombinationBD(Assesment.Id)).Find(x => x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);
						




						//primera parte de mensages a mostrar

						if (_samples != null)
						{
								// This check reads the in-memory _samples list, not the database
								// list loaded above, so it reflects samples still held by the view
								// model.
								if (_samples.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																			 x.Combinations.Length < 4 && x.AssessmentId == Assesment.Id) != null)
								{

										IsVisibleMenssage1 = true;

								}
								else
								{
										IsVisibleMenssage1 = false;

								}

						}
						else
						{
								IsVisibleMenssage1 = false;

						}

						if (combinationsBD != null)//si hay una Ev. General en progreso de captura
						{
								IsVisibleMenssage2 = true;

						}
						else
						{
								IsVisibleMenssage2 = false;
						}





						// The third flag is taken as-is from SeeMensajeNoImageNoValue.
						IsVisibleMenssage3 = await SeeMensajeNoImageNoValue();


						//aqui preparo la segunda parte del mensaje
						Sample sUp = samplesUpload.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																						 x.Combinations.Length >= 4 && x.AssessmentId == Assesment.Id);



						// sUp is a database sample for this assessment that is both complete (four
						// or more combination characters) and has an image pending. It only
						// chooses the wording of the title.
						if (IsVisibleMenssage1 || IsVisibleMenssage2 || IsVisibleMenssage3)
						{
								if (sUp != null) //si hay Samples y Ev Completos
								{
										TitleUpload = "There are completed Samples, but there are also uncompleted Samples:";
								}
								else
								{
										TitleUpload = "There are uncompleted Samples:";
								}

							// The popup state and the trial code and evaluation number are all set
							// before PushAsync, so they hold their values when the popup appears.
							IsOkEdit = true;
							IsYesEdit = false;
							CodePopup = Assesment.CodeTrial;
							EvNumberPopup = Assesment.EvNumber;
							isPopupInfo = true;
							await Mopups.Services.MopupService.Instance.PushAsync(new PopupUploadMessageEdit(), true);

							return false;
								
						}
						else
						{
								// With no warnings, a complete sample still produces an
								// informational popup, and the method returns false so the caller
								// does not continue.
								if (sUp != null) //si hay Samples Completos sin mensajes
								{ 
										
										TitleUpload = "All Samples have been completed";

								

										IsOkEdit = true;
										IsYesEdit = false;
										CodePopup = Assesment.CodeTrial;
										EvNumberPopup = Assesment.EvNumber;
										isPopupInfo = true;
										await Mopups.Services.MopupService.Instance.PushAsync(new PopupUploadMessageEdit(), true);


										return false;
								}
								else
								{
										return true;
								}
						}
				}
				catch(Exception ex)
				{
					// The exception is logged and sent to App Center. Returning true means a
					// failure here never blocks the caller.
					Console.WriteLine(ex.ToString());
					Console.Write(ex.StackTrace);
						Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
						return true;
				}
    }

		/// <summary>
		/// Runs the same checks as ShowMessageBack but touches no UI state. Returns true only when
		/// all three checks are clear and _samples holds a complete sample with an image pending.
		/// It has no try/catch, so exceptions reach the caller.
		/// </summary>
		public async Task<bool> ShowMessageComplete()
		{

				bool comple1 = false;
				bool comple2 = false;
				bool b = false;
				CombinationsBD combinationsBD = (await dataService.GetCombinationBD(Assesment.Id)).Find(x => x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);



				// When _samples is null, comple1 stays false, and sUp below is null through the ?.
				// operator, so the method returns false.
				if (_samples != null)
				{
						if (_samples.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																	 x.Combinations.Length < 4 && x.AssessmentId == Assesment.Id) != null)
						{
		
								comple1 = true;

						}
						else
						{
							comple1 = false;

						}

				}

		

				if (combinationsBD != null)//si hay una Ev. General en progreso de captura
				{

					comple2 = true;

				}
				else
				{
					comple2 = false;
				}



				b = await SeeMensajeNoImageNoValue();


				//aqui preparo la segunda parte del mensaje
				Sample sUp = _samples?.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																				 x.Combinations.Length >= 4 && x.AssessmentId == Assesment.Id);

				// Example: the three checks are false and sUp is found, so the result is true. If
				// any one check is true, the result is false whatever sUp is.
				if (comple1 == false && comple2 == false && b == false)
				{
						if (sUp != null) //si hay Samples Completos sin mensajes
						{

								return true;
						}
						else
						{
								return false;
						}
				}
				else
				{
						return false;
				}
		}





		/// <summary>
		/// Builds listAssGetSer on the shared MainViewModel, collects the evaluation numbers that
		/// still have pending uploads, and then creates the AssessmentAnalysisViewModel.
		/// </summary>
		public async void GoEditAssAnalysis()
		{
				MainViewModel mainViewModel = MainViewModel.GetInstance();
				if (mainViewModel.TrialAssessments.listAssGetSer == null)
				{
						mainViewModel.TrialAssessments.listAssGetSer = new List<Assesment>();

				}

				// The list is cleared so it holds only the assessments chosen in this call. It is
				// created first when null so that Clear does not fail.
				mainViewModel.TrialAssessments.listAssGetSer.Clear(); //para que en el Id que me llegue me busque lo de assessment anlysis 
				string lAss = "";
				List<Assesment> assPenUp = new List<Assesment>();

				// When assesment is null, the method returns with the shared list already emptied.
				if (assesment == null)
				{
						return;

				}


					// Dates before today are always included and future dates are skipped. A date
					// equal to today is included for the current assessment, or for another one
					// when the user answers Yes.
					foreach (Assesment ass in mainViewModel.TrialAssessments.Assesments)
					{
							bool save = false;

						if (ass.EvDate.Date < DateTime.Now.Date)
						{
								mainViewModel.TrialAssessments.listAssGetSer.Add(ass);
								save = true;
						}
						else
						{
							if (ass.EvDate.Date == DateTime.Now.Date)
							{
								if (ass.Id == Assesment.Id)
								{
										mainViewModel.TrialAssessments.listAssGetSer.Add(ass);
										save = true;
								}
								else
								{
										// One prompt is shown for each other assessment whose
										// evaluation date is today.
										bool evToday = await Application.Current.MainPage.CustomDisplayAlert("Evaluation of Assessment " + ass.EvNumber + " is today.",
																							"Do you want to include it in the Assessment Analysis?", "Yes", "No");

										if (evToday)
										{
												mainViewModel.TrialAssessments.listAssGetSer.Add(ass);
												save = true;
										}
								}

							}
						}



						// An included assessment counts as pending when it has a sample with a
						// real image marked for upload, or an un-uploaded general combination.
						// Example: pending evaluations 2 and 5 give lAss " 2 , 5 ".
						if (save)
						{
							List<CombinationsBD> combination = await dataService.GetCombinationBD(ass.Id);
							CombinationsBD combinationsBD = combination.Find(x => x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);


							// Every assessment is looked up under the trial id of the current
							// assesment.
							List<Sample> samplesUpload = await dataService.GetSamplesBD(assesment.TrialId, ass.Id);
							Sample sUpPen = samplesUpload.Find(x => x.forUpload == true && x.ImageLocal.ToLower() != "noimages.png" && x.AssessmentId == ass.Id);

							if (sUpPen != null || combinationsBD != null)
							{
								if (lAss != "")
								{
										lAss = lAss + ",";
								}

								lAss = lAss + " " + ass.EvNumber + " ";
								assPenUp.Add(ass);

							}
						}


					}


					//FUNCION DE VERIFICAR CONEXION
					string urlAPI = Application.Current.Resources["UrlAPI"].ToString();
				// The reachability test uses the UrlAPI application resource. When it fails, the
				// user is warned that only local samples will be used.
				bool connection = await apiService.CheckConnectionAsync(urlAPI);
				if (!connection)
				{
						await Application.Current.MainPage.CustomDisplayAlert("App is working offline",
							"Assessment Analysis will manage only current Samples in the APP", "Accept");
				}




				// Both operands are plain booleans, so & gives the same result as &&. The online
				// path is taken only when something is pending and the server is reachable.
				if (lAss != "" & connection)
				{
						mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(trial, false);
						await mainViewModel.AssessmentAnalysis.getDataAssessment(assesment.TrialId, false);

						mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();

				}
				else
				{
						// In every other case the second constructor argument is true and
						// bValueServer is set after loading, before the defaults are applied.
						mainViewModel.AssessmentAnalysis = new AssessmentAnalysisViewModel(trial, true);

						await mainViewModel.AssessmentAnalysis.getDataAssessment(assesment.TrialId, false);
						mainViewModel.AssessmentAnalysis.bValueServer = true;

						mainViewModel.AssessmentAnalysis.LoadAssessmentAnalysisWithDefaultValues();
				}

		}



		/// <summary>
		/// The view model is created and assigned to MainViewModel before the page is pushed. Both
		/// steps run on the main thread because they touch navigation. PushAsync is not awaited,
		/// and the return only ends the lambda.
		/// </summary>
		public async void GoHeadMap()
		{

				MainViewModel mainViewModel = MainViewModel.GetInstance();

		


				MainThread.BeginInvokeOnMainThread(() =>
				{
						mainViewModel.EditAssessmentAnalysis = new EditAssessmentAnalysisViewModel(assesment, trial);
						Application.Current.MainPage.Navigation.PushAsync(new EditAssessmentAnalysisPage());

						return;
				});
		}





		public async void goUpload()
		{
			// Records whether this call pushed the edit popup, so that the catch block only pops a
			// popup it pushed itself.
			bool popupPushed = false;
			try
			{

				IsYesEdit = true;
				IndicatorMessageEdit = false;

				// The state of the upload icon gates the upload. The offline icon stops it with a
				// message, and the cancel icon means the assessment is a copy of one the server
				// does not have.
				if (IconUpload == "ic_upload_off.png")
				{
						await Application.Current.MainPage.CustomDisplayAlert("App is working offline",
									"Uploading is disabled when there is no connection with the SelraVan server", "Accept");
						return;
				}

				if (IconUpload == "ic_cancel.png")
				{
						await Application.Current.MainPage.CustomDisplayAlert("Error copy assessment: " + DateAssessment.Code,
									"The assessment: " + DateAssessment.Code +
									" couldn't be created because it is a copy of an Assessment which doesn`t exist in the server", "Accept");
						return;
				}


				List<Sample> samples = await dataService.GetSamplesBD(Assesment.TrialId, Assesment.Id);
				List<Sample> samplesUpload = new List<Sample>();
				foreach (Sample item in samples)
				{   
						if ((item.forUpload && item.ImageLocal.ToLower() != "noimages.png") ||
										item.Combinations.Length >= 4) //si un Sample va para upload o si ya lo completo una sola vez
						{
								samplesUpload.Add(item);
						}
				}


				CombinationsBD combinationsBD = (await dataService.GetCombinationBD(Assesment.Id)).Find(x=> x.IsUpload == false && x.IsImage == false && x.Combination.Length > 3);

				// samplesUpload is never null here. When nothing is pending, general views are
				// still uploaded, with typeUploadGB defaulting to "ASSESSMENT" and the current
				// trial id.
				if ((samplesUpload == null || samplesUpload.Count() < 1) && combinationsBD == null)
				{
					await Application.Current.MainPage.CustomDisplayAlert("Upload All Samples", "There are no Samples to upload", "Accept");

					if (typeUploadGB == null)
					{
							typeUploadGB = "ASSESSMENT";
							idTrialUploadGB = trial.Id;
					}

					await UploadAllGeneralViews(typeUploadGB, idTrialUploadGB, Assesment.Id, null);
							
						return;
				}





				//primera parte de mensages a mostrar

				if (_samples != null)
				{
						if (_samples.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																	 x.Combinations.Length < 4 && x.AssessmentId == Assesment.Id) != null)
						{

								IsVisibleMenssage1 = true;

						}
						else
						{
								IsVisibleMenssage1 = false;

						}

				}
				else
				{
						IsVisibleMenssage1 = false;

				}

				if (combinationsBD != null)//si hay una Ev. General en progreso de captura
				{
						IsVisibleMenssage2 = true;

				}
				else
				{
						IsVisibleMenssage2 = false;
				}

	

				

				IsVisibleMenssage3 = await SeeMensajeNoImageNoValue();


				//aqui preparo la segunda parte del mensaje
				Sample sUp = samplesUpload.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png" &&
																				 x.Combinations.Length >= 4 && x.AssessmentId == Assesment.Id);




				// Unlike ShowMessageBack, the third check counts only when a complete sample
				// exists. Example: if only the third check is true and sUp is null, the code falls
				// through to the upload.
				if (IsVisibleMenssage1 || IsVisibleMenssage2 || (IsVisibleMenssage3 && sUp != null))
				{
						if (sUp != null) //si hay Samples Completos sin mensajes
						{
								TitleUpload = "There are completed Samples, but there are also uncompleted Samples:";
						}
						else
						{
								TitleUpload = "There are uncompleted Samples:";
						}
						// The warning popup ends this call. Nothing is uploaded here.
						await Mopups.Services.MopupService.Instance.PushAsync(new PopupUploadMessage(), true);
					
					return;
				}




				
				if(_samples != null)
				{
						// Any in-memory sample with an image marked for upload qualifies, whatever
						// its combination count.
						Sample sUpPen = _samples.Find(x => x.forUpload && x.ImageLocal.ToLower() != "noimages.png");


						IsYesEdit = false;
						IsOkEdit = false;

						// IndicatorMessageEdit stays true while uploading and is reset to false
						// after UploadAll, or in the catch block.
						IndicatorMessageEdit = true;
						TitleUpload = "All Samples have been completed";
	
						CodePopup = Assesment.CodeTrial;
						EvNumberPopup = Assesment.EvNumber;

						if (sUpPen != null)
						{
								BoolUploadSample = true;
								await Mopups.Services.MopupService.Instance.PushAsync(new PopupUploadMessageEdit(), true);
								popupPushed = true;

						}
						else
						{
								// When no sample image is pending, the user is told so, and the
								// general images and videos are considered instead.
								await Application.Current.MainPage.CustomDisplayAlert("Upload All Samples", "There are no Samples to upload", "Accept");

								

								// Counts general images with a real image and general videos with
								// a non-null ImageLocal, both marked forUpload. Example: two such
								// images and one video give total 3.
								int total = 0;
								List<GeneralImage> generalImages = await LoadGeneralImageFromBD();
								List<GeneralVideo> generalVideos = await dataService.GetGeneralVideoBD(trial.Id, Assesment.Id);
								foreach (GeneralImage image in generalImages) //si hay alguno con forUpload en true (que se puede quedar pendiente de subir) y con foto diferente a la Default
								{
										if (image.forUpload && image.ImageLocal.ToLower() != "noimages.png")
										{
												total++;
										}
								}

								foreach (GeneralVideo video in generalVideos)
								{
										if (video.forUpload && video.ImageLocal != null)
										{
												total++;
										}
								}






								if (total == 0)
								{
										await Application.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
										return;
								}


			


		


								// The assessment list is reloaded and the index reset to 0 before
								// the general-view upload is started.
								ListAssessment = await dataService.GetAssessmentBD(Assesment.TrialId, Assesment.Id);
								IndListAss = 0;
							
								await goUploadImaVidGenAssessment(Assesment.TrialId, Assesment.CodeTrial, Assesment.EvNumber);


							return;
						}



						// After UploadAll, the popup is popped only when this branch pushed it and
						// the popup stack is not empty.
						await this.UploadAll();
						if (sUpPen != null)
						{
								if (Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
								{
										await Mopups.Services.MopupService.Instance.PopAsync(true);
										
								}
								
						}

				    IsYesEdit = true;
				    IndicatorMessageEdit = false;


				}
				else
				{




							// When _samples is null, the code skips the sample upload and runs the
							// same general image and video count as above.
							int total = 0;
							List<GeneralImage> generalImages = await LoadGeneralImageFromBD();
							List<GeneralVideo> generalVideos = await dataService.GetGeneralVideoBD(trial.Id, Assesment.Id);
							foreach (GeneralImage image in generalImages) //si hay alguno con forUpload en true (que se puede quedar pendiente de subir) y con foto diferente a la Default
							{
									if (image.forUpload && image.ImageLocal.ToLower() != "noimages.png")
									{
											total++;
									}
							}

							foreach (GeneralVideo video in generalVideos)
							{
									if (video.forUpload && video.ImageLocal != null)
									{
											total++;
									}
							}






							if (total == 0)
							{
									await Application.Current.MainPage.DisplayAlert("Upload General Views", "There are no General Images or Videos to upload", "Accept");
									return;
							}


							

							ListAssessment = await dataService.GetAssessmentBD(Assesment.TrialId, Assesment.Id);
							IndListAss = 0;
							await goUploadImaVidGenAssessment(Assesment.TrialId, Assesment.CodeTrial, Assesment.EvNumber);

						



				}

			}
			catch(Exception ex)
			{
					// Errors are logged and reported to App Center, and the user is told the upload failed.
					Console.WriteLine(ex.ToString());
					Console.Write(ex.StackTrace);
					Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

					// The flags are restored to their idle values so the screen is usable again
					// after a failure.
					IsYesEdit = true;
					IndicatorMessageEdit = false;
					// The cleanup popup and alert are wrapped in their own try, so an error there
					// is only reported to App Center.
					try
					{
							if (popupPushed && Mopups.Services.MopupService.Instance.PopupStack.Count > 0)
							{
									await Mopups.Services.MopupService.Instance.PopAsync(true);
							}
							await Application.Current.MainPage.CustomDisplayAlert("Upload All Samples", "The upload could not be completed", "Accept");
					}
					catch (Exception ex2)
					{
							Microsoft.AppCenter.Crashes.Crashes.TrackError(ex2);
					}
			}
		}
}
