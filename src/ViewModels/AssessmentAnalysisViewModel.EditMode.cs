/*
 * Runs the edit, save and exit flow of the assessment analysis grid, using icon file name strings
 * (IconEditVal, IconSumAve, IconCamera, IconOrdList) as the mode state. In the "ic_create.png"
 * state GoEditVal disables the other commands, rebuilds the grid columns and calls
 * PutTableAnalysisWithSamples to show editable entries. In the "ic_save.png" state it walks the
 * grid entries, reads plot, sample and treatment from each row label, merges the typed value into
 * a JSON combination array and writes it through dataService. SaveValueGrid, SaveValueGridOrd and
 * ExitValueGrid ask the user, restore the icons and redraw with PutTableAnalysis. IsRunning is
 * checked first by the commands and set before long work, so a second tap returns early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using MiroLix.Common;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Models;
using MiroLix.Models.AppSettings;
using MiroLix.Models.AssCombination;
using MiroLix.Models.Base;
using MiroLix.Models.Enum;
using MiroLix.Models.Order;
using MiroLix.Models.Speech.Enum;
using MiroLix.Views;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Mopups.Services;
using Newtonsoft.Json;
using SkiaSharp;
using static MiroLix.ViewModels.SettingAssessmentViewModel;

namespace MiroLix.ViewModels
{
	public partial class AssessmentAnalysisViewModel : NotifyModel, INotifyPropertyChanged
	{
		#region Comands
		public async Task GoSumAve()
		{
			try
			{
				if (IsRunning) { return; }
				// "ic_fullscreen.png" is the value GoEditVal gives IconSumAve while editing, so
				// the sum/average toggle is blocked in edit mode.
				if (IconSumAve != "" && IconSumAve != "ic_fullscreen.png")
				{
					IsRunning = true;

					// Flips between the two icons, then PutTableAnalysis redraws the table for the
					// new mode.
					if (IconSumAve == "suma.png") { IconSumAve = "ic_media.png"; }
					else { IconSumAve = "suma.png"; }
					await PutTableAnalysis();
				}
				else if (IconSumAve == "ic_settings_backup.png") { await GoOrderList(); }
			}
			catch (Exception ex)
			{


				// Errors are logged and reported to App Center Crashes but not rethrown, so the
				// command caller always completes.
				System.Console.WriteLine(ex.ToString());
				System.Console.Write(ex.StackTrace);
				Crashes.TrackError(ex);
			}

		}

		public async Task GoInit()
		{
			// Speech recognition is paused before any prompt or navigation below.
			await PauseSpeechRecognition(false);

			// The save icon means edit mode with pending values, so the user is asked to save or
			// discard before leaving.
			if (IconEditVal == "ic_save.png")
			{
				await SaveValueGrid();
				TextPST = "P-T";
			}
			else if (IconEditVal == "ic_fullscreen.png" && IsChangeValues)
			{
				TextPST = "P-T";
				await ExitValueGrid();
			}
			else
			{
				// The edit assessment view model and its carousel are rebuilt before the page is
				// popped, so the page underneath shows current data.
				await MainViewModel.GetInstance().EditAssessment.EditAssessmentViewModelNew(MainViewModel.GetInstance().EditAssessment.Assesment, MainViewModel.GetInstance().EditAssessment.trial);
				await MainViewModel.GetInstance().EditAssessment.AddDataCarosuel();
				await Application.Current.MainPage.Navigation.PopAsync(false);
				MainViewModel.GetInstance().GoTrialAssessmentsViewModel();
			}
		}

		public async Task ComGoEditVal()
		{
			// Thin command wrapper around GoEditVal.
			await GoEditVal();
			
		}


		// Este método se ejecutará cuando se haga click en el entry.
		private void Entry_Focused(object sender, FocusEventArgs e)
		{
			// The custom keypad is shown only when speech is not listening, so spoken input and
			// the keypad are not active together.
			if (SpeechStatus != SpeechStatusTypeEnum.Listening)
			{
				VisibleKey = true;
			}
			// entrySel is kept so SaveValueGrid can trim its trailing separator and
			// SelectGridEntry can highlight it.
			entrySel = (MyEntry)sender;
			entrySel.SelectionLength = 0;
			entrySel.Unfocus();//quitar la selección de texto en el entry
			SelectGridEntry(entrySel);
		}

		public async Task GoEditVal()
		{
			try
			{
				if (IsRunning)
				{
					return;
				}
				// Leaving the fullscreen state hides the speech panel and re-enables the order
				// list icon; the create branch below disables it again.
				if (IconEditVal != "ic_fullscreen.png")
				{
					ShowSpeechInfo = false;
					IconOrdList = "ic_order_list.png";
				}
				// Both locals are reused: in the create branch they track the last matched
				// assessment id and first trial id, in the save branch oldIdAss holds the
				// combination id and idTrial is reset to 0.
				long oldIdAss = 0;
				long idTrial = 0;
				if (IconEditVal == "ic_create.png")
				{
					// Entering edit mode: camera, order list and sum/average icons become
					// fullscreen so their commands return early, and the grids are cleared for
					// PutTableAnalysisWithSamples to rebuild.
					TextPST = "P-S-T";
					IconCamera = "ic_fullscreen.png";
					IconOrdList = "ic_fullscreen.png";
					IsChangeValues = true;
					allPlotTrainGrid.Children.Clear();
					allPlotTrainGrid.ColumnDefinitions.Clear();
					allRowGrid.Children.Clear();
					allCabeceraGrid.Children.Clear();
					allCabeceraGrid.ColumnDefinitions.Clear();
					IconEditVal = "ic_fullscreen.png";
					// OldSumAve keeps the sum/average icon so SaveValueGrid and ExitValueGrid can
					// restore it.
					OldSumAve = IconSumAve;
					IconSumAve = "ic_fullscreen.png";
					IsRunning = true;

					// Verifica la configuración de ubicación del trial
					if (await _trialPositionService.TrialNeedSetPosition(trial.Id))
					{
						var result = await Application.Current.MainPage.CustomDisplayAlert("Trial Location", "The Trial Location is going to be set to your current location, do you agree?", "YES", "NO");
						_trialPositionService.SetTrialNeedPosition(trial.Id, result);
					}

					//Columnas
					foreach (AssCombinationOrderCombinationModel wrapper in AssCombinationSelectorData.FinalCombinationsOrderedList)
					{
						// One 100-wide column per ordered combination in both header and plot
						// grids, so column positions follow FinalCombinationsOrderedList order.
						allCabeceraGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 100 });
						allPlotTrainGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = 100 });
						string ass2aux = wrapper.CombinationData.Assessment.EvNumber;
						foreach (Assesment assAux in Assesments)
						{
							// Takes the first assessment with this EvNumber whose id differs from
							// the previous match.
							if (assAux.EvNumber == ass2aux && oldIdAss != assAux.Id)
							{
								if (idTrial == 0)
								{
									idTrial = assAux.TrialId;
								}
								oldIdAss = assAux.Id;
								break;
							}
						}
					}
					// Speech info is shown in the waiting state only after the editable table is
					// built.
					await PutTableAnalysisWithSamples();
					ShowSpeechInfo = true;
					SpeechStatus = SpeechStatusTypeEnum.Waiting;
				}

				// Save pass: every combination is crossed with every assessment, and values are
				// written only for assessments with the same EvNumber dated today.
				if (IconEditVal == "ic_save.png")
				{
					idTrial = 0;
					IsRunning = true;
					foreach (AssCombinationOrderCombinationModel wrapper in AssCombinationSelectorData.FinalCombinationsOrderedList)
					{
						string labelASS2Text = wrapper.CombinationData.Assessment.EvNumber;
						string labelAss3Text = wrapper.CombinationData.Combination.DisplayData;
						foreach (Assesment ass2 in Assesments)
						{
							List<Sample> samples = new List<Sample>();
							// Samples are read from the database for each assessment before the
							// EvNumber filter is applied.
							samples = await dataService.GetSamplesBD(ass2.TrialId, ass2.Id);
							//Filas
							if (ass2.EvNumber == labelASS2Text && idTrial != ass2.Id)
							{
								// Only assessments dated today are written; values typed for
								// assessments from other days are not saved.
								if (ass2.EvDate.Date == DateTime.Now.Date)
								{
									oldIdAss = 0;
									// oldIdAss becomes the IdCombGr of the entry matching this
									// assessment and the combination text, and stays 0 when none
									// matches.
									foreach (var item in listCombinations)
									{
										if (ass2.Id == item.idAss && labelAss3Text == item.DisplayData)
										{
											oldIdAss = item.IdCombGr;
											break;
										}

									}
									// numRowGrid follows allRowGrid labels by position and wraps
									// at the label count, so child nInt pairs with label nInt
									// modulo the count; with 4 labels, child 5 pairs with label 1.
									int numRowGrid = 0;
									for (int nInt = 0; nInt < allPlotTrainGrid.Children.Count; nInt++)
									{
										if (numRowGrid >= allRowGrid.Children.Count)
										{
											numRowGrid = 0;
										}
										MyEntry entryTxt = allPlotTrainGrid.Children.ElementAt(nInt) as MyEntry;
										if (entryTxt != null)
										{
											entryTxt.SetBinding(VisualElement.IsFocusedProperty, new Binding("Entry_Focused"));
											// An entry belongs to this combination when its
											// Placeholder contains the combination's DisplayData.
											if (entryTxt != null && entryTxt.Placeholder.Contains(labelAss3Text))
											{
												Label label = new Label();
												label = allRowGrid.Children.ElementAt(numRowGrid) as Label;
												// The label text is read as "plot-sample-treatment":
												// "12-3-104" gives nPlot "12", nSampT "3-104",
												// nSample "3" and nTreatment "104".
												if (label != null && label.Text.Length > 4)
												{
													string nPlot = label.Text.Substring(0, label.Text.IndexOf("-"));
													string nSampT = label.Text.Substring(label.Text.IndexOf("-") + 1);
													string nSample = nSampT.Substring(0, nSampT.IndexOf("-"));
													string nTreatment = nSampT.Substring(nSampT.IndexOf("-") + 1);
													string vComb = entryTxt.Text;
													long prId = 0;
													string prName = "";
													// The part rated whose Name appears in the
													// combination text is used; if several match, the
													// last one wins.
													foreach (PartRated item in ass2.PartsRated)
													{
														if (labelAss3Text.Contains(item.Name))
														{
															prId = item.Id;
															prName = item.Name;
														}
													}
													// int.Parse throws on a non-numeric label part; the
													// outer catch then ends the whole save with
													// IconEditVal still "ic_save.png", which callers
													// read as failure.
													Sample sample = samples.Find(x => x.PlotNumber == int.Parse(nPlot) && x.SampleNumber == int.Parse(nSample) && x.PartRatedId == prId);
													// Stored combination JSON is read with the current
													// culture's number rules.
													JsonSerializerSettings settings = new JsonSerializerSettings
													{
														Culture = System.Globalization.CultureInfo.CreateSpecificCulture(System.Globalization.CultureInfo.CurrentCulture.Name),
													};
													// The sample has a stored image (ImageLocal not
													// empty and not "noimages.png"), so the combination
													// is written linked to that sample with IsImage
													// true.
													if (sample != null && sample.ImageLocal != null && sample.ImageLocal.ToLower() != "noimages.png" && sample.ImageLocal != "")
													{ //Hay imagen guardada, solo modificar la combinacion
														bool exist = false;
														// The JSON array is built by hand: the edited id
														// takes the typed value, other ids keep theirs,
														// missing ones become value 0 with missing true.
														// With stored ids 5 = 2.5 and 7 missing, oldIdAss 5
														// and entry "3,1", the result is [{"id":5,
														// "value":3.1},{"id":7, "value":0,"missing":true}].
														string combinationJson = "[";
														if (sample.Combinations != null)
														{
															foreach (var value in JsonConvert.DeserializeObject<CombinationValue[]>(sample.Combinations, settings))
															{
																string valAux = "";
																if (oldIdAss == value.Id)
																{
																	valAux = vComb;
																	exist = true;
																}
																else
																{
																	valAux = value.Missing == true ? "." : value.Value.ToString();
																}
																// Commas become dots so decimals written straight
																// into the JSON text keep a valid number format.
																valAux = valAux.Replace(',', '.');
																// An emptied entry drops its id from the array,
																// which is how a value is cleared.
																if (valAux == "")
																{
																	continue;
																}
																if (combinationJson.Length > 2)
																{
																	combinationJson = combinationJson + ",";
																}

																if (valAux == ".")
																{
																	combinationJson = combinationJson + "{\"id\":" + value.Id.ToString() + ", \"value\":" + "0" + ",\"missing\":true}";
																}
																else
																{
																	combinationJson = combinationJson + "{\"id\":" + value.Id.ToString() + ", \"value\":" + (valAux) + "}";
																}
															}
														}
														// The edited id was not stored yet, so it is
														// appended; a lone "." is written as missing.
														if (!exist && vComb != "")
														{
															if (combinationJson.Length > 2)
															{
																combinationJson = combinationJson + ",";
															}
															vComb = vComb.Replace(',', '.');
															if (vComb == ".")
															{
																combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + "0" + ",\"missing\":true}";
															}
															else
															{
																combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + (vComb) + "}";
															}
														}
														combinationJson = combinationJson + "]";

														// Writes when the entry has text, or when it was
														// cleared but the id existed, so the removal is
														// persisted.
														if (entryTxt.Text != "" || (entryTxt.Text == "" && exist))
														{
															CombinationsBD imageCombination = new CombinationsBD()
															{
																AssessmentId = ass2.Id,
																NumSample = long.Parse(nSample),
																NumPlot = long.Parse(nPlot),
																NumTreatment = long.Parse(nTreatment),
																PlotId = sample.PlotId,
																PartRated = prName,
																PartRateId = prId,
																IsImage = true,
																IsUpload = false,
																Combination = combinationJson
															};
															await dataService.InserOrReplaceCombinationWithSample(imageCombination, ass2.Id, sample.PlotNumber, sample.SampleNumber, sample.PartRatedId);
														}
													}
													else
													{ //NO hay imagen guardada, la foto la tomaria ahora asi que aun no hemos cogido la combinacion
														// No image yet: the value goes into the combination
														// record matched by plot, sample and part rated.
														bool exit = false;
														List<CombinationsBD> combinationsList=await dataService.GetCombinationInfo(ass2.Id);
														CombinationsBD combBD = combinationsList.Find(x => x.NumPlot == int.Parse(nPlot) && x.NumSample == int.Parse(nSample) && x.PartRateId == prId);
														string combinationJson = "[";
														if (combinationsList != null)
														{ //tenemos combinaciones existentes de alguna forma
															if (combBD != null)
															{//Existe la combinacion de la foto
																// Uploaded records are left as they are; numRowGrid
																// is advanced here because continue skips the
																// increment at the end of the loop.
																if (combBD.IsUpload)
																{
																	numRowGrid++;
																	continue;
																}
																foreach (var value in JsonConvert.DeserializeObject<CombinationValue[]>(combBD.Combination, settings))
																{
																	string valAux = "";
																	if (oldIdAss == value.Id)
																	{
																		valAux = vComb;
																		exit = true;
																	}
																	else
																	{
																		valAux = value.Value.ToString();
																	}
																	valAux = valAux.Replace(',', '.');
																	if (valAux != "")
																	{
																		if (combinationJson.Length > 2)
																		{
																			combinationJson = combinationJson + ",";
																		}
																		// A stored missing flag is kept for ids other than
																		// the edited one, and a typed "." also marks
																		// missing.
																		if ((value.Missing.HasValue && value.Missing.Value && oldIdAss != value.Id) || valAux == ".")
																		{
																			combinationJson = combinationJson + "{\"id\":" + value.Id.ToString() + ", \"value\":" + "0" + ",\"missing\":true}";
																		}
																		else
																		{
																			combinationJson = combinationJson + "{\"id\":" + value.Id.ToString() + ", \"value\":" + (valAux) + "}";
																		}
																	}
																}
																if (!exit && vComb != "")
																{
																	if (combinationJson.Length > 2)
																	{
																		combinationJson = combinationJson + ",";
																	}
																	vComb = vComb.Replace(',', '.');
																	if (vComb == ".")
																	{
																		combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + "0" + ",\"missing\":true}";
																	}
																	else
																	{
																		combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + (vComb) + "}";
																	}

																}
															}
															else
															{
																// No stored record: the array holds only the typed
																// value, or stays empty when the entry is blank.
																if (vComb != "")
																{
																	vComb = vComb.Replace(',', '.');
																	if (vComb == ".")
																	{
																		combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + "0" + ",\"missing\":true}";
																	}
																	else
																	{
																		combinationJson = combinationJson + "{\"id\":" + oldIdAss.ToString() + ", \"value\":" + (vComb) + "}";
																	}

																}
															}
															combinationJson = combinationJson + "]";
														}
														CombinationsBD valuesCombination = new CombinationsBD();
														valuesCombination.AssessmentId = ass2.Id;
														valuesCombination.NumSample = long.Parse(nSample);
														valuesCombination.NumPlot = long.Parse(nPlot);
														valuesCombination.NumTreatment = long.Parse(nTreatment);
														// Without a sample the plot id is looked up from the
														// trial's plots by number.
														valuesCombination.PlotId = GetPlotId(long.Parse(nPlot)); //se buscaria entre los plots
														valuesCombination.PartRateId = prId;
														valuesCombination.PartRated = prName;
														valuesCombination.IsImage = false;
														valuesCombination.IsUpload = false;
														valuesCombination.Combination = combinationJson;
														// Length above 4 means the array has at least one
														// element ("[]" has length 2); an emptied array is
														// still written when exit shows the edited id
														// existed before.
														if (valuesCombination.Combination.Length > 4 && prId != 0)
														{
															await dataService.InserOrReplaceCombination(valuesCombination);
														}
														else if (exit && prId != 0)
														{
															await dataService.InserOrReplaceCombination(valuesCombination);
														}
													}
												}
											}
										}
										numRowGrid++;
									}
								}
							}

						}
					}
					// IconEditVal leaves "ic_save.png" only when the loop finishes, so
					// SaveValueGrid and SaveValueGridOrd can detect a failed save from it.
					IsRunning = false;
					IconEditVal = "ic_fullscreen.png";
					await Application.Current.MainPage.DisplayAlert("", "Values have been saved.", "Accept");
				}
			}
			catch (Exception ex)
			{
				IsRunning = false;
				System.Console.WriteLine(ex.ToString());
				System.Console.Write(ex.StackTrace);
				Crashes.TrackError(ex);
			}

		}

		public async Task SaveValueGrid()
		{
			MainViewModel mm = MainViewModel.GetInstance();
			// Redondear o truncar el valor en el Entry seleccionado
			if (mm.AssessmentAnalysis.entrySel != null && mm.AssessmentAnalysis.entrySel.Text != null && mm.AssessmentAnalysis.entrySel.Text.Length > 1)
			{
				if (mm.AssessmentAnalysis.entrySel.Text.EndsWith('.') || mm.AssessmentAnalysis.entrySel.Text.EndsWith(','))
				{
					mm.AssessmentAnalysis.entrySel.Text = mm.AssessmentAnalysis.entrySel.Text.Substring(0, mm.AssessmentAnalysis.entrySel.Text.Length - 1);
				}
			}
			var action = await Application.Current.MainPage.CustomDisplayActionSheet("Do you want to save values?", "", "", new string[] { "Save", "Discard", "Cancel" });
			// Closing or cancelling the sheet leaves edit mode and the keypad unchanged.
			if (action == null || action == "Cancel") { return; }
			VisibleKey = false;
			if (action == "Save")
			{
				// GoEditVal runs the save pass because IconEditVal is still "ic_save.png"; if
				// IsRunning is already set it returns at once and the check below reports failure.
				await GoEditVal();//ASI SE GUARDARA GOEDITVAL FUN
				if (IconEditVal == "ic_save.png")
				{
					await Application.Current.MainPage.DisplayAlert("", "Values could not be saved.", "Accept");
					return;
				}
				IconEditVal = "ic_create.png";
				IconCamera = "ic_camera.png";
				MensSavedFalse = false;
				IconSumAve = OldSumAve;
				IsRunning = true;
				await TryPopAsyncMopupService();
				await PutTableAnalysis();
			}
			// Discard restores the same icons as Save but writes nothing before redrawing.
			if (action == "Discard")
			{
				IconEditVal = "ic_create.png";
				IconCamera = "ic_camera.png";
				MensSavedFalse = false;
				IconSumAve = OldSumAve;
				IsRunning = true;
				await TryPopAsyncMopupService();
				await PutTableAnalysis();
			}
		}

		/// <summary>
		/// Returns true only after a successful save, so GoOrderList opens the order popup only
		/// then.
		/// </summary>
		public async Task<bool> SaveValueGridOrd()
		{
			var result = await Application.Current.MainPage.DisplayAlert("Data will be saved before sorting the list by other criteria.", "Do you want to save data?", "Accept", "Cancel");
			if (result)
			{

				await GoEditVal();//ASI SE GUARDARA GOEDITVAL FUN
				if (IconEditVal == "ic_save.png")
				{
					await Application.Current.MainPage.DisplayAlert("", "Values could not be saved.", "Accept");
					return false;
				}
				MensSavedFalse = false;
				IsRunning = true;
				await TryPopAsyncMopupService();
				await PutTableAnalysis();
				return true;
			}
			return false;
		}


		public async Task ExitValueGrid()
		{

			// Exit prompt for edit mode without pending values; only "Accept" stops speech and
			// restores the view icons.
			var action = await Application.Current.MainPage.CustomDisplayActionSheet("All values were already saved.", "", "", new string[] { "Accept", "Cancel" });
			if (action == "Cancel")
			{
				return;
			}
			if (action == "Accept")
			{
				VisibleKey = false;
				_speechRecognitionManager.StopSpeechRecognition();
				SpeechStatus = SpeechStatusTypeEnum.NotDefined;
				ShowSpeechInfo = false;
				IconOrdList = "ic_order_list.png";
				IconEditVal = "ic_create.png";
				IconCamera = "ic_camera.png";
				MensSavedFalse = false;
				IconSumAve = OldSumAve;
				IsRunning = true;
				await TryPopAsyncMopupService();
				await PutTableAnalysis();
			}
		}

		public long GetPlotId(long numPlot)
		{
			try
			{
				// Returns the Id of the first plot with this number, or 0 when no plot matches or
				// the lookup throws.
				List<Plot> plots = this.trial.Plots.OrderBy(p => p.Number).ToList();
				foreach (var item in plots)
				{
					if (item.Number == numPlot)
					{
						return item.Id;
					}
				}
				return 0;
			}
			catch (Exception ex)
			{
				System.Console.WriteLine(ex.ToString());
				System.Console.Write(ex.StackTrace);
				Crashes.TrackError(ex);
				return 0;
			}
		}

		public async Task GoCameraCommand()
		{
			try
			{
				if (IsRunning)
				{
					return;
				}
				// The camera is blocked while a previous call is waiting or while edit mode has
				// set the fullscreen icon.
				if (IsWaiting == true || IconCamera == "ic_fullscreen.png") { return; }
				IsWaiting = true;

				// On Android a location is required: the last known fix is tried first, then a
				// fresh one.
				if (DeviceInfo.Current.Platform == DevicePlatform.Android)
				{
					Location location = await Geolocation.GetLastKnownLocationAsync();
					if (location == null)
					{
						location = await Geolocation.GetLocationAsync();
					}
					if (location == null)
					{
						await Application.Current.MainPage.DisplayAlert("Location data is required to take pictures.", "Please activate Location option in your mobile phone", "Accept");
						IsWaiting = false;
						return;
					}
				}
				MainViewModel mainViewModel = MainViewModel.GetInstance();
				AppSettingsDataModel appSettings = await _appSettingsService.GetAppSettings();
				mainViewModel.EditAssessment.isAuto = appSettings.AutomaticControlSamplesPerPlot;
				// With automatic samples-per-plot control on, sample images enabled and every plot
				// complete, no camera is opened.
				if (mainViewModel.EditAssessment.isAuto && mainViewModel.EditAssessment.IsComplentsSamplesPlots() && mainViewModel.EditAssessment.IsSampleImages)
				{
					await Application.Current.MainPage.DisplayAlert("Plots completed", "All the samples in all SSU/ PR options are completed", "Accept");
					IsWaiting = false;
					return;
				}
				int numPlot = 0;
				List<string> nPlots = new List<string>();
				if (mainViewModel.EditAssessment.isSampleImages)
				{
					// When PlotCarrusel is "__" numPlot stays 0; otherwise it must parse as an
					// integer or the outer catch handles it.
					if (mainViewModel.EditAssessment.PlotCarrusel != "__")
					{
						numPlot = int.Parse(mainViewModel.EditAssessment.PlotCarrusel);
					}
					foreach (Plot item in this.trial.Plots.OrderBy(p => p.Number).ToList())
					{
						nPlots.Add(item.Number.ToString());
					}
				}
				// A default camera model is created first when none exists and is replaced below
				// by one built from the assessment, trial, plots and part rated.
				if (mainViewModel.Camera == null)
				{
					mainViewModel.Camera = new CameraViewModel();
				}
				await Task.Delay(10);

				// Verifica la configuración de ubicación del trial
				if (await _trialPositionService.TrialNeedSetPosition(trial.Id))
				{
					var result = await Application.Current.MainPage.CustomDisplayAlert("Trial Location", "The Trial Location is going to be set to your current location, do you agree?", "YES", "NO");
					_trialPositionService.SetTrialNeedPosition(trial.Id, result);
				}

				mainViewModel.Camera = new CameraViewModel(mainViewModel.EditAssessment.Assesment, mainViewModel.EditAssessment._samples, this.trial, nPlots, numPlot, (mainViewModel.EditAssessment.PRCarrusel), mainViewModel.EditAssessment.IsSampleImages); //Con esto hacemos la camara con el assessment
				// The pause keeps IsWaiting set for 1 s, or 5 s on iOS, so repeated taps during
				// camera start return early.
				int auxDelay = 1000;
				if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
				{
					auxDelay = 5000;
				}
				await Task.Delay(auxDelay);
			}
			catch (FeatureNotEnabledException)
			{
				// Handle not enabled on device exception
				await Application.Current.MainPage.DisplayAlert("Location data is required to take pictures.", "Please activate Location option in your mobile phone", "Accept");
				// Geolocation throws FeatureNotEnabledException when location services are off;
				// the finally below clears IsWaiting on every path as well.
				IsWaiting = false;
			}
			catch (Exception ex)
			{
				Console.WriteLine("\t\t\tERROR open camera: {0}", ex.Message);
				Crashes.TrackError(ex);
			}
			finally
			{
				IsWaiting = false;
			}
		}

		private void ShowAlertWithImage(string imag)
		{
			// Calls made while order settings load are ignored, so setting the order flags below
			// pushes no image popup.
			if (!_loadingSettings)
			{
				alertPage.NewImag(imag);
				// The push is not awaited, so this method returns before the popup is shown.
				MopupService.Instance.PushAsync(alertPage, true);
			}
		}

		private async Task LoadAssessmentOrderSettings()
		{
			try
			{
				// The callback is set before any flag, so flag changes made during loading already
				// reach ShowAlertWithImage and are skipped.
				_loadingSettings = true;
				AnalysisOrderData.ActionShowImage = ShowAlertWithImage;
				var appSetting = await _appSettingsService.GetAppSettings();
				// Each stored order maps to one flag; any other value falls back to plot number
				// order.
				switch (appSetting.OrderDataEntry)
				{
					case OrderDataEntryEnum.GrowingPlotNumber:
						AnalysisOrderData.IsOrderPlotNumber = true;
						break;
					case OrderDataEntryEnum.GrowingTreatmentNumber:
						AnalysisOrderData.IsOrderGrowingTreatmentNumber = true;
						break;
					case OrderDataEntryEnum.AcrossBlocks:
						AnalysisOrderData.IsOrderAcrossBlocks = true;
						break;
					case OrderDataEntryEnum.WithinBlocks:
						AnalysisOrderData.IsOrderReplicates = true;
						break;
					case OrderDataEntryEnum.SerpentineAcrossBlocks:
						AnalysisOrderData.IsOrderSerpentineAcross = true;
						break;
					case OrderDataEntryEnum.SerpentineWithinBlocks:
						AnalysisOrderData.IsOrderSerpentineReplicates = true;
						break;
					default:
						AnalysisOrderData.IsOrderPlotNumber = true;
						break;
				}

			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				Crashes.TrackError(ex);
			}
			finally
			{
				// The loading flag is cleared even if reading settings fails, so later image
				// alerts still show.
				_loadingSettings = false;
			}
		}

		/// <summary>
		/// async void: the caller does not wait for the popup, and failures are caught here because
		/// they cannot reach the caller.
		/// </summary>
		private async void ShowOrderList()
		{
			try
			{
				await MopupService.Instance.PushAsync(new PopupOrderPlotTream(), true);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				Crashes.TrackError(ex);
			}
		}

		public async Task GoOrderList()
		{
			try
			{
				if (IsRunning)
				{
					return;
				}
				// Works only while the order list icon is enabled; with pending edits the values
				// are saved first and the list opens only if that save succeeds.
				if (IconOrdList == "ic_order_list.png")
				{
					if (IconEditVal == "ic_save.png")
					{
						bool result = await SaveValueGridOrd();
						if (result)
						{
							ShowOrderList();
						}
					}
					else
					{
						ShowOrderList();
					}
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				System.Console.Write(ex.StackTrace);
				Crashes.TrackError(ex);
			}
		}

		#endregion Comands
	}
}
