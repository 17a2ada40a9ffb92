/*
 * Shows a popup that lists the rows of the edit assessment's DataCombination in a four-column grid
 * and lets the user fill in each row's value with an on-page keypad. The grid is built only once
 * its width is known. The first size change stores the width, ReloadGridDataCombination sizes the
 * columns from it, and CreateGridDataCombination adds three labels and one two-way bound MyEntry
 * per item. The field entrySel holds the highlighted entry that every keypad and fill button
 * writes to. The fill buttons find the entry after it by walking the grid's children and matching
 * placeholder text. Handle_TextChanged filters and normalizes the text in every entry, and
 * commands on the shared MainViewModel move between plots and samples, after which the first entry
 * is selected again.
 */
using MiroLix.Models;
using MiroLix.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Mopups.Pages;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;

namespace MiroLix.Views
{
    public partial class PopupEditCombination : PopupPage
    {
        /// <summary>
        /// Starts with the keypad hidden and the navigation buttons shown. Entry_Focused swaps
        /// these two flags and Button_ClosedKeyboard swaps them back. The rows themselves are not
        /// created here but in the size-changed handler, once the grid has a width.
        /// </summary>
        public PopupEditCombination()
        {
            InitializeComponent();
            MainViewModel.GetInstance().EditAssessment.VisibleKey = false;
            MainViewModel.GetInstance().EditAssessment.VisibleButtons = true;
           this.Appearing += OnPageAppearing;
            GetGridDataCombination();
        }

        public void GetGridDataCombination()
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();
        }

        List<MyEntry> myEntries = new List<MyEntry>();
        /// <summary>
        /// Starts as a detached MyEntry that is not in the grid, so the keypad and colour code can
        /// read and recolour it before any row has been picked. After that it always points at the
        /// highlighted grid entry.
        /// </summary>
        MyEntry entrySel = new MyEntry();
        void OnPageAppearing(object sender, EventArgs e)
        {
           
        }

