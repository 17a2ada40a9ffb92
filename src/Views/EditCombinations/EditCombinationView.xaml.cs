/*
 * Code-behind for a popup page that builds an editable table of combination values and drives a
 * custom on-screen keypad for it. CreateGridDataCombination fills gridDataCombination with one row
 * per combination item, whose last column is a MyEntry two-way bound to the item's Entrytext. The
 * entrySel field holds the one highlighted entry that every keypad and "move down" handler edits,
 * and the navigation handlers identify it by comparing Placeholder strings. Plot and sample
 * navigation is delegated to the shared MainViewModel's EditAssessment, after which the first
 * entry is reselected.
 */
using MiroLix.ViewModels;
using Microsoft.Maui.Controls;
using Mopups.Pages;
using System;
using System.Linq;
using Microsoft.AppCenter.Crashes;
using MiroLix.Models;

namespace MiroLix.Views.EditCombinations;

public partial class EditCombinationView : PopupPage
{
    /// <summary>
    /// Starts as a detached entry that is not in the grid, so handlers that reset or edit entrySel
    /// have a target before any row is chosen; its placeholder matches no grid entry until one is
    /// selected.
    /// </summary>
    private MyEntry entrySel = new MyEntry();
    private bool gridDataCombinationLoaded = false;
    private double _lastWidthGridDataCombination;

    /// <summary>
    /// Starts with the keypad hidden and the navigation buttons shown, then passes this page and
    /// its grid to EditAssessment so the view model can reach them.
    /// </summary>
    public EditCombinationView()
    {
        InitializeComponent();

        MainViewModel.GetInstance().EditAssessment.VisibleKey = false;
        MainViewModel.GetInstance().EditAssessment.VisibleButtons = true;
        MainViewModel.GetInstance().EditAssessment.SetEditCombinationViewData(this, this.gridDataCombination);
    }
     
    /// <summary>
    /// Hands the page and grid to EditAssessment again, with the same call the constructor makes.
    /// </summary>
    public void GetGridDataCombination()
    {
        MainViewModel.GetInstance().EditAssessment.SetEditCombinationViewData(this, this.gridDataCombination);
    }  

