/*
 * Filters numeric text typed into entries, builds the combination data grid once its container has
 * a width, and keeps a scroll view's height matched to its container. Handle_TextChanged rewrites
 * the entry's text on each change, and each rewrite raises TextChanged again for the new text. The
 * first nonzero width of the data grid sets gridDataCombinationLoaded and stores that width in
 * _lastWidthGridDataCombination. ReloadGridDataCombination rebuilds the grid on the main thread
 * from that stored width, so it does nothing until a width has been recorded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CommunityToolkit.Maui.Views;
using Microsoft.AppCenter.Analytics;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Mopups.Pages;

namespace MiroLix.Views.EditCombinations;

public partial class EditCombinationView : PopupPage
{
    private void Handle_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            var entry = (Entry)sender;
            if (entry.Text != null && entry.Text.Length > 0)
            {
                if (entry.Text == ".")
                {
                    return;
                }

                // Only the last character is checked, so only the newest keystroke is removed when
                // it is not a digit, dot or comma.
                if (entry.Text.Last() != '0' && entry.Text.Last() != '1' && entry.Text.Last() != '2'
                                             && entry.Text.Last() != '3' && entry.Text.Last() != '4' &&
                                             entry.Text.Last() != '5'
                                             && entry.Text.Last() != '6' && entry.Text.Last() != '7' &&
                                             entry.Text.Last() != '8'
                                             && entry.Text.Last() != '9' && entry.Text.Last() != '.' &&
                                             entry.Text.Last() != ',')
                {
                    var text = entry.Text;
                    text = text.Remove(text.Length - 1);
                    entry.Text = text;
                }
                else
                {
                    // Dots and commas are both turned into the current culture's decimal
                    // separator, so "1,5" becomes "1.5" when the separator is a dot.
                    var cultureInfo = new CultureInfo(CultureInfo.CurrentCulture.Name, false);

                    var separator = cultureInfo.NumberFormat.NumberDecimalSeparator;

                    string textReplaced;
                    if (separator == ".")
                    {
                        textReplaced = entry.Text.Replace(",", ".");
                    }
                    else
                    {
                        textReplaced = entry.Text.Replace(".", ",");
                    }

                    // When the text ends in a separator and already holds another one, the
                    // trailing one is dropped, so "1.2." becomes "1.2".
                    if (textReplaced.Substring(textReplaced.Length - 1) == "."
                        || textReplaced.Substring(textReplaced.Length - 1) == ",")
                    {
                        if (textReplaced.Count(f => f == ',') + textReplaced.Count(f => f == '.') > 1)
                        {
                            textReplaced = textReplaced.Substring(0, textReplaced.Length - 1);
                        }
                    }

                    var ind = textReplaced.IndexOf(separator);

                    // Keeps at most two digits after the separator: for "3.456", ind is 1 and 5 -
                    // 1 = 4 > 3, so the text becomes "3.45". A text that starts with the separator
                    // has ind 0 and is not trimmed.
                    if (ind > 0 && textReplaced.Length - ind > 3)
                    {
                        textReplaced = textReplaced.Substring(0, ind + 3);
                    }

                    // A placeholder containing "%" marks a percentage field, and only its integer
                    // part is range-checked.
                    if (entry.Placeholder != null && entry.Placeholder.Contains("%"))
                    {
                        long entryValue = 0;
                        if (textReplaced.Contains(separator))
                        {
                            entryValue = Int64.Parse(textReplaced.Substring(0, textReplaced.IndexOf(separator)));
                        }
                        else
                        {
                            entryValue = Int64.Parse(textReplaced);
                        }

                        // Rejects values above 100 and 100 with a fractional part, so "150" and
                        // "100.5" both raise the alert.
                        if (entryValue < 0 || (entryValue == 100 && textReplaced.Contains(separator)) || (entryValue > 100))
                        {
                            Application.Current.MainPage.DisplayAlert(
                                "Wrong value",
                                "You can only enter integers between 0 and 100",
                                "Accept");
                            // A rejected value with a fractional part is cleared; a whole number
                            // loses its last digit instead, so "150" becomes "15".
                            if (textReplaced.Contains(separator))
                            {
                                entry.Text = "";
                            }
                            else
                            {
                                var editedText = entryValue.ToString();
                                entry.Text = editedText.ToString().Substring(0, editedText.Length - 1);
                            }
                            return;
                        }
                    }

                    entry.Text = textReplaced;
                }
            }
        }
        catch (Exception exception)
        {
            // When parsing fails, the exception is written to the console and the text is left as
            // it was.
            Console.WriteLine(exception.ToString());
            Console.Write(exception.StackTrace);
        }

    }

    private void GridDataCombination_OnSizeChanged(object sender, EventArgs e)
    {
        var gridContainer = sender as Grid;
        // The flag lets only the first nonzero width build the grid; later size changes do not
        // rebuild it.
        if (gridContainer != null && gridContainer.Width > 0 && !gridDataCombinationLoaded)
        {
            gridDataCombinationLoaded = true;
            _lastWidthGridDataCombination = gridContainer.Width;
            ReloadGridDataCombination();
        }
    }

    public void ReloadGridDataCombination()
    {
        if (_lastWidthGridDataCombination > 0)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Old columns, rows and children are cleared first so a reload does not stack onto
                // the previous layout.
                gridDataCombination.ColumnDefinitions.Clear();
                gridDataCombination.RowDefinitions.Clear();
                gridDataCombination.Children.Clear();
                //Applying column definition
                var widthColumnType = 80;
                var widthColumnCheck = 30;
                var widthColumnEdit = 50;
                // The first column takes the remaining width: a 400-unit grid gives 400 - 80 - 30
                // - 50 - 15 = 225, followed by the edit, check and type columns.
                var widthColumnLeftover =
                    _lastWidthGridDataCombination - widthColumnType - widthColumnCheck - widthColumnEdit - 15;

                gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = new GridLength(widthColumnLeftover) });
                gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = new GridLength(widthColumnEdit) });
                gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = new GridLength(widthColumnCheck) });
                gridDataCombination.ColumnDefinitions.Add(new ColumnDefinition
                    { Width = new GridLength(widthColumnType) });

                // The columns must already be defined here, before the rows are created, the first
                // entry is selected and the view is scrolled to the top without animation.
                CreateGridDataCombination();

                SelectFirstEntry();

                clViewEditComb2.ScrollToAsync(0, 0, false);
            });
        }
    }

    private void GridContain_OnSizeChanged(object sender, EventArgs e)
    {
        var gridContainer = sender as StackLayout;
        if (gridContainer != null && gridContainer.Height > 0)
        {
            // The scroll view's requested height follows the container's height each time the
            // container's size changes.
            clViewEditComb2.HeightRequest = gridContainer.Height;
        }
    }

    private void ChangeSuuPr(object sender, TappedEventArgs e)
    {
    }
}
