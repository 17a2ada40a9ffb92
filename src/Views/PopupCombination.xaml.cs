/*
 * Builds and runs a popup form where each item in the camera view model's DataCombination list
 * gets a grid row. Each row holds three labels and a numeric entry bound two-way to that item's
 * Entrytext. The grid is laid out once, when it first gets a real width, and is then filled row by
 * row. Focusing an entry makes it the selected entry (entrySel) and shows a keypad whose button
 * handlers edit entrySel.Text directly. The Next and fill-down buttons walk the grid's children to
 * move the selection one row down and scroll to it. Every text change passes through
 * Handle_TextChanged, which trims the input to a number with at most two decimals in the current
 * culture's format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using MiroLix.ViewModels;
using MiroLix.Models;
using Microsoft.Maui.Graphics.Platform;
using System.Globalization;
using Plugin.Media;
using Microsoft.AppCenter.Crashes;
using System.Diagnostics;
using MiroLix.Services;
using Microsoft.AppCenter.Analytics;
using Mopups.Pages;
using Mopups.Services;

namespace MiroLix.Views;

public partial class PopupCombinationPage : PopupPage
{
    /// <summary>
    /// Set on the first size change with a positive width, so the column layout and rows are built
    /// only once even if the grid's size changes again.
    /// </summary>
    private bool gridDataCombinationLoaded;
    private List<MyEntry> myEntries = new List<MyEntry>();
    /// <summary>
    /// The currently selected row entry. It starts as a detached entry that is not in the grid, so
    /// keypad presses before any row is focused change nothing visible.
    /// </summary>
    private MyEntry entrySel = new MyEntry();

    public PopupCombinationPage()
    {
        InitializeComponent();
        // The keypad starts hidden; Entry_Focused shows it again when a row is picked.
        MainViewModel.GetInstance().Camera.VisibleKey = false;
        GetGridDataCombination();
    }

    public void GetGridDataCombination()
    {
        // Passes the grid itself to the camera view model, which works with it through its own
        // method.
        MainViewModel.GetInstance().Camera.GetGridDataCombination(gridDataCombinationPopup);
    }

    public void CreateGridDataCombination()
    {
        try
        {
             // Rows are built in two passes: the first adds one RowDefinition per item, so the
             // second can place each item's four views at row j. For a list of three items, rows
             // 0, 1 and 2 exist before any view is added.
             MainViewModel mainViewModel = MainViewModel.GetInstance();
        int i = 0;
        foreach (EditCombination editCrop in mainViewModel.Camera.DataCombination)
        {             
            gridDataCombinationPopup.RowDefinitions.Add(new RowDefinition());
            i++;
        }
        int j = 0;
        foreach (EditCombination editCrop in mainViewModel.Camera.DataCombination)
        {
            var labelEvIdCode = new Label
            {
                FontSize = 14,
                HeightRequest = 50,
                TextColor = Color.FromArgb("#65AC1E"),
                Text = editCrop.DisplayDataCrop,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            gridDataCombinationPopup.Add(labelEvIdCode, 0, j);
            gridDataCombinationPopup.SetColumnSpan(labelEvIdCode, 1);

            var labelPrevValue = new Label
            {
                FontSize = 12,
                HeightRequest = 50,
                TextColor = Color.FromArgb("#65AC1E"),
                Text = editCrop.PrevValue,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill
            };
            gridDataCombinationPopup.Add(labelPrevValue, 1, j);

            var labelUseValue = new Label
            {
                FontSize = 20,
                HeightRequest = 50,
                TextColor = Colors.White,
                BackgroundColor = Color.FromArgb("#65AC1E"),
                Text = editCrop.Use,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                FontAttributes = FontAttributes.Bold
            };
            gridDataCombinationPopup.Add(labelUseValue, 2, j);
            var myEntry = new MyEntry           
                {
                    FontSize = 20,
                    HeightRequest = 50,
                    TextColor = Color.FromArgb("#65AC1E"),
                    IsEnabled = true,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    FontAttributes = FontAttributes.Bold
                };
            myEntry.BindingContext = "Camera";
            // The binding source is the item at the same index j as the foreach item, so each
            // entry's text is read from and written back to that item's Entrytext. TwoWay mode
            // means keypad edits reach the model.
            myEntry.SetBinding(Entry.TextProperty, new Binding("Entrytext", mode: BindingMode.TwoWay, source: mainViewModel.Camera.DataCombination[j]));
            // Hooks up input filtering and selection handling. Because the keypad writes Text
            // directly, Handle_TextChanged sees every keypad change too.
            myEntry.TextChanged += Handle_TextChanged;
            myEntry.Focused += Entry_Focused;
            // The placeholder shows DisplayDataCrop when it has text and DisplayData otherwise,
            // after a run of 25 spaces. The navigation buttons also compare placeholders to find
            // the selected row.
            if (editCrop.DisplayDataCrop != null && editCrop.DisplayDataCrop.Length > 0)
            {
                myEntry.Placeholder = "                         " + editCrop.DisplayDataCrop;
            }
            else
            {
                myEntry.Placeholder = "                         " + editCrop.DisplayData;
            }           
            gridDataCombinationPopup.Add(myEntry, 3, j);            
            j++;
        }
        }
        catch (Exception e)
        {
            // Errors while building rows are written to the console and reported through App
            // Center's Crashes.TrackError; any rows added before the error stay in the grid.
            Console.WriteLine(e.ToString());
            Console.Write(e.StackTrace);
            Crashes.TrackError(e);
        }
    }

    private async void clicketNextPlot(object sender, EventArgs e)
    {
        // Forwards to the assessment view model's next-plot command.
        MainViewModel.GetInstance().EditAssessment.CommandNextPlot();
    }

    private void InitLisEntry(object sender, EventArgs e)
    {
        // Builds rows into the grid as it stands, without clearing columns, rows or children
        // first.
        CreateGridDataCombination();
    }

    private void Entry_Focused(object sender, FocusEventArgs e)
    {
        // Restores the previous selection's colours before the new entry is highlighted, so only
        // one row looks selected.
        if (entrySel != null)
        {
            entrySel.BackgroundColor = Colors.White;
            entrySel.TextColor = Colors.Black;
        }
        MainViewModel.GetInstance().Camera.VisibleKey = true;
        entrySel = (MyEntry)sender;
        entrySel.BackgroundColor = Color.FromArgb("#65AC1E");
        entrySel.TextColor = Colors.White;
        entrySel.SelectionLength = 0;
        // Focus is dropped right after selection. The entry stays selected through entrySel and is
        // edited by the keypad buttons rather than by typing.
        entrySel.Unfocus();
        // With text present, the cursor goes after the last character; with null text, the cursor
        // is left as it is.
        if (entrySel.Text != null)
        {
            entrySel.CursorPosition = entrySel.Text.Length;
        }
    }

    private void Button_OnClicked(object sender, EventArgs e)
    {
        // A decimal point is accepted only when the text is non-empty and has no '.' yet, so "12"
        // becomes "12." but "" and "1.5" are left alone. Any other key replaces a lone "0", so "0"
        // then "7" gives "7", not "07"; pressing "." on "0" gives "0.".
        if (((Button)sender).Text == ".")
        {
            if ((entrySel.Text == null) || (entrySel.Text.IndexOf('.') >= 0) || (entrySel.Text == ""))
            { return; }
        }
        else if (entrySel.Text == "0")
        {
            entrySel.Text = "";
        }

        entrySel.Text += ((Button)sender).Text;
    }

    private void ButtonClear_OnClicked(object sender, EventArgs e)
    {
        entrySel.Text = "";
    }

    private void Button_Ondelcharacter(object sender, EventArgs e)
    {
        if (entrySel.Text != null && entrySel.Text.Length > 0)
        {
            // Drops the last character; null or empty text is left unchanged.
            entrySel.Text = entrySel.Text.Substring(0, entrySel.Text.Length - 1);
        }
    }


    private async void Button_Next(object sender, EventArgs e)
    {
        // The loop counts MyEntry children in i and sets encontrado when it reaches the entry
        // whose placeholder equals the selected one. The next entry with a different placeholder
        // becomes the new selection. Non-entry children such as labels are skipped, and if the
        // selected row is the last one nothing changes.
        bool encontrado = false;
        int i = 0;
        for (int j = 0; j < gridDataCombinationPopup.Children.Count(); j++)
        {
            var entry = gridDataCombinationPopup.Children.ElementAt(j) as MyEntry;
            if (entry != null)
            {
                i++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    encontrado = true;
                }
                else
                {
                    if (encontrado == true)
                    {
                        entry.BackgroundColor = Color.FromArgb("#65AC1E");
                        entry.TextColor = Colors.White;
                        entrySel.BackgroundColor = Colors.White;
                        entrySel.TextColor = Colors.Black;
                        entrySel = entry;
                        // The scroll offset grows with the 1-based entry count i: 35 per row below
                        // 3, 40 below 6, and 45 from then on. For example, i = 2 gives 70, i = 4
                        // gives 160 and i = 7 gives 315.
                        int distance = i * 45;
                        if (i < 3) { distance = i * 35; }
                        else if (i < 6) { distance = i * 40; }
                        await clViewEditComb.ScrollToAsync(0, distance, true);
                        break;
                    }
                }
            }
        }
    }


    private void Button_CopyDown(object sender, EventArgs e)
    {
        // Same walk as Button_Next, but the selected entry's text is copied into the next row
        // before that row becomes the selection. On the last row nothing is copied.
        bool encontrado = false;
        int i = 0;
        for (int j = 0; j < gridDataCombinationPopup.Children.Count(); j++)
        {
            var entry = gridDataCombinationPopup.Children.ElementAt(j) as MyEntry;
            if (entry != null)
            {
                i++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    encontrado = true;
                }
                else
                {
                    if (encontrado == true)
                    {
                        entry.BackgroundColor = Color.FromArgb("#65AC1E");
                        entry.TextColor = Colors.White;
                        entrySel.BackgroundColor = Colors.White;
                        entrySel.TextColor = Colors.Black;
                        // Assigning Text raises TextChanged on the target entry, so the copied
                        // value is filtered again and, through the binding, written to that row's
                        // item.
                        entry.Text= entrySel.Text;
                        entrySel = entry;
                        int distance = i * 45;
                        if (i < 3) { distance = i * 35; }
                        else if (i < 6) { distance = i * 40; }
                        clViewEditComb.ScrollToAsync(0, distance, true);
                        break;
                    }
                }
            }
        }
    }

    private void Button_100Down(object sender, EventArgs e)
    {
        bool encontrado = false;
        // finBucle records whether a next row was found. On the last row the loop ends without it,
        // and the value is then written after the loop.
        bool finBucle = false;
        int i = 0;
        for (int j = 0; j < gridDataCombinationPopup.Children.Count(); j++)
        {
            var entry = gridDataCombinationPopup.Children.ElementAt(j) as MyEntry;
            if (entry != null)
            {
                i++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    encontrado = true;
                }
                else
                {
                    if (encontrado == true)
                    {
                        finBucle = true;
                        entry.BackgroundColor = Color.FromArgb("#65AC1E");
                        entry.TextColor = Colors.White;
                        entrySel.BackgroundColor = Colors.White;
                        entrySel.TextColor = Colors.Black;
                        // The value is written to the old selection before entrySel moves on, so
                        // the current row gets "100" and the next row becomes selected with its
                        // text unchanged.
                        entrySel.Text = "100";
                        entrySel = entry;
                        int distance = i * 45;
                        if (i < 3) { distance = i * 35; }
                        else if (i < 6) { distance = i * 40; }
                        clViewEditComb.ScrollToAsync(0, distance, true);
                        break;
                    }
                }
            }
        }

        // Covers the last row: the selected entry was found but no row follows, so "100" is
        // written in place and the selection stays.
        if ((encontrado == true) && (finBucle == false))
        {
            entrySel.Text = "100";
        }
    }

    private void Button_0Down(object sender, EventArgs e)
    {
        // Same as Button_100Down, but writes "0" to the selected row.
        bool encontrado = false;
        bool finBucle = false;
        int i = 0;
        for (int j = 0; j < gridDataCombinationPopup.Children.Count(); j++)
        {
            var entry = gridDataCombinationPopup.Children.ElementAt(j) as MyEntry;
            if (entry != null)
            {
                i++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    encontrado = true;
                }
                else
                {
                    if (encontrado == true)
                    {
                        finBucle = true;
                        entry.BackgroundColor = Color.FromArgb("#65AC1E");
                        entry.TextColor = Colors.White;
                        entrySel.BackgroundColor = Colors.White;
                        entrySel.TextColor = Colors.Black;
                        entrySel.Text = "0";
                        entrySel = entry;
                        int distance = i * 45;
                        if (i < 3) { distance = i * 35; }
                        else if (i < 6) { distance = i * 40; }
                        clViewEditComb.ScrollToAsync(0, distance, true);
                        break;
                    }
                }
            }
        }

        if ((encontrado == true) && (finBucle == false))
        {
            entrySel.Text = "0";
        }
    }

    private void Button_MissingDown(object sender, EventArgs e)
    {
        // Same as Button_100Down, but writes a single "." instead. Handle_TextChanged returns
        // early on exactly ".", so that value is kept as written.
        bool encontrado = false;
        bool finBucle = false;
        int i = 0;
        for (int j = 0; j < gridDataCombinationPopup.Children.Count(); j++)
        {
            var entry = gridDataCombinationPopup.Children.ElementAt(j) as MyEntry;
            if (entry != null)
            {
                i++;
                if (entrySel.Placeholder == entry.Placeholder)
                {
                    encontrado = true;
                }
                else
                {
                    if (encontrado == true)
                    {
                        finBucle = true;
                        entry.BackgroundColor = Color.FromArgb("#65AC1E");
                        entry.TextColor = Colors.White;
                        entrySel.BackgroundColor = Colors.White;
                        entrySel.TextColor = Colors.Black;
                        entrySel.Text = ".";
                        entrySel = entry;
                        int distance = i * 45;
                        if (i < 3) { distance = i * 35; }
                        else if (i < 6) { distance = i * 40; }
                        clViewEditComb.ScrollToAsync(0, distance, true);
                        break;
                    }
                }
            }
        }

        if ((encontrado == true) && (finBucle == false))
        {
            entrySel.Text = ".";
        }
    }

    private void Button_ClosedKeyboard(object sender, EventArgs e)
    {
        // Hides the keypad and clears the highlight, but entrySel still points at the last row, so
        // later keypad presses still change it.
        MainViewModel.GetInstance().Camera.VisibleKey = false;
        entrySel.BackgroundColor = Colors.White;
        entrySel.TextColor = Colors.Black;
    }

    private void Handle_TextChanged(object sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
        try
        {
            // Assigning entry.Text inside this handler raises TextChanged again, so each
            // correction below runs the filter once more on the corrected text. Exceptions,
            // including parse failures from long.Parse, are only written to the console.
            Entry entry = (Entry)sender;
            if ((entry.Text != null) && (entry.Text.Length > 0))
            {
                // A lone "." is kept as entered. A longer text starting with '.' loses that
                // character, so ".5" becomes "5".
                if (entry.Text == ".")
                {
                    return;
                }
                else if ((entry.Text.Length > 1) && (entry.Text[0] == '.'))
                {
                    entry.Text = entry.Text.Substring(1);
                }

                // Only the last character is checked, since keypad input appends one character at
                // a time. If it is not a digit, '.' or ',', it is removed, so "12a" becomes "12".
                if ((entry.Text.Last() != '0') && (entry.Text.Last() != '1') && (entry.Text.Last() != '2') && (entry.Text.Last() != '3') &&
                    (entry.Text.Last() != '4') && (entry.Text.Last() != '5') && (entry.Text.Last() != '6') && (entry.Text.Last() != '7') &&
                    (entry.Text.Last() != '8') && (entry.Text.Last() != '9') && (entry.Text.Last() != '.') && (entry.Text.Last() != ','))
                {
                    string txtMod = entry.Text;
                    txtMod = txtMod.Remove(txtMod.Length - 1);
                    entry.Text = txtMod;
                }
                else
                {
                    //busqueda y verificación del formato decimal correcto
                    CultureInfo culInf = new CultureInfo(CultureInfo.CurrentCulture.Name, false);
                    string decimalSeparator = culInf.NumberFormat.NumberDecimalSeparator;
                    string txt;
                    // Both separators are mapped to the culture's decimal separator, so under a
                    // culture using ',', "3.5" becomes "3,5".
                    if (decimalSeparator == ".")
                    {
                        txt = entry.Text.Replace(",", ".");
                    }
                    else
                    {
                        txt = entry.Text.Replace(".", ",");
                    }

                    // A trailing separator is dropped when the text already holds another one, so
                    // "1,2," becomes "1,2".
                    if ((txt.Substring(txt.Length - 1) == ".") || (txt.Substring(txt.Length - 1) == ","))
                    {
                        if (txt.Count(f => f == ',') + txt.Count(f => f == '.') > 1)
                        {
                            txt = txt.Substring(0, txt.Length - 1);
                        }
                    }

                    //Tratamiento de forma que solo dejamos aceptar dos decimales en el resultado final
                    int index = txt.IndexOf(decimalSeparator);            
                    // At most two digits may follow the separator. For "12,345", index is 2 and
                    // length is 6; since 6 − 2 = 4 > 3, the text is cut to "12,34". A separator at
                    // position 0 is not cut.
                    if ((index > 0) && ((txt.Length - index) > 3))
                    {
                        txt = txt.Substring(0, index + 3);
                    }

                    // Rows whose placeholder contains "%" accept only 0 to 100. Only the whole
                    // part before the separator is parsed, and 100 with any decimal part is
                    // rejected.
                    if(entry.Placeholder.Contains("%") == true)
                    {
                        long valueInt = 0;
                        if (txt.Contains(decimalSeparator) == true)
                        {
                            valueInt = long.Parse(txt.Substring(0, txt.IndexOf(decimalSeparator)));
                        }
                        else
                        {
                            valueInt = long.Parse(txt);
                        }
                        if((valueInt < 0) || ((valueInt == 100) && (txt.Contains(decimalSeparator) == true)) || (valueInt > 100))
                        {
                            Application.Current.MainPage.DisplayAlert("Wrong value", "You can only enter integers between 0 and 100", "Accept");
                            // On a rejected value, text with a separator is cleared, while a whole
                            // number loses its last digit, so "150" becomes "15" after the alert.
                            if (txt.Contains(decimalSeparator) == true)
                            {
                                entry.Text = "";
                            }
                            else
                            {
                                string txtValue = valueInt.ToString();
                                entry.Text = txtValue.ToString().Substring(0, txtValue.Length - 1);
                            }
                            return;
                        }
                    }

                    // Writes the normalized text back; through the two-way binding it reaches the
                    // row's item.
                    entry.Text = txt;                                        
                }
            }            
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
        }
    }

    private void GridDataCombinationPopup_OnSizeChanged(object sender, EventArgs e)
    {
        var currentView = sender as Grid;
        // Building waits for a positive width because the first column's size is computed from it.
        // The flag keeps later size changes from building the rows again.
        if (currentView != null && currentView.Width > 0 && gridDataCombinationLoaded == false)
        {
            gridDataCombinationLoaded = true;
            // Columns, rows and children are cleared first, so the four columns and the rows are
            // added to an empty grid.
            gridDataCombinationPopup.ColumnDefinitions.Clear();
            gridDataCombinationPopup.RowDefinitions.Clear();
            gridDataCombinationPopup.Children.Clear();
            int widthImage = 80;
            int widthField = 30;
            int widthPrevValue = 50;
            // The first column takes what is left after the fixed columns and 15 units: for a
            // width of 400, 400 − 80 − 30 − 50 − 15 = 225. Column 1 gets 50 for the previous
            // value, column 2 gets 30 for the Use label and column 3 gets 80 for the entry.
            double displayColumnWidth = currentView.Width - widthImage - widthField - widthPrevValue - 15;
            gridDataCombinationPopup.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(displayColumnWidth)
            });        
            gridDataCombinationPopup.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(widthPrevValue)
            });
            gridDataCombinationPopup.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(widthField)
            });
            gridDataCombinationPopup.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(widthImage)
            });

            CreateGridDataCombination();
        }
    }

    private void GridContain_OnSizeChanged(object sender, EventArgs e)
    {
        var currentView = sender as Grid;
        if (currentView != null && currentView.Height > 0)
        {
            // The scroll view is given the container's height whenever that height is positive, so
            // its size follows the container.
            clViewEditComb.HeightRequest = currentView.Height;
        }
    }
}