        /// <summary>
        /// Adds rows to whatever the grid already holds and does not clear it;
        /// ReloadGridDataCombination clears the grid and sets its columns before calling this. Each
        /// item gets its crop text, previous value and use label in columns 0 to 2 and an editable
        /// entry in column 3.
        /// </summary>
        public void CreateGridDataCombination()
        {
            try
            {
                MainViewModel mainViewModel = MainViewModel.GetInstance();
                int rows = 0;
                // All row definitions are added in a first pass, so every row index used in the
                // second loop already exists. Three items give three Auto rows, numbered 0, 1 and
                // 2.
                foreach (var item in mainViewModel.EditAssessment.DataCombination)
                {
                    this.gridDataCombination.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
                    rows++;
                }
                int row = 0;
                foreach (var item in mainViewModel.EditAssessment.DataCombination)
                {
                    Label lbl1 = new Label
                    {
                        FontSize = 14,
                        HeightRequest = 50,
                        TextColor = Color.FromArgb("#65AC1E"),
                        Text = item.DisplayDataCrop,
                        HorizontalTextAlignment = TextAlignment.Start,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    gridDataCombination.Add(lbl1, 0, row);

                    Label lbl2 = new Label
                    {
                        FontSize = 15,
                        FontAttributes = FontAttributes.Bold,
                        HeightRequest = 50,
                        TextColor = Color.FromArgb("#65AC1E"),
                        Text = item.PrevValue,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    gridDataCombination.Add(lbl2, 1, row);

                    Label lbl3 = new Label
                    {
                        BackgroundColor = Color.FromArgb("#65AC1E"),
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        HeightRequest = 50,
                        TextColor = Colors.White,
                        Text = item.Use,
                        HorizontalTextAlignment = TextAlignment.Center,
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    gridDataCombination.Add(lbl3, 2, row);

                    var entry1 = new MyEntry
                    {
                        FontSize = 20,
                        FontAttributes = FontAttributes.Bold,
                        HeightRequest = 50,
                        TextColor = Color.FromArgb("#65AC1E"),
                        IsEnabled = item.IsEnab,
                        HorizontalTextAlignment = TextAlignment.End,
                        VerticalTextAlignment = TextAlignment.Center,
                    };
                    entry1.BindingContext = "EditAssessment";
                    // The binding source is taken by index rather than from the loop variable, so
                    // the entry in grid row n edits DataCombination[n]. This relies on the foreach
                    // order matching the list's index order.
                    entry1.SetBinding(Entry.TextProperty, new Binding("Entrytext") { Source = mainViewModel.EditAssessment.DataCombination[row], Mode = BindingMode.TwoWay});
                    entry1.TextChanged += Handle_TextChanged;
                    entry1.Focused += Entry_Focused;
                    entry1.Unfocused += Entry_Unfocused;
                    // The placeholder falls back to DisplayData when DisplayDataCrop is null or
                    // empty. Besides being shown, the placeholder is how the fill buttons tell
                    // rows apart, and a "%" in it switches on the 0 to 100 check in
                    // Handle_TextChanged.
                    if (item.DisplayDataCrop != null && item.DisplayDataCrop.Length > 0)
                    {
                        entry1.Placeholder = "                         " + item.DisplayDataCrop;
                    }
                    else
                    {
                        entry1.Placeholder = "                         " + item.DisplayData;
                    }
                    gridDataCombination.Add(entry1, 3, row);

                    row++;
                }
            }
            catch (Exception ex)
            {
                // A failure while building stops adding rows partway. The rows already added stay
                // in the grid, and the exception is written to the console and sent to App Center.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
                Crashes.TrackError(ex);
            }
        }

        void ChangeSuuPr(object sender, EventArgs args)
        {
           ChangeSuu();
        }

        /// <summary>
        /// Runs the view-model command first and rebuilds the grid only after it finishes, so the
        /// rows reflect the data the command produced.
        /// </summary>
        private async Task ChangeSuu()
        {
            await MainViewModel.GetInstance().EditAssessment.ComChangeSuuPr();
            
            ReloadGridDataCombination();
        }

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

        private async void clicketNextPlot(object sender, EventArgs e)
        {
            MainViewModel.GetInstance().EditAssessment.CommandNextPlot();
            SelectFirstEntry();
        }

        /// <summary>
        /// Moves the highlight to the first MyEntry among the grid children and scrolls the view
        /// back to the top. Only the first entry found is considered, because every path through
        /// the if block returns.
        /// </summary>
        private async void SelectFirstEntry()
        {
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                {
                    // When the first entry is already selected, nothing changes and the view is
                    // not scrolled.
                    if (entry == entrySel) {
                        return;
                    }
                    entry.BackgroundColor = Color.FromArgb("#65AC1E");
                    entry.TextColor = Colors.White;
                    this.entrySel.BackgroundColor = Colors.White;
                    this.entrySel.TextColor = Colors.Black;
                    this.entrySel = entry;
                    await this.clViewEditComb2.ScrollToAsync(0, 0, true);
                    return;
                }
            }

        }

        private void InitLisEntry(object sender, EventArgs e)
        {
            CreateGridDataCombination();
        }
        
        /// <summary>
        /// Tapping an entry makes it the selection. The old entry goes back to white and black, the
        /// new one gets the highlight colour, and the keypad replaces the buttons.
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
            this.entrySel = (MyEntry)sender;
            entrySel.BackgroundColor = Color.FromArgb("#65AC1E");
            entrySel.TextColor = Colors.White;
            this.entrySel.SelectionLength = 0;
            // Focus is released at once. The keypad handlers below edit entrySel.Text directly, so
            // they do not need the entry to keep focus.
            this.entrySel.Unfocus();
            // Puts the cursor at the end of any existing text; a null Text leaves the cursor where
            // it is.
            if (this.entrySel.Text != null)
            {
                this.entrySel.CursorPosition = this.entrySel.Text.Length;
            }
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
        }

        /// <summary>
        /// Appends the pressed button's text to the selected entry. A "." is ignored when the text
        /// is empty or already has one, so "12" becomes "12." but "12.5" stays "12.5". Any other
        /// key replaces a lone "0" or "." rather than appending, so "0" followed by 7 gives "7".
        /// </summary>
        void Button_OnClicked(object sender, EventArgs e)
        {
            if(((Button)sender).Text == ".")
            {
                if (string.IsNullOrEmpty(this.entrySel.Text) || this.entrySel.Text.IndexOf('.') >= 0)
                {
                    return;
                }
            } 
            else if(this.entrySel.Text == "0" || this.entrySel.Text == ".")
            {
                this.entrySel.Text = "";
            }
            this.entrySel.Text += ((Button)sender).Text;
        }

        void ButtonClear_OnClicked(object sender, EventArgs e)
        {
            this.entrySel.Text = "";
        }

        /// <summary>
        /// Removes the last character, so "12." becomes "12". Empty or null text is left alone.
        /// </summary>
        void Button_Ondelcharacter(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.entrySel.Text))
            {
                this.entrySel.Text = this.entrySel.Text.Substring(0, this.entrySel.Text.Length - 1);
            }

        }

        /// <summary>
        /// Moves the selection to the entry after the current one without changing any text. On the
        /// last entry, or when no entry matches, nothing happens.
        /// </summary>
        private async void Button_Next(object sender, EventArgs e)
        {
            bool flag = false;
            int row = 0;
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                {
                    row++;
                    // Rows are matched by placeholder text, not by reference. Every entry whose
                    // placeholder equals the selected one sets the flag, and the first later entry
                    // with a different placeholder is selected.
                    if (this.entrySel.Placeholder == entry.Placeholder)
                    {
                        flag = true;
                    }
                    else
                    {
                        if (flag)
                        {
                            entry.BackgroundColor = Color.FromArgb("#65AC1E");
                            entry.TextColor = Colors.White;
                            this.entrySel.BackgroundColor = Colors.White;
                            this.entrySel.TextColor = Colors.Black;
                            this.entrySel = entry;
                            // Scrolls by a fixed 40 per entry counted so far. If the third entry
                            // becomes selected, row is 3 and the offset is 120.
                            this.clViewEditComb2.ScrollToAsync(0, row * 40, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the selected entry's text into the next entry and then selects that entry. On the
        /// last row nothing is copied and the selection stays put.
        /// </summary>
        void Button_CopyDown(object sender, EventArgs e)
        {
            bool flag = false;
            int row = 0;
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                {
                    row++;
                    if (this.entrySel.Placeholder == entry.Placeholder)
                    {
                        flag = true;
                    }
                    else
                    {
                        if (flag)
                        {
                            entry.BackgroundColor = Color.FromArgb("#65AC1E");
                            entry.TextColor = Colors.White;
                            this.entrySel.BackgroundColor = Colors.White;
                            this.entrySel.TextColor = Colors.Black;
                            entry.Text = this.entrySel.Text;
                            this.entrySel = entry;
                            // The scroll step grows with the position of the entry. Row 2 gives 70
                            // (×35), row 4 gives 160 (×40) and row 7 gives 315 (×45).
                            int f = row * 45;
                            if (row < 3)
                            {
                                f = row * 35;
                            }
                            else if (row < 6)
                            {
                                f = row * 40;
                            }
                            this.clViewEditComb2.ScrollToAsync(0, f, true);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes "100" into the selected entry and then moves the selection to the next one, so
        /// repeated presses fill the rows downward. The scroll offset follows the same 35, 40 or 45
        /// steps as Button_CopyDown.
        /// </summary>
        void Button_100Down(object sender, EventArgs e)
        {
            bool flagAssign = false;
            bool flagUpdated = false;
            int row = 0;
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                {
                    row++;
                    if (this.entrySel.Placeholder == entry.Placeholder)
                    {
                        flagAssign = true;
                    }
                    else
                    { 
                        if (flagAssign)
                        {
                            flagUpdated = true;
                            entry.BackgroundColor = Color.FromArgb("#65AC1E");
                            entry.TextColor = Colors.White;
                            this.entrySel.BackgroundColor = Colors.White;
                            this.entrySel.TextColor = Colors.Black;
                            this.entrySel.Text = "100";
                            this.entrySel = entry;
                            int f = row * 45;
                            if (row < 3)
                            {
                                f = row * 35;
                            }
                            else if (row < 6)
                            {
                                f = row * 40;
                            }
                            this.clViewEditComb2.ScrollToAsync(0, f, true);
                            break;
                        }
                    }
                }
            }
            // On the last row there is no next entry, so the value is written in place and the
            // selection stays. If no entry matched, flagAssign is false and nothing is written.
            if(flagAssign && !flagUpdated)
            {
                this.entrySel.Text = "100";
            }
        }

        /// <summary>
        /// Same walk as Button_100Down, but writes "0" before moving to the next entry.
        /// </summary>
        void Button_0Down(object sender, EventArgs e)
        {
            bool flagAssign = false;
            bool flagUpdated = false;
            int row = 0;
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                {
                    row++;
                    if (this.entrySel.Placeholder == entry.Placeholder)
                    {
                        flagAssign = true;
                    }
                    else
                    {
                        if (flagAssign)
                        {
                            flagUpdated = true;
                            entry.BackgroundColor = Color.FromArgb("#65AC1E");
                            entry.TextColor = Colors.White;
                            this.entrySel.BackgroundColor = Colors.White;
                            this.entrySel.TextColor = Colors.Black;
                            this.entrySel.Text = "0";
                            this.entrySel = entry;
                            int f = row * 45;
                            if (row < 3)
                            {
                                f = row * 35;
                            }
                            else if (row < 6)
                            {
                                f = row * 40;
                            }
                            this.clViewEditComb2.ScrollToAsync(0, f, true);
                            break;
                        }
                    }
                }
            }
            if (flagAssign && !flagUpdated)
            {
                this.entrySel.Text = "0";
            }
        }

        /// <summary>
        /// Same walk as Button_100Down, but writes ".". Handle_TextChanged lets a lone "." through
        /// unchanged, so the mark is kept as entered.
        /// </summary>
        void Button_MissingDown(object sender, EventArgs e)
        {
            bool flagAssign = false;
            bool flagUpdated = false;
            int row = 0;
            for (int i = 0; i < gridDataCombination.Children.Count(); i++)
            {
                if (gridDataCombination.Children.ElementAt(i) is MyEntry entry)
                { 
                    row++;
                    if (this.entrySel.Placeholder == entry.Placeholder)
                    {
                        flagAssign = true;
                    }
                    else
                    {
                        if (flagAssign)
                        {
                            flagUpdated = true;
                            entry.BackgroundColor = Color.FromArgb("#65AC1E");
                            entry.TextColor = Colors.White;
                            this.entrySel.BackgroundColor = Colors.White;
                            this.entrySel.TextColor = Colors.Black;
                            this.entrySel.Text = ".";
                            this.entrySel = entry;
                            int f = row * 45;
                            if (row < 3)
                            {
                                f = row * 35;
                            }else if(row < 6)
                            {
                                f = row * 40;
                            }
                            this.clViewEditComb2.ScrollToAsync(0, f, true);
                            break;
                        }
                    }
                }
            }
            if (flagAssign && !flagUpdated)
            {
                this.entrySel.Text = ".";
            }
        }

        /// <summary>
        /// Hides the keypad, shows the buttons again and clears the highlight. entrySel keeps its
        /// reference, so later keypad presses still go to that entry.
        /// </summary>
        void Button_ClosedKeyboard(object sender, EventArgs e)
        {
            MainViewModel.GetInstance().EditAssessment.VisibleKey = false;
            MainViewModel.GetInstance().EditAssessment.VisibleButtons = true;
            entrySel.BackgroundColor = Colors.White;
            entrySel.TextColor = Colors.Black;
        }

        /// <summary>
        /// Normalizes an entry's text after every change. It drops a trailing character that is not
        /// a digit or separator, converts separators to the current culture's one, keeps at most
        /// two decimals and limits "%" rows to whole numbers from 0 to 100.
        /// </summary>
        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var t = (Entry)sender;
                if (t.Text != null && t.Text.Length > 0)
                {
                    // A lone "." is accepted as typed, which is how the missing-value mark stays
                    // in place.
                    if (t.Text == ".") {
                        return;
                    }
                    // Only the last character is checked, because each keypad press or keystroke
                    // appends one character. "12a" becomes "12".
                    if (t.Text.Last ()  != '0' &&
                        t.Text.Last () != '1' &&
                        t.Text.Last () != '2' &&
                        t.Text.Last () != '3' &&
                        t.Text.Last () != '4' &&
                        t.Text.Last () != '5' &&
                        t.Text.Last() != '6' &&
                        t.Text.Last() != '7' &&
                        t.Text.Last() != '8' &&
                        t.Text.Last() != '9' &&
                        t.Text.Last () != '.' &&
                        t.Text.Last () != ',')
                    {
                        string str = t.Text;
                        str = str.Remove(str.Length - 1);
                        // Assigning Text raises TextChanged again, so the shortened text goes
                        // through this handler once more.
                        t.Text = str;
                    }
                    else 
                    {
                        // Passing false ignores the user's overrides and takes the culture's own
                        // decimal separator.
                        string dec = new CultureInfo(CultureInfo.CurrentCulture.Name, false).NumberFormat.NumberDecimalSeparator;
                        // Both "," and "." are turned into the culture's separator. With "." as
                        // the separator, "1,5" becomes "1.5".
                        var text = dec == "." ? t.Text.Replace(",", ".") : t.Text.Replace(".", ",");
                        if (text.Substring(text.Length - 1) == "." || text.Substring(text.Length - 1) == ",")
                        {
                            // A separator typed after another one is dropped, so "1.2." becomes
                            // "1.2".
                            if (text.Count(f => f == ',') + text.Count(f => f == '.') > 1)
                            {
                                text = text.Substring(0, text.Length - 1);
                            }
                        }
                        var index = text.IndexOf(dec);
                        // Keeps at most two digits after the separator. For "1.234" the index is 1
                        // and the length is 5, so the text becomes "1.23".
                        if (index > 0 && (text.Length - index) > 3)
                            text = text.Substring(0, index + 3);
                        // The integer part is parsed before the separator. A parse failure, such
                        // as ".5" with an empty integer part, goes to the catch block and leaves
                        // the text as it was.
                        if (t.Placeholder != null && t.Placeholder.Contains("%"))
                        {
                            long number = 0;
                            if (text.Contains(dec))
                            {
                                number = long.Parse(text.Substring(0, text.IndexOf(dec)));
                            }
                            else
                            {
                                number = long.Parse(text);
                            }                 
                            // "101" and "100.5" are rejected, while "100" and "99.5" pass. After
                            // the alert, text with a separator is cleared and a whole number loses
                            // its last digit, so "101" becomes "10".
                            if (number < 0 || (number == 100 && text.Contains(dec)) || number > 100)
                            {
                                Application.Current.MainPage.DisplayAlert("Wrong value", "You can only enter integers between 0 and 100", "Accept");
                                if (text.Contains(dec))
                                {
                                    t.Text = "";
                                }
                                else
                                {
                                    var textN = number.ToString();
                                    t.Text = textN.ToString().Substring(0, textN.Length - 1);
                                }
                                return;
                            }
                        }
                        // Writing the normalized text raises TextChanged again. The second pass
                        // finds nothing to change and assigns the same text.
                        t.Text = text;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here are only written to the console and are not reported to App Center.
                Console.WriteLine(ex.ToString());
                Console.Write(ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Together these let the grid be built once, on the first size change with a positive
        /// width, and remember that width for later rebuilds.
        /// </summary>
        private bool gridDataCombinationLoaded;
        double _lastWidthGridDataCombination = 0;

        /// <summary>
        /// Later size changes are ignored once the flag is set. The columns keep the width from the
        /// first layout even if the grid is resized.
        /// </summary>
        private void GridDataCombination_OnSizeChanged(object sender, EventArgs e)
        {
            var t = sender as Grid;
            if (t != null && t.Width > 0 && gridDataCombinationLoaded==false)
            {
                gridDataCombinationLoaded = true;
                _lastWidthGridDataCombination = t.Width;
                ReloadGridDataCombination();
            }
        }

        /// <summary>
        /// Clears the columns, rows and children, then rebuilds everything from the stored width.
        /// Before any width is known it does nothing, so ChangeSuu leaves the grid empty until
        /// layout has happened.
        /// </summary>
        private void ReloadGridDataCombination()
        {
            if (_lastWidthGridDataCombination > 0)
            {
                gridDataCombination.ColumnDefinitions.Clear();
                gridDataCombination.RowDefinitions.Clear();
                gridDataCombination.Children.Clear();
                var asigne = 80;
                var plot = 30;
                var use = 50;
                // The first column takes what the fixed columns and a 15 margin leave. A width of
                // 400 gives 400 - 80 - 30 - 50 - 15 = 225.
                var w = _lastWidthGridDataCombination - asigne-plot-use-15;
                this.gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(w)
                });
                this.gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(use)
                });
                this.gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(plot)
                });
                this.gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = new GridLength(asigne)
                });
                // Column order is text, use (50), plot (30) and entry (80), so the three labels
                // and the entry land in columns 0 to 3.
                CreateGridDataCombination();
            }
        }

        /// <summary>
        /// Keeps the scroll view as tall as its containing grid whenever that grid gets a positive
        /// height.
        /// </summary>
        private void GridContain_OnSizeChanged(object sender, EventArgs e)
        {
            var t = sender as Grid;
            if (t != null && t.Height > 0)
            {
                this.clViewEditComb2.HeightRequest = t.Height;
            }
        }

        void ChangeSuuPr(object sender, TappedEventArgs e)
        {
        }
    }
}
