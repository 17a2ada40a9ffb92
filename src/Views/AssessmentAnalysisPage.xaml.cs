/*
 * Shows an assessment's values as a scrollable grid of entries whose row and column headers follow
 * the grid's scrolling, with an on-page keypad that edits the selected entry. The shared view
 * model from MainViewModel.GetInstance() fills the grids and holds the selected entry (entrySel),
 * which every keypad handler reads and writes. The keypad's move buttons walk allPlotTrainGrid's
 * children in order and act only if another MyEntry follows the selected one. Back presses go
 * through GoInit, which either saves or exits the value grid, or refreshes the edit-assessment
 * view model and pops the page.
 */
using System.Linq;
using MiroLix.Models;
using MiroLix.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Mopups.Services;

namespace MiroLix.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class AssessmentAnalysisPage : ContentPage
{
	public AssessmentAnalysisPage()
	{
		InitializeComponent();
		if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
		{
			// On iOS the page shows no toolbar items.
			ToolbarItems.Clear();
		}
		InitAnalysisPage();
	}

	private async void InitAnalysisPage()
	{
		// The grid is built before the scroll handler is attached, so header syncing only starts
		// once there is content to scroll.
		await GetAllGridPlotTrain();
		dataScrollView.Scrolled += DataScrollView_Scrolled;
	}

	private async void DataScrollView_Scrolled(object sender, ScrolledEventArgs e)
	{
		var scrollX = e.ScrollX;
		var scrollY = e.ScrollY;
		// The offsets are copied out of the event args first, so the delayed main-thread work uses
		// the offsets of this scroll event.
		MainThread.BeginInvokeOnMainThread(async () =>
		{
			await Task.Delay(100);
			// Only a non-negative offset that differs from the header's offset is copied to the
			// header.
			if (scrollY >= 0 && scrollY != rowScrollView.ScrollY)
			{
				await rowScrollView.ScrollToAsync(0, scrollY, false);
			}
			if (scrollX >= 0 && scrollX != colScrollView.ScrollX)
			{
				await colScrollView.ScrollToAsync(scrollX, 0, false);
			}
		});
	}

	private async void RowScrollView_Scrolled(object sender, ScrolledEventArgs e)
	{
		// A row header scrolled by itself is sent back to the data view's vertical offset, so it
		// cannot drift from the rows it labels.
		if (sender is ScrollView rowScrollView && rowScrollView.ScrollY != dataScrollView.ScrollY)
		{
			await rowScrollView.ScrollToAsync(0, dataScrollView.ScrollY, false);
		}
	}

	private async void ColScrollView_Scrolled(object sender, ScrolledEventArgs e)
	{
		// This is the horizontal counterpart of the row header handler: the column header is held
		// at the data view's horizontal offset.
		if (sender is ScrollView colScrollView && colScrollView.ScrollX != dataScrollView.ScrollX)
		{
			await colScrollView.ScrollToAsync(dataScrollView.ScrollX, 0, false);
		}
	}

	void GoBackCommand(System.Object sender, System.EventArgs e)
	{
		// The keypad is hidden before GoInit runs, so a back press from the toolbar never leaves
		// it visible.
		MainViewModel.GetInstance().AssessmentAnalysis.VisibleKey = false;
		GoInit();
	}

	public async Task GetAllGridPlotTrain()
	{
		// The view model fills the data grid, the column header grid, the row header grid and
		// MicrophoneEllipses, and it gets the data scroll view as well.
		await MainViewModel.GetInstance().AssessmentAnalysis.GetAllGridPlotTrain(allPlotTrainGrid, allCabeceraGrid, allRowGrid, MicrophoneEllipses, dataScrollView);
	}

	protected override bool OnBackButtonPressed()
	{
		// The hardware back press only leaves through GoInit when no popup is open. Returning true
		// consumes the press in every case, so the platform never pops the page itself.
		if (MopupService.Instance.PopupStack.Count < 1)
		{
			GoInit();
		}
			
		return true;
	}

