/*
 * Handles the values typed or spoken into the assessment grid, and the voice commands that move
 * through that grid. SaveCurrentGridItem merges one entry's text into a hand-built JSON array of
 * combination values and stores it through dataService. The image-backed path and the plain path
 * store it differently. SetValueMissing and SetValueNumber apply a recognized value to the
 * selected cell, normalize it with GetEntryStringFromatted, write it to the entry on the main
 * thread and then speak it back. ApplyAction and ApplyActionNavigation dispatch commands according
 * to SpeechStatus, and the navigation helpers locate cells by column and row in
 * _speechItemsModel.ListGridItems and hand them to SelectNewItem.
 */
using MiroLix.Common.Services;
using MiroLix.Helpers;
using MiroLix.Interfaces;
using MiroLix.Interfaces.Managers;
using MiroLix.Interfaces.Speech;
using MiroLix.Models;
using MiroLix.Models.KeyboardSettings;
using MiroLix.Models.Speech;
using MiroLix.Models.Speech.Enum;
using MiroLix.Models.Speech.Settings;
using MiroLix.ViewModels.Speech;
using MiroLix.Views.Speech;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Win32;
using Mopups.Services;
using Newtonsoft.Json;
using OxyPlot;
using System.ComponentModel;
using System.Globalization;
using static Microsoft.Maui.ApplicationModel.Permissions;