    /// <summary>
    /// Формирует таблицу для редактирования combination по данным sample,plot. 
    /// </summary>
    public void CreateGridDataCombination() 
    {
        // Any exception while building rows is written to the console and reported through App
        // Center Crashes, and the method returns with whatever rows were already added.
        try
        {
            MainViewModel mvm = MainViewModel.GetInstance();
            int i = 0;
            // First pass only adds one Auto-height row per item, so every row index used below
            // already exists; the counter i is not read afterwards.
            foreach (var item in mvm.EditAssessment.EditCombinationsData.CurrentCombinations.CombinationItems)
            {
                gridDataCombination.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                i++;
            }

            int i1 = 0;
            // Rows are placed in Combination.InternalOrder order, which is also the order the
            // entries end up in gridDataCombination.Children, the order the navigation handlers
            // walk.
            foreach (var item in mvm.EditAssessment.EditCombinationsData.CurrentCombinations.CombinationItems.OrderBy(item => item.Combination.InternalOrder))
            {
                string dataCrop = item.DisplayDataCrop ?? "";
                // Replaces the second-to-last "/" with a line break so long crop text wraps. For
                // example, "A/B/C" has its last "/" at index 3; searching back from index 2 finds
                // the "/" at index 1, giving "A" + "\n" + "B/C". With a single "/" or none the
                // text stays as it is.
                int ind = dataCrop.LastIndexOf("/");
                if (ind != -1)
                {
                    int ind1 = dataCrop.LastIndexOf("/", ind - 1);
                    if (ind1 != -1)
                    {
                        dataCrop = dataCrop.Substring(0, ind1) + "\n" + dataCrop.Substring(ind1 + 1);
                    }
                        
                }

                var label = new Label
                {
                    Text = dataCrop,
                    FontSize = 14,
                    HeightRequest = 50,
                    TextColor = Color.FromArgb("#65AC1E"),
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill
                };
                // Column 0 shows the crop text, column 1 the previous value, column 2 the Use
                // value, and column 3 the editable entry.
                gridDataCombination.Add(label, 0, i1);

                var labelprev = new Label
                {
                    Text = item.PrevValue,
                    FontSize = 15,
                    HeightRequest = 50,
                    TextColor = Color.FromArgb("#65AC1E"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    FontAttributes = FontAttributes.Bold
                };
                gridDataCombination.Add(labelprev, 1, i1);

                var labelUse = new Label
                {
                    Text = item.Use,
                    FontSize = 20,
                    HeightRequest = 50,
                    TextColor = Colors.White,
                    BackgroundColor = Color.FromArgb("#65AC1E"),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    FontAttributes = FontAttributes.Bold
                };
                gridDataCombination.Add(labelUse, 2, i1);

                var entr = new MyEntry
                {
                    FontSize = 20,
                    HeightRequest = 50,
                    TextColor = Color.FromArgb("#65AC1E"),
                    IsEnabled = item.IsEnab,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                    BindingContext = "EditAssessment"
                };
                // Two-way binding writes keypad edits to the item's Entrytext, so changing
                // entry.Text in the handlers below updates the model item.
                entr.SetBinding(Entry.TextProperty, new Binding
                {
                    Source = item,
                    Path = "Entrytext",
                    Mode = BindingMode.TwoWay
                });
                entr.TextChanged += Handle_TextChanged;
                entr.Focused += this.Entry_Focused;
                entr.Unfocused += this.Entry_Unfocused;

                // The placeholder is padded with spaces and used by Button_Next and the "Down"
                // handlers to find the selected row; if two rows end up with the same placeholder,
                // the first of them is treated as the selected one.
                if (item.DisplayDataCrop != null && item.DisplayDataCrop.Length > 0)
                    entr.Placeholder = "                         " + item.DisplayDataCrop;
                else
                    entr.Placeholder = "                         " + item.DisplayData;
                              
                gridDataCombination.Add(entr, 3, i1);
                i1++;
            }
        }
        catch (Exception _ex)
        {
            Console.WriteLine(_ex.ToString());
            Console.Write(_ex.StackTrace);
            Crashes.TrackError(_ex);
            return;
        }
    }
  
    private void ChangeSuuPr(object sender, EventArgs args)
    {
        ChangeSuu();
    }

    private async System.Threading.Tasks.Task ChangeSuu()
    {
        await MainViewModel.GetInstance().EditAssessment.ComChangeSuuPr();
    }

    /// <summary>
    /// Each navigation handler waits for the view model command to finish before moving the
    /// highlight to the first entry; only the previous-sample handler reloads the grid first.
    /// </summary>
    private async void clicketPrevPlot(object sender, EventArgs e)
    {
        await MainViewModel.GetInstance().EditAssessment.CommandPrevPlot();
        SelectFirstEntry();
    }

    private async void clicketNextSample(object sender, EventArgs e)
    {
        await MainViewModel.GetInstance().EditAssessment.CommandNextSample();
        SelectFirstEntry();
    }

    private async void clicketPrevSample(object sender, EventArgs e)
    {
        await MainViewModel.GetInstance().EditAssessment.CommandPrevSample();
        ReloadGridDataCombination();
        SelectFirstEntry();
    }

    private async void clicketNextPlot(object sender, EventArgs e)
    {
        await MainViewModel.GetInstance().EditAssessment.CommandNextPlot();
        SelectFirstEntry();
    }

    /// <summary>
    /// Moves the highlight to the first MyEntry in the grid and scrolls to the top. If that entry
    /// is already selected it returns without changing anything or scrolling. Exceptions are logged
    /// and reported the same way as in CreateGridDataCombination.
    /// </summary>
    private async void SelectFirstEntry()
    {
        try
        {
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
                {
                    // Returns as soon as the first entry is found to be the current one, so the
                    // loop only ever looks at the first entry.
                    if (entry == entrySel) return;
                    
                    entry.BackgroundColor = Color.FromArgb("#65AC1E");
                    entry.TextColor = Colors.White;

                    entrySel.BackgroundColor = Colors.White;
                    entrySel.TextColor = Colors.Black;
                    
                    entrySel = entry;
                    await clViewEditComb2.ScrollToAsync(0, 0, true);
                    break;
                }
            }
        }
        catch (Exception _ex)
        {
            Console.WriteLine(_ex.ToString());
            Console.Write(_ex.StackTrace);
            Crashes.TrackError(_ex);
        }
    }


    /// <summary>
    /// Обработчик события создания таблицы для ввода значений combination<br />
    /// метод <see cref="CreateGridDataCombination"/>.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void InitLisEntry(object sender, EventArgs e)
    {
        CreateGridDataCombination();
    }

    /// <summary>
    /// Tapping an entry clears the old highlight, shows the custom keypad, hides the navigation
    /// buttons and marks the tapped entry as entrySel.
    /// </summary>
    private void Entry_Focused(object sender, FocusEventArgs e)
    {
        if (entrySel != null)
        {
            entrySel.BackgroundColor = Colors.White;
            entrySel.TextColor = Colors.Black;
        }

        MainViewModel.GetInstance().EditAssessment.VisibleKey = true;
        MainViewModel.GetInstance().EditAssessment.VisibleButtons = false;
        entrySel = (MyEntry)sender;
        entrySel.BackgroundColor = Color.FromArgb("#65AC1E");
        entrySel.TextColor = Colors.White;
        entrySel.SelectionLength = 0;
        // The entry gives up focus right after being highlighted, and its text is then changed
        // through the keypad handlers below; the cursor is moved to the end of any existing text.
        entrySel.Unfocus();
        if (entrySel.Text != null) entrySel.CursorPosition = entrySel.Text.Length;
    }