	public async Task GoInit()
	{
		var mainViewModel = MainViewModel.GetInstance();
		// Clears bSelecData and calls PauseSpeechRecognition(false) before any branch, so these
		// two steps run whether the page saves, exits or pops.
		mainViewModel.TrialAssessments.bSelecData = false;
		await mainViewModel.AssessmentAnalysis.PauseSpeechRecognition(false);
		// The page is only popped when neither the save nor the exit branch is taken. When the
		// edit icon shows ic_save.png, a back press saves the grid and keeps the page open.
		if (mainViewModel.AssessmentAnalysis.IconEditVal == "ic_save.png")
		{
			await mainViewModel.AssessmentAnalysis.SaveValueGrid();
			mainViewModel.AssessmentAnalysis.TextPST = "P-T";
		}
		else if (mainViewModel.AssessmentAnalysis.IconEditVal == "ic_fullscreen.png" && mainViewModel.AssessmentAnalysis.IsChangeValues)
		{				
			// With the fullscreen icon and changed values, the value grid is exited and the page
			// stays open.
			mainViewModel.AssessmentAnalysis.TextPST = "P-T";
			await mainViewModel.AssessmentAnalysis.ExitValueGrid();
		}
		else
		{
			// Reached from the trial's assessments, no assessment page lies below to refresh.
			if (mainViewModel.EditAssessment != null)
			{
				await mainViewModel.EditAssessment.EditAssessmentViewModelNew(mainViewModel.EditAssessment.Assesment, mainViewModel.EditAssessment.trial);
				await mainViewModel.EditAssessment.AddDataCarosuel();
			}
			await Application.Current.MainPage.Navigation.PopAsync(false);
		}
	}

	#region ButtonsInput Methods
	private void Button_OnClicked(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		var b = (Button)sender;
		// The button's own text decides the action. For example, "12" plus "." gives "12.", and
		// "0" plus "5" gives "5".
		switch (b.Text)
		{
			case ".":
				// A second decimal point is rejected, and so is a leading one on empty text.
				if (mainViewModel.AssessmentAnalysis.entrySel.Text.Contains('.') ||
				    mainViewModel.AssessmentAnalysis.entrySel.Text == "")
				{
					return;
				}

				break;
			default:
				// A lone "0" or "." is replaced, not appended to. For example, "." followed by "3"
				// gives "3", not ".3".
				if (mainViewModel.AssessmentAnalysis.entrySel.Text == "0" || mainViewModel.AssessmentAnalysis.entrySel.Text == ".")
				{
					mainViewModel.AssessmentAnalysis.entrySel.Text = "";
				}

				break;
		}

		mainViewModel.AssessmentAnalysis.entrySel.Text += b.Text;
	}

	private void ButtonClear_OnClicked(object sender, EventArgs e)
	{
		MainViewModel.GetInstance().AssessmentAnalysis.entrySel.Text = "";
	}

	private void Button_Ondelcharacter(System.Object sender, System.EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		if (mainViewModel.AssessmentAnalysis.entrySel.Text.Length > 0)
		{
			string cadena = mainViewModel.AssessmentAnalysis.entrySel.Text;
			// Deletes the last character and does nothing on empty text.
			mainViewModel.AssessmentAnalysis.entrySel.Text = cadena.Substring(0, cadena.Length - 1);
		}
	}

	private void Button_Next(System.Object sender, System.EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		bool selectedEntry = false;
		var oldcolIdx = "";

		// A trailing "." or "," is dropped before moving on, for example "12." becomes "12". A
		// lone "." is kept because its length is 1, and the missing-value button writes exactly
		// that.
		if(mainViewModel.AssessmentAnalysis.entrySel.Text.Length > 1 && (mainViewModel.AssessmentAnalysis.entrySel.Text.EndsWith('.') || mainViewModel.AssessmentAnalysis.entrySel.Text.EndsWith(',')))
		{
			mainViewModel.AssessmentAnalysis.entrySel.Text =
				mainViewModel.AssessmentAnalysis.entrySel.Text.Substring(0, mainViewModel.AssessmentAnalysis.entrySel.Text.Length - 1);
		}
				
		for (int i = 0; i < allPlotTrainGrid.Children.Count; i++)
		{
			if (allPlotTrainGrid.Children.ElementAt(i) is MyEntry entry)
			{
				if (oldcolIdx != entry.Placeholder)
				{
					oldcolIdx = entry.Placeholder;
				}
				// Entries after the selected one are only reached once the flag is set. If the
				// selected entry is the last MyEntry, the loop ends and nothing happens.
				if (entry == mainViewModel.AssessmentAnalysis.entrySel)
				{
					selectedEntry = true;
				}
				else if (selectedEntry)
				{
					mainViewModel.AssessmentAnalysis.SelectNextKeyboardEntryFromCurrentEntry(mainViewModel.AssessmentAnalysis.entrySel);
					return;
				}
			}
		}
	}
	private void Button_CopyDown(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		bool selectedEntry = false;
		// The same trailing-separator trim as in Button_Next, so the value copied down is never
		// "12.".
		if (mainViewModel.AssessmentAnalysis.entrySel.Text.Length > 1 && (mainViewModel.AssessmentAnalysis.entrySel.Text.EndsWith('.') || mainViewModel.AssessmentAnalysis.entrySel.Text.EndsWith(',')))
		{
			mainViewModel.AssessmentAnalysis.entrySel.Text =
				mainViewModel.AssessmentAnalysis.entrySel.Text.Substring(0, mainViewModel.AssessmentAnalysis.entrySel.Text.Length - 1);
		}
		for (int i = 0; i < allPlotTrainGrid.Children.Count; i++)
		{ 
			if (allPlotTrainGrid.Children.ElementAt(i) is MyEntry entry)
			{
				if (entry == mainViewModel.AssessmentAnalysis.entrySel)
				{
					selectedEntry = true;
				}
				else if (selectedEntry)
				{
					mainViewModel.AssessmentAnalysis.CopyCurrentEntrValueToNextEntryKeyboard(mainViewModel.AssessmentAnalysis.entrySel);
					return;
				}
			}
		}
	}