namespace MiroLix.ViewModels
{
	public partial class AssessmentAnalysisViewModel : Models.Base.NotifyModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Uses async void, so callers cannot await it, and exceptions are only logged here. The
		/// semaphore lets one save run at a time, so two overlapping saves cannot both read the
		/// same stored combination and overwrite each other's merge. The finally block releases it
		/// on every exit, including the early return for uploaded records.
		/// </summary>
		private async void SaveCurrentGridItem(MyEntry currentSelectedEntryGridItem)
		{
			await _saveDbItemGridValueSemaphore.WaitAsync();
			try
			{
				if (currentSelectedEntryGridItem != null)
				{
					var itemBc = currentSelectedEntryGridItem.BindingContext as SpeechGridModel;
					if (itemBc != null)
					{
						long nPlot = itemBc.PlotData.Number;
						int nSample = itemBc.SampleNumber;
						long nTreatment = itemBc.PlotData.TreatNumber;
						string vComb = currentSelectedEntryGridItem.Text;

						long prId = itemBc.CombinationData.PartRatedId;
						string prName = itemBc.CombinationData.PartRatedName;
						// Loads every sample of the trial and assessment, then picks the one whose
						// plot number, sample number and part-rated id all match this cell.
						var sampleData = (await dataService.GetSamplesBD(itemBc.CombinationData.Assessment.TrialId, itemBc.CombinationData.Assessment.Id)).Find(x => x.PlotNumber == nPlot && x.SampleNumber == nSample && x.PartRatedId == prId);
						var settings = new JsonSerializerSettings
						{
							Culture = CultureInfo.CreateSpecificCulture(CultureInfo.CurrentCulture.Name)
						};
						long valIdComGr = itemBc.CombinationData.Combination.IdCombGr;
						// A sample counts as image-backed only when its local image name is
						// non-empty and is not "noimages.png" in any letter case. Those samples
						// are saved with InserOrReplaceCombinationWithSample.
						if (sampleData != null && sampleData.ImageLocal != null && sampleData.ImageLocal.ToLower() != "noimages.png" && sampleData.ImageLocal != "")
						{
							bool exit = false;
							// The array is built as a string. While it holds only "[", its length
							// is 1, so no comma is written before the first element. Once an
							// element is added the length exceeds 2, and a comma precedes each
							// later element.
							string combinations = "[";
							if (sampleData.Combinations != null)
							{
								// For the stored element whose id equals this cell's combination
								// id, the new entry text replaces the stored value, and exit
								// records that the id was found. Every other element keeps its
								// stored value, or "." if it was marked missing.
								foreach (var valueClone in JsonConvert.DeserializeObject<CombinationValue[]>(sampleData.Combinations, settings))
								{
									string comb = "";
									if (valIdComGr == valueClone.Id)
									{
										comb = vComb;
										exit = true;
									}
									else
									{
										comb = valueClone.Missing == true ? "." : valueClone.Value.ToString();
									}

									// Value.ToString() follows the current culture, so a stored
									// 2.5 can come out as "2,5". The comma is swapped for a period
									// before the value is written into the JSON.
									comb = comb.Replace(',', '.');
									// An empty entry text for the matched id skips that element,
									// so clearing a cell removes its value from the array rather
									// than writing an empty value.
									if (comb == "")
									{
										continue;
									}

									if (combinations.Length > 2)
									{
										combinations += ",";
									}
									if (comb == ".")
									{
										// A "." means a missing value, and it is written as value
										// 0 with missing set to true.
										combinations += "{\"id\":" + valueClone.Id + ", \"value\":0,\"missing\":true}";
									}
									else
									{
										var myString = comb;
										// Rewrites the number in invariant form, so "+3.5" becomes
										// "3.5". Text that does not parse as a decimal is inserted
										// into the JSON exactly as typed.
										if (decimal.TryParse(myString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal my_Decimal))
										{
											myString = my_Decimal.ToString(CultureInfo.InvariantCulture);
										}

										combinations += ("{\"id\":" + valueClone.Id + ", \"value\":" + myString + "}");
									}
								}
							}
							// The cell's id was not among the stored elements, so a non-empty
							// entry is appended as a new element, with the same missing and number
							// rules.
							if (!exit && vComb != "")
							{
								if (combinations.Length > 2)
								{
									combinations += ",";
								}
								vComb = vComb.Replace(',', '.');
								if (vComb == ".")
								{
									combinations += ("{\"id\":" + valIdComGr + ", \"value\":0,\"missing\":true}");
								}
								else
								{
									var myString = vComb;
									if (decimal.TryParse(myString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal my_Decimal))
									{
										myString = my_Decimal.ToString(CultureInfo.InvariantCulture);
									}

									combinations += ("{\"id\":" + valIdComGr + ", \"value\":" + myString + "}");
								}
							}
							combinations += "]";

							// Saves when the entry has text, or when it is empty but its id
							// existed, so that the removal is persisted. An empty entry whose id
							// was never stored writes nothing.
							if (currentSelectedEntryGridItem.Text != "" || (currentSelectedEntryGridItem.Text == "" & exit))
							{
								var comData = new CombinationsBD()
								{
									AssessmentId = itemBc.CombinationData.Assessment.Id,
									NumSample = nSample,
									NumPlot = nPlot,
									NumTreatment = nTreatment,
									PlotId = sampleData.PlotId,
									PartRated = prName,
									PartRateId = prId,
									IsImage = true,
									IsUpload = false,
									Combination = combinations
								};
								await dataService.InserOrReplaceCombinationWithSample(comData, itemBc.CombinationData.Assessment.Id, sampleData.PlotNumber, sampleData.SampleNumber, sampleData.PartRatedId);
							}
						}
						else
						{
							// Plain path: the value lives in the assessment's combination records
							// instead of on an image sample.
							bool exit = false;
							var assessmentCombList
								= await dataService.GetCombinationInfo(itemBc.CombinationData.Assessment.Id);
							var assessmentComb = assessmentCombList.Find(x => x.NumPlot == nPlot && x.NumSample == nSample && x.PartRateId == prId);
							string combinations = "[";
							if (assessmentCombList != null)
							{
								if (assessmentComb != null)
								{
									// A record already marked uploaded is left untouched and the
									// method returns here.
									if (assessmentComb.IsUpload)
									{
										return;
									}
									foreach (var valueClone in JsonConvert.DeserializeObject<CombinationValue[]>(assessmentComb.Combination, settings))
									{
										string comb = "";
										if (valIdComGr == valueClone.Id)
										{
											comb = vComb;
											exit = true;
										}
										else
										{
											// Unlike the image path, the stored value is always
											// taken here. The Missing flag is checked below
											// instead.
											comb = valueClone.Value.ToString();
										}
										comb = comb.Replace(',', '.');
										if (comb != "")
										{
											if (combinations.Length > 2)
											{
												combinations += ",";
											}
											// Other ids that were stored as missing stay missing.
											// The edited id is missing only when its new text is
											// ".", so typing a number over a missing value clears
											// the flag.
											if ((valueClone.Missing == true && valIdComGr != valueClone.Id) || comb == ".")
											{
												combinations += ("{\"id\":" + valueClone.Id + ", \"value\":0,\"missing\":true}");
											}
											else
											{
												var myString = comb;
												if (decimal.TryParse(myString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal my_Decimal))
												{
													myString = my_Decimal.ToString(CultureInfo.InvariantCulture);
												}

												combinations += ("{\"id\":" + valueClone.Id + ", \"value\":" + myString + "}");
											}
										}
									}
									if (!exit && vComb != "")
									{
										if (combinations.Length > 2)
										{
											combinations += ",";
										}
										vComb = vComb.Replace(',', '.');
										if (vComb == ".")
										{
											combinations += ("{\"id\":" + valIdComGr + ", \"value\":0,\"missing\":true}");
										}
										else
										{
											var myString = vComb;
											if (decimal.TryParse(myString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal my_Decimal))
											{
												myString = my_Decimal.ToString(CultureInfo.InvariantCulture);
											}

											combinations += ("{\"id\":" + valIdComGr + ", \"value\":" + myString + "}");
										}
									}
								}
								else
								{
									if (vComb != "")
									{
										vComb = vComb.Replace(',', '.');
										if (vComb == ".")
										{
											combinations += ("{\"id\":" + valIdComGr + ", \"value\":0,\"missing\":true}");
										}
										else
										{
											var myString = vComb;
											if (decimal.TryParse(myString, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal my_Decimal))
											{
												myString = my_Decimal.ToString(CultureInfo.InvariantCulture);
											}

											combinations += ("{\"id\":" + valIdComGr + ", \"value\":" + myString + "}");
										}
									}
								}
								combinations += "]";
							}

							var comData = new CombinationsBD();
							comData.AssessmentId = itemBc.CombinationData.Assessment.Id;
							comData.NumSample = nSample;
							comData.NumPlot = nPlot;
							comData.NumTreatment = nTreatment;
							// In this path PlotId comes from the grid's plot data, whereas the
							// image path takes it from the matched sample.
							comData.PlotId = itemBc.PlotData.Id;
							comData.PartRateId = prId;
							comData.PartRated = prName;
							comData.IsImage = false;
							comData.IsUpload = false;
							comData.Combination = combinations;
							// "[]" has length 2, and any array with an element is longer than 4,
							// so this saves whenever at least one value remains. The else branch
							// still saves an emptied array when the edited id had existed, for
							// example after clearing the only value. Nothing is saved for a
							// part-rated id of 0.
							if (comData.Combination.Length > 4 && prId != 0)
							{
								await dataService.InserOrReplaceCombination(comData);
							}
							else if (exit && prId != 0)
							{
								await dataService.InserOrReplaceCombination(comData);
							}

						}
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
			finally
			{
				_saveDbItemGridValueSemaphore.Release();
			}
		}

		/// <summary>
		/// Only an editable cell with an entry control is changed. The missing flag is set first,
		/// and then the item's string value is read back and formatted. True is returned only when
		/// that formatted value is valid.
		/// </summary>
		private async Task<bool> SetValueMissing(SpeechRecognitionResult speechRecognitionResult, SpeechItemsAndBc currentSelectedItem)
		{
			bool success = false;
			try
			{
				if (currentSelectedItem.IsEditTemplate && currentSelectedItem.EntryItem != null)
				{
					currentSelectedItem.ItemBc.IsMissingValue = true;
					var entryStringFormatted = GetEntryStringFromatted(currentSelectedItem.ItemBc.ItemStringValue, currentSelectedItem.EntryItem);
					if (entryStringFormatted.IsValidValue)
					{
						success = true;

						// The entry's Text is a UI control property, so the update is posted to
						// the main thread. It may therefore run after the spoken echo below has
						// started.
						MainThread.BeginInvokeOnMainThread(() =>
						{
							currentSelectedItem.EntryItem.Text = entryStringFormatted.NewEntryString;
						});
						await _speechRecognitionManager.TrySpeechCurrentValueItem(speechRecognitionResult, currentSelectedItem, true);
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
			return success;
		}

		/// <summary>
		/// Stores the recognized number, formats the resulting string, and then parses it back with
		/// the current culture. The stored double then matches what the entry shows after
		/// truncation. For example, 3.456 becomes "3.45" in a period-decimal culture.
		/// </summary>
		private async Task<bool> SetValueNumber(SpeechRecognitionResult speechRecognitionResult, SpeechItemsAndBc currentSelectedItem)
		{
			bool success = false;
			try
			{
				if (currentSelectedItem.IsEditTemplate && currentSelectedItem.EntryItem != null)
				{
					currentSelectedItem.ItemBc.IsMissingValue = false;
					currentSelectedItem.ItemBc.ItemDoubleValue = (double)speechRecognitionResult.NumberValue;
					var entryStringFormatted = GetEntryStringFromatted(currentSelectedItem.ItemBc.ItemStringValue, currentSelectedItem.EntryItem);
					if (entryStringFormatted.IsValidValue)
					{
						success = true;
						if (double.TryParse(entryStringFormatted.NewEntryString, out double valDoubleToUpdate))
						{
							currentSelectedItem.ItemBc.ItemDoubleValue = valDoubleToUpdate;
						}
						else
						{
							// A formatted string that is not a number, such as "." or an empty
							// string, leaves the double value at 0.
							currentSelectedItem.ItemBc.ItemDoubleValue = 0;
						}
						MainThread.BeginInvokeOnMainThread(() =>
						{
							currentSelectedItem.EntryItem.Text = entryStringFormatted.NewEntryString;
						});
						await _speechRecognitionManager.TrySpeechCurrentValueItem(speechRecognitionResult, currentSelectedItem, false);
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
			return success;
		}

		/// <summary>
		/// Returns the normalized text, plus a flag telling whether the value is acceptable. It
		/// starts as valid with the input unchanged. Any exception is printed, and the output is
		/// returned in whatever state it had reached, still valid unless already marked otherwise.
		/// </summary>
		private CheckValueModel GetEntryStringFromatted(string itemStringValue, MyEntry entryItem)
		{
			var output = new CheckValueModel() { IsValidValue = true, NewEntryString = itemStringValue };
			try
			{

				if (output.NewEntryString != null && output.NewEntryString.Length > 0)
				{
					if (output.NewEntryString == ".")
					{
						return output;
					}
				}
				// If the last character is not a digit or a separator, only that one character is
				// dropped, so "12a" becomes "12". The rest of the normalization is then skipped
				// for this call.
				if (output.NewEntryString != null && output.NewEntryString.Length > 0)
				{
					char lastChar = output.NewEntryString.Last();
					if (lastChar != '0' && lastChar != '1' && lastChar != '2' && lastChar != '3' && lastChar != '4' && lastChar != '5' && lastChar != '6' && lastChar != '7' && lastChar != '8' && lastChar != '9' && lastChar != '.' && lastChar != ',')
					{
						output.NewEntryString = output.NewEntryString.Remove(output.NewEntryString.Length - 1);
					}
					else
					{
						// Passing false ignores user overrides, so the separator is the culture's
						// default. Every "," or "." is then converted to it; in a comma culture
						// "3.5" becomes "3,5".
						CultureInfo ci = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
						string cultureSeparator = ci.NumberFormat.NumberDecimalSeparator;
						string localEntryStringAux;
						if (cultureSeparator == ".")
						{
							localEntryStringAux = output.NewEntryString.Replace(",", ".");
						}
						else
						{
							localEntryStringAux = output.NewEntryString.Replace(".", ",");
						}
						// A trailing separator is removed only when the text holds more than one
						// separator in total. So "3,5," becomes "3,5", while "3," is kept so the
						// user can keep typing decimals.
						if (localEntryStringAux.Substring(localEntryStringAux.Length - 1) == "." || localEntryStringAux.Substring(localEntryStringAux.Length - 1) == ",")
						{
							if (localEntryStringAux.Count(f => f == ',') + localEntryStringAux.Count(f => f == '.') > 1)
							{
								localEntryStringAux = localEntryStringAux.Substring(0, localEntryStringAux.Length - 1);
							}
						}
						// Keeps at most two decimal places. For "3,456" the index is 1 and the
						// length is 5; 5 - 1 = 4 > 3, so the text is cut to "3,45". A separator at
						// position 0 is never truncated.
						int index = localEntryStringAux.IndexOf(cultureSeparator);
						if (index > 0)
						{
							if (localEntryStringAux.Length - index > 3)
							{
								localEntryStringAux = localEntryStringAux.Substring(0, index + 3);
							}
						}

						// A "%" in the placeholder marks a percentage cell. Its integer part must
						// fall between 0 and 100, and 100 with any separator, as in "100," or
						// "100,5", is also rejected.
						if (entryItem.Placeholder.Contains('%'))
						{

							long aux = 0;
							if (localEntryStringAux.Contains(cultureSeparator))
							{
								aux = long.Parse(localEntryStringAux.Substring(0, localEntryStringAux.IndexOf(cultureSeparator)));
							}
							else
							{
								aux = long.Parse(localEntryStringAux);
							}

							if (aux < 0 || (aux == 100 && localEntryStringAux.Contains(cultureSeparator)) || aux > 100)
							{
								output.IsValidValue = false;
								// The warning is spoken while listening and shown as an alert
								// otherwise. The alert is not awaited, so the method returns
								// immediately.
								if (SpeechStatus == SpeechStatusTypeEnum.Listening)
								{
									_speechRecognitionManager.SpeechText("You can only enter integers between 0 and 100", true);
								}
								else
								{
									App.Current.MainPage.DisplayAlert("Wrong value", "You can only enter integers between 0 and 100", "Accept");
								}
								// A rejected value with decimals clears the entry. A rejected
								// integer loses its last digit, so "101" becomes "10", and the
								// result is returned as invalid.
								if (localEntryStringAux.Contains(cultureSeparator))
								{
									output.NewEntryString = "";
								}
								else
								{
									var assigment = aux.ToString();
									output.NewEntryString = assigment.ToString().Substring(0, assigment.Length - 1);
								}
								return output;
							}
						}
						output.NewEntryString = localEntryStringAux;
					}
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
				Console.Write(e.StackTrace);
			}
			return output;
		}

		/// <summary>
		/// Acts only while listening with a cell selected. Spoken positions are 1-based and the
		/// grid is 0-based, so "column 3" moves to column index 2 in the current row. Any other
		/// navigation type leaves both indexes at 0, which targets the first cell.
		/// </summary>
		private async void ApplyActionNavigation(SpeechRecognitionResult speechRecognitionResult)
		{
			try
			{
				if (SpeechStatus == SpeechStatusTypeEnum.Listening && _speechItemsModel.CurrentSelectedItem != null)
				{
					var appSettingsData = await _appSettingsService.GetAppSettings();
					if (appSettingsData.SpeechSettings.EchoCommandsOn)
					{
						await _speechRecognitionManager.SpeechText(speechRecognitionResult.TextRecognition, true);
					}
					int columnToNavigate = 0, rowToNavigate = 0;
					switch (speechRecognitionResult.ActionNavigationType)
					{
						case SpeechActionNavigationTypeEnum.ActionColumnNavigation:
							columnToNavigate = speechRecognitionResult.NavigationValue - 1;
							rowToNavigate = _speechItemsModel.CurrentSelectedItem.ItemBc.RowPosition;
							break;
						case SpeechActionNavigationTypeEnum.ActionRowNavigation:
							columnToNavigate = _speechItemsModel.CurrentSelectedItem.ItemBc.ColumnPosition;
							rowToNavigate = speechRecognitionResult.NavigationValue - 1;
							break;
					}
					TryNavigateToPostion(columnToNavigate, rowToNavigate);
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Takes the first item at that exact column and row. Cells that are not edit templates are
		/// ignored, as are positions with no item, and the selection stays where it was.
		/// </summary>
		private void TryNavigateToPostion(int columnToNavigate, int rowToNavigate)
		{
			var findItem = _speechItemsModel.ListGridItems.FirstOrDefault(i => i.ItemBc.ColumnPosition == columnToNavigate && i.ItemBc.RowPosition == rowToNavigate);
			if (findItem != null)
			{
				if (findItem.IsEditTemplate)
				{
					SelectNewItem(findItem, true);
				}
			}
		}

		/// <summary>
		/// The command is echoed before the listening check, so it is spoken even when it is then
		/// ignored. While listening, Lauder and Softer do nothing here. Otherwise only Listen and
		/// Exit are handled.
		/// </summary>
		private async void ApplyAction(SpeechRecognitionResult speechRecognitionResult)
		{
			try
			{
				var appSettingsData = await _appSettingsService.GetAppSettings();
				if (appSettingsData.SpeechSettings.EchoCommandsOn)
				{
					await _speechRecognitionManager.SpeechText(speechRecognitionResult.TextRecognition, true);
				}
				if (SpeechStatus == SpeechStatusTypeEnum.Listening)
				{
					switch (speechRecognitionResult.ActionType)
					{
						case SpeechActionTypeEnum.ActionLauder:
						case SpeechActionTypeEnum.ActionSofter:
							break;
						case SpeechActionTypeEnum.ActionPause:
							GoActionPause();
							break;
						case SpeechActionTypeEnum.ActionNext:
							GoNextItem();
							break;
						case SpeechActionTypeEnum.ActionExit:
							PauseSpeechRecognition(false);
							break;
						case SpeechActionTypeEnum.ActionPrevious:
							GoActionPrevious();
							break;
						case SpeechActionTypeEnum.ActionNextColumn:
							GoActionNextColumn();
							break;
						case SpeechActionTypeEnum.ActionNextRow:
							GoActionNextRow();
							break;
						case SpeechActionTypeEnum.ActionWhereAmI:
							GoActionWhereAmI();
							break;
					}
				}
				else
				{
					switch (speechRecognitionResult.ActionType)
					{
						case SpeechActionTypeEnum.ActionListen:
							SpeechStatus = SpeechStatusTypeEnum.Listening;
							// The commands popup appears unless the stored preference is false; it
							// defaults to true. Hiding the key input with VisibleKey follows
							// either way.
							if (_preferencesService.GetPreferenceBasicType<bool>("PreferenceShowMessageCommands", true))
							{
								var popup = ServiceHelper.GetService<AssessmentMessageCommandsPopup>();
								var viewModel = ServiceHelper.GetService<AssessmentMessageCommandsPopupViewModel>();
								if (popup != null && viewModel != null)
								{
									viewModel.Init();
									popup.BindingContext = viewModel;
								}
								await MopupService.Instance.PushAsync(popup, true);
							}
							VisibleKey = false;
							break;
						case SpeechActionTypeEnum.ActionExit:
							PauseSpeechRecognition(false);
							break;
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Switching to Waiting means ApplyAction ignores every later command except Listen and
		/// Exit.
		/// </summary>
		private void GoActionPause()
		{
			SpeechStatus = SpeechStatusTypeEnum.Waiting;
		}

		/// <summary>
		/// Vertical orientation moves down the current column and wraps to the next column through
		/// ForceGetNextRowItemFromColumn. Horizontal orientation moves along the row and wraps to
		/// the next row. At the last row or column nothing is selected.
		/// </summary>
		private async void GoNextItem()
		{
			try
			{
				if (_speechItemsModel.CurrentSelectedItem != null)
				{

					var appSettingsData = await _appSettingsService.GetAppSettings();
					SpeechItemsAndBc newSelectedItem = null;
					if (appSettingsData.SpeechSettings.IsNextCommandVerticalOrientation)
					{
						newSelectedItem = GetNextRowItem(_speechItemsModel.CurrentSelectedItem);
						if (newSelectedItem == null)
						{
							var maxColumnIndex = _speechItemsModel.ListGridItems.Max(l => l.ItemBc.ColumnPosition);
							var currentColumnPosition = _speechItemsModel.CurrentSelectedItem.ItemBc.ColumnPosition;
							if (currentColumnPosition < maxColumnIndex)
							{
								newSelectedItem = ForceGetNextRowItemFromColumn(_speechItemsModel.ListGridItems, currentColumnPosition + 1);
							}
						}
					}
					else
					{
						newSelectedItem = GetNextColumnItem(_speechItemsModel.CurrentSelectedItem);
						if (newSelectedItem == null)
						{
							var maxRownIndex = _speechItemsModel.ListGridItems.Max(l => l.ItemBc.RowPosition);
							var currentRowdPosition = _speechItemsModel.CurrentSelectedItem.ItemBc.RowPosition;
							if (currentRowdPosition < maxRownIndex)
							{
								newSelectedItem = ForceGetNextColumnItemFromRow(_speechItemsModel.ListGridItems, currentRowdPosition + 1);
							}
						}
					}
					if (newSelectedItem != null)
					{
						SelectNewItem(newSelectedItem, true);
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Finds the grid item whose ItemBc is the same object as the entry's binding context. It
		/// copies the entry's text into the next cell, chosen by the keyboard settings'
		/// orientation, and then selects that cell.
		/// </summary>
		public async void CopyCurrentEntrValueToNextEntryKeyboard(MyEntry entrySel)
		{
			try
			{
				var itemBc = entrySel.BindingContext as SpeechGridModel;
				if (itemBc != null)
				{
					var newSelectedItem = _speechItemsModel.ListGridItems.FirstOrDefault(bc => bc.ItemBc == itemBc);
					if (newSelectedItem != null)
					{
						var keyboardSettings = await _keyboardSettingsService.GetKeyboardSettings();
						var nextItem = GetNextItem(keyboardSettings.IsNextCommandVerticalOrientation, newSelectedItem);
						if (nextItem != null)
						{
							if (nextItem.EntryItem != null)
							{
								nextItem.EntryItem.Text = entrySel.Text;
							}
							SelectNewItem(nextItem, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
		}

		/// <summary>
		/// Moves to the next cell without copying. Its orientation comes from the app settings'
		/// Enter-key flag, not from the keyboard settings used by the copy method above.
		/// </summary>
		public async void SelectNextKeyboardEntryFromCurrentEntry(MyEntry entrySel)
		{
			try
			{
				var itemBc = entrySel.BindingContext as SpeechGridModel;
				if (itemBc != null)
				{
					var newSelectedItem = _speechItemsModel.ListGridItems.FirstOrDefault(bc => bc.ItemBc == itemBc);
					if (newSelectedItem != null)
					{
						var appSettingsData = await _appSettingsService.GetAppSettings();
						var nextItem = GetNextItem(appSettingsData.KeyboardOrientationEnterKeyIsVertical, newSelectedItem);
						if (nextItem != null)
						{
							SelectNewItem(nextItem, true);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Crashes.TrackError(ex);
				Console.WriteLine(ex);
			}
		}
	}
}