    private void Entry_Unfocused(object sender, FocusEventArgs e)
    {
    } 

    /// <summary>
    /// Appends the pressed key's text to the selected entry. "." is ignored when the text is empty
    /// or already has a dot, so "1.2" stays "1.2". Any other key first clears a lone "0" or ".", so
    /// "0" then "5" gives "5", not "05".
    /// </summary>
    private void Button_OnClicked(object sender, EventArgs e)
    {
        if (((Button)sender).Text == ".")
        {
            if (string.IsNullOrEmpty(entrySel.Text) || entrySel.Text.IndexOf('.') >= 0)
            {
                return;
            }
        }
        else if (entrySel.Text == "0" || entrySel.Text == ".")
        {
            entrySel.Text = "";
        }

        entrySel.Text = entrySel.Text + ((Button)sender).Text;
    }

    private void ButtonClear_OnClicked(object sender, EventArgs e)
    {
        entrySel.Text = "";
    }

    private void Button_Ondelcharacter(object sender, EventArgs e)
    {
        // Removes the last character, and does nothing when the text is null or empty.
        if (!string.IsNullOrEmpty(entrySel.Text)) entrySel.Text = entrySel.Text.Substring(0, entrySel.Text.Length - 1);
    }

    /// <summary>
    /// Moves the highlight to the entry after the selected one. nGrinPlot counts entries up to and
    /// including the target and sets the scroll offset at 40 per entry, so moving from the 2nd to
    /// the 3rd entry scrolls to 120. If the selected entry is last, or its placeholder matches no
    /// entry, nothing changes.
    /// </summary>
    private async void Button_Next(object sender, EventArgs e)
    {
        bool bfind = false;
        int nGrinPlot = 0;
        for (int i = 0; i < gridDataCombination.Children.Count(); i++)
        {
            if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
            {
                nGrinPlot++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    bfind = true;
                    continue;
                }
                
                if (!bfind) continue;
                entry.BackgroundColor = Color.FromArgb("#65AC1E");
                entry.TextColor = Colors.White;

                entrySel.BackgroundColor = Colors.White;
                entrySel.TextColor = Colors.Black;

                entrySel = entry;
                _ = clViewEditComb2.ScrollToAsync(0, nGrinPlot * 40, true);

                break;
            }
        }
    }

    /// <summary>
    /// Like Button_Next, but first copies the selected entry's text into the next entry, which then
    /// becomes selected.
    /// </summary>
    private void Button_CopyDown(object sender, EventArgs e)
    {
        bool bfind = false;
        int nGrinPlot = 0;
        for (int i = 0; i < gridDataCombination.Children.Count(); i++)
        {
            if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
            {
                nGrinPlot++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    bfind = true;
                    continue;
                }
                
                if (!bfind) continue;
                entry.BackgroundColor = Color.FromArgb("#65AC1E");
                entry.TextColor = Colors.White;

                entrySel.BackgroundColor = Colors.White;
                entrySel.TextColor = Colors.Black;

                entry.Text = entrySel.Text;

                entrySel = entry;
                // Scroll offset per entry count: 35 below 3, 40 from 3 to 5, 45 from 6 on; for
                // example 2 gives 70, 4 gives 160, 7 gives 315.
                int nOffset = nGrinPlot * 45;
                if (nGrinPlot < 3) nOffset = nGrinPlot * 35; else if (nGrinPlot < 6) nOffset = nGrinPlot * 40;
                _ = clViewEditComb2.ScrollToAsync(0, nOffset, true);

                break;
            }
        }
    }
    
    /// <summary>
    /// Tspecial Event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_100Down(object sender, EventArgs e)
    {
        // bfind records that the selected entry was found and bend that a following entry existed.
        // The two together decide whether the last row still gets its value after the loop.
        bool bfind = false;
        bool bend = false;
        int nGrinPlot = 0;
        for (int i = 0; i < gridDataCombination.Children.Count(); i++)
        {
            if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
            {
                nGrinPlot++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    bfind = true;
                    continue;
                }
                
                if (!bfind) continue;
                bend = true;
                entry.BackgroundColor = Color.FromArgb("#65AC1E");
                entry.TextColor = Colors.White;

                entrySel.BackgroundColor = Colors.White;
                entrySel.TextColor = Colors.Black;

                // Writes "100" into the entry being left before entrySel moves to the next row.
                entrySel.Text = "100";

                entrySel = entry;
                int nOffset = nGrinPlot * 45;
                if (nGrinPlot < 3) nOffset = nGrinPlot * 35; else if (nGrinPlot < 6) nOffset = nGrinPlot * 40;
                _ = clViewEditComb2.ScrollToAsync(0, nOffset, true);

                break;
            }
        }

        // When the selected entry is the last one, it still gets "100" even though the highlight
        // does not move.
        if (bfind && !bend) entrySel.Text = "100";
    }

    /// <summary>
    /// Tspecial Event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_0Down(object sender, EventArgs e)
    {
        // Same flow as Button_100Down, writing "0" into the selected entry and moving to the next
        // row, or only writing it when the selected entry is last.
        bool bfind = false;
        bool bend = false;
        int nGrinPlot = 0;
        for (int i = 0; i < gridDataCombination.Children.Count(); i++)
        {
            if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
            {
                nGrinPlot++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    bfind = true;
                    continue;
                }
                
                if (!bfind) continue;
                bend = true;
                entry.BackgroundColor = Color.FromArgb("#65AC1E");
                entry.TextColor = Colors.White;

                entrySel.BackgroundColor = Colors.White;
                entrySel.TextColor = Colors.Black;

                entrySel.Text = "0";

                entrySel = entry;
                int nOffset = nGrinPlot * 45;
                if (nGrinPlot < 3) nOffset = nGrinPlot * 35; else if (nGrinPlot < 6) nOffset = nGrinPlot * 40;
                _ = clViewEditComb2.ScrollToAsync(0, nOffset, true);

                break;
            }
        }

        if (bfind && !bend) entrySel.Text = "0";
    }

    /// <summary>
    /// Tspecial Event handler
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_MissingDown(object sender, EventArgs e)
    {
        // Same flow as Button_100Down, writing a lone "." into the selected entry;
        // Button_OnClicked later replaces that "." when a digit is pressed.
        bool bfind = false;
        bool bend = false;
        int nGrinPlot = 0;
        for (int i = 0; i < gridDataCombination.Children.Count(); i++)
        {
            if (gridDataCombination.Children.ElementAt(i) is MyEntry { } entry)
            {
                nGrinPlot++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    bfind = true;
                    continue;
                }
                
                if (!bfind) continue;
                bend = true;
                entry.BackgroundColor = Color.FromArgb("#65AC1E");
                entry.TextColor = Colors.White;

                entrySel.BackgroundColor = Colors.White;
                entrySel.TextColor = Colors.Black;

                entrySel.Text = ".";

                entrySel = entry;
                int nOffset = nGrinPlot * 45;
                if (nGrinPlot < 3) nOffset = nGrinPlot * 35; else if (nGrinPlot < 6) nOffset = nGrinPlot * 40;
                _ = clViewEditComb2.ScrollToAsync(0, nOffset, true);

                break;
            }
        }
          
        // Covers the last entry, where there is no next row to move to.
        if (bfind && !bend)
            entrySel.Text = ".";
    }


    /// <summary>
    /// Закрыть клавиатуру
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param> 
    private void Button_ClosedKeyboard(object sender, EventArgs e)
    {
        // Hides the keypad and shows the navigation buttons again; the highlight is cleared, but
        // entrySel still points to the same entry, so the next keypad press would edit it.
        MainViewModel.GetInstance().EditAssessment.VisibleKey = false;
        MainViewModel.GetInstance().EditAssessment.VisibleButtons = true;
        entrySel.BackgroundColor = Colors.White;
        entrySel.TextColor = Colors.Black;
    }

    /// <summary>
    /// Перейти к клавиатуре
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void Button_ChangeKeyboard(object sender, EventArgs e)
    {
        // The icon text works as a two-state toggle: "...." means the sample buttons are shown.
        // Switching hides them and widens the plot buttons, with previous plot spanning columns
        // 0–1 and next plot spanning 2–3. Switching back restores one column each, with next plot
        // in column 3.
        if (keyboardIcon != null)
        {
            if (keyboardIcon?.Text == "....")
            {
                keyboardIcon.Text = " .. ";
                bNextSample.IsVisible = false;
                bPrevSample.IsVisible = false;
                Grid.SetColumnSpan(bPrevPlot, 2);
                Grid.SetColumn(bNextPlot, 2);
                Grid.SetColumnSpan(bNextPlot, 2);
            }
            else
            {
                keyboardIcon.Text = "....";
                bNextSample.IsVisible = true;
                bPrevSample.IsVisible = true;
                Grid.SetColumnSpan(bPrevPlot, 1);
                Grid.SetColumn(bNextPlot, 3);
                Grid.SetColumnSpan(bNextPlot, 1);
            }
        }
    }
}