	private void Button_100Down(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		bool selectedEntry = false;
		for (int i = 0; i < allPlotTrainGrid.Children.Count; i++)
		{ 
			if (allPlotTrainGrid.Children.ElementAt(i) is MyEntry entry)
			{
				if (entry == mainViewModel.AssessmentAnalysis.entrySel)
				{
					selectedEntry = true;
				}
				else if (selectedEntry)
				{
					// The value "100" goes into the currently selected entry, and only then does
					// selection move on. If no later entry exists, the current entry is left
					// unchanged.
					mainViewModel.AssessmentAnalysis.entrySel.Text = "100";
					mainViewModel.AssessmentAnalysis.SelectNextKeyboardEntryFromCurrentEntry(mainViewModel.AssessmentAnalysis.entrySel);
					return;
				}
			}
		}
	}

	private void Button_0Down(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		bool selectedEntry = false;
		for (int i = 0; i < allPlotTrainGrid.Children.Count; i++)
		{ 
			if (allPlotTrainGrid.Children.ElementAt(i) is MyEntry entry)
			{
				if (entry == mainViewModel.AssessmentAnalysis.entrySel)
				{
					selectedEntry = true;
				}
				else if (selectedEntry)
				{
					// Writes "0" into the selected entry and then moves on, under the same
					// last-entry condition as the "100" button.
					mainViewModel.AssessmentAnalysis.entrySel.Text = "0";
					mainViewModel.AssessmentAnalysis.SelectNextKeyboardEntryFromCurrentEntry(mainViewModel.AssessmentAnalysis.entrySel);
					return;
				}
			}
		}
	}

	private void Button_MissingDown(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		bool selectedEntry = false;
		for (int i = 0; i < allPlotTrainGrid.Children.Count; i++)
		{ 
			if (allPlotTrainGrid.Children.ElementAt(i) is MyEntry entry)
			{
				if (entry == mainViewModel.AssessmentAnalysis.entrySel)
				{
					selectedEntry = true;
				}
				else if (selectedEntry)
				{
					// Writes "." into the selected entry as the missing-value mark, then moves
					// selection on.
					mainViewModel.AssessmentAnalysis.entrySel.Text = ".";
					mainViewModel.AssessmentAnalysis.SelectNextKeyboardEntryFromCurrentEntry(mainViewModel.AssessmentAnalysis.entrySel);
					return;
				}
			}
		}
	}

	private void Button_ClosedKeyboard(object sender, EventArgs e)
	{
		var mainViewModel = MainViewModel.GetInstance();
		mainViewModel.AssessmentAnalysis.VisibleKey = false;
	}
	#endregion

	#region Controls Size Methods
	private void dataScrollView_SizeChanged(object sender, EventArgs e)
	{
		// Nothing is done until both views have a positive width, because a zero or negative width
		// means layout has not yet measured them.
		if(dataScrollView.Width > 0 && allPlotTrainGrid.Width > 0)
		{
			// Si es necesario expandir para ocupar
			if (allPlotTrainGrid.Width < dataScrollView.Width)
			{
				// The filler grid takes up the leftover width. For example, a view 800 wide and a
				// grid 650 wide give a request of 150.
				var widthAU = dataScrollView.Width - allPlotTrainGrid.Width;
				allPlotTestGrid.WidthRequest = widthAU;
			}
			else
			{
				allPlotTestGrid.WidthRequest = 0;
			}
		}
	}

	private void allPlotTrainGrid_SizeChanged(object sender, EventArgs e)
	{
		// This repeats the scroll view's resize logic, so the filler width is recomputed whichever
		// of the two sizes changes.
		if(dataScrollView.Width > 0 && allPlotTrainGrid.Width > 0)
		{
			// Si es necesario expandir para ocupar
			if (allPlotTrainGrid.Width < dataScrollView.Width)
			{
				var widthAU = dataScrollView.Width - allPlotTrainGrid.Width;
				allPlotTestGrid.WidthRequest = widthAU;
			}
			else
			{
				allPlotTestGrid.WidthRequest = 0;
			}
		}
	}

	#endregion
}
