/*
 * Builds, in code, the visual tree for one row of a list of trial assessments. LoadDataTemplate
 * creates a selectable custom cell holding a rounded, shadowed frame with a two-row, eight-column
 * grid, and fills it through two static helpers. The top row holds the number, the date and
 * tap-able action icons; the bottom row holds small count labels. Every binding has no source, so
 * it resolves against whatever the cell's binding context is. Colors come from FindColor, which
 * searches parentValues and then the application resources.
 */
using System.Collections.Generic;
using MiroLix.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace MiroLix.Views
{
    public partial class TrialAssessmentsPage : ContentPage
    {
        private sealed partial class RowTemplate
        {
            /// <summary>
            /// Each call builds a new, independent cell tree. FindColor runs three times per call
            /// and throws if any key is missing, so a missing color stops the whole row from being
            /// created.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var view = new CustomViewCell();
                // Each cell gets its own name scope, so names registered inside one row stay apart
                // from other rows and from the page.
                NameScope.SetNameScope(view, new NameScope());
                view.SelectedBackgroundColor = FindColor("SelectedItemBackgroundColor");
                view.UnSelectedBackgroundColor = FindColor("UnSelectedItemBackgroundColor");

                var frame = new Frame
                {
                    Margin = new Thickness(1d),
                    BackgroundColor = Colors.White,
                    CornerRadius = 20f,
                    HasShadow = true
                };

                // Eight equal star columns: each column takes one eighth of the frame width,
                // whatever the screen size.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(30d) },
                        new RowDefinition { Height = new GridLength(20d) }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1d, GridUnitType.Star) }
                    }
                };

                var numberLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18d,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = FindColor("PrimarySelravanColor"),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(numberLabel, 0);
                Grid.SetColumn(numberLabel, 0);
                Grid.SetColumnSpan(numberLabel, 2);
                // The leading space in the format pads the text, so an EvNumber of 12 shows as "
                // 12".
                numberLabel.SetBinding(Label.TextProperty, new Binding("EvNumber", stringFormat: " {0}"));
                grid.Children.Add(numberLabel);

                var dateLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.Start,
                    TextColor = Colors.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(dateLabel, 0);
                Grid.SetColumn(dateLabel, 2);
                Grid.SetColumnSpan(dateLabel, 3);
                // The date is shown year first with two-digit month and day. A value that is not a
                // date is formatted with its own ToString, and the pattern is ignored.
                dateLabel.SetBinding(Label.TextProperty, new Binding("EvDate", stringFormat: " {0:yyyy-MM-dd}"));
                grid.Children.Add(dateLabel);

                // Two images share column 5, and two more share column 7. Their bound visibility
                // flags decide which icon shows in each slot. Only the first three bindings are
                // two-way.
                grid.Children.Add(CreateActionImage(5, new Binding("ChangePEval", BindingMode.TwoWay), "ic_warning.png", "ShowMessage"));
                grid.Children.Add(CreateActionImage(5, new Binding("SaveSer", BindingMode.TwoWay), "ic_warning.png", "ShowMessage"));
                grid.Children.Add(CreateActionImage(6, new Binding("BoolDel", BindingMode.TwoWay), "ic_delete_green.png", "DeleteAssessment"));
                grid.Children.Add(CreateActionImage(7, new Binding("BoolCopy"), "ic_file_copy.png", "CopyAssessment"));
                grid.Children.Add(CreateActionImage(7, new Binding("CancelAssessment"), "ic_cancel.png", "ShowMessageCancel"));

                // The count labels fill row 1: columns 0 to 2, columns 2 to 4, and columns 5 to 6.
                grid.Children.Add(CreateCountLabel(0, 3, LayoutOptions.StartAndExpand, "NumPlotsWithImages", "N.plots w/imag: {0}"));
                grid.Children.Add(CreateCountLabel(2, 3, LayoutOptions.CenterAndExpand, "NumPlotsWithAssessments", "N.plots w/ass: {0}"));
                grid.Children.Add(CreateCountLabel(5, 2, LayoutOptions.StartAndExpand, "NumImages", "N. imag: {0}"));

                frame.Content = grid;

                // The frame is wrapped in a plain grid, and that grid, not the frame, becomes the
                // cell's view.
                var root = new Grid();
                root.Children.Add(frame);
                view.View = root;
                return view;
            }

            /// <summary>
            /// Places an icon in row 0 at the given column, aligned to the cell's right edge and 40
            /// wide. Its visibility follows the given binding, and tapping it runs the command
            /// named by the command path.
            /// </summary>
            private static Image CreateActionImage(int column, Binding visibility, string source, string command)
            {
                var image = new Image
                {
                    HorizontalOptions = LayoutOptions.End,
                    Source = ImageSource.FromFile(source),
                    VerticalOptions = LayoutOptions.Center,
                    WidthRequest = 40d
                };
                Grid.SetRow(image, 0);
                Grid.SetColumn(image, column);
                image.SetBinding(VisualElement.IsVisibleProperty, visibility);

                var tap = new TapGestureRecognizer();
                // The command is found by path on the row's binding context, so the bound item
                // must expose a command under that name for the tap to do anything.
                tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(command));
                image.GestureRecognizers.Add(tap);
                return image;
            }

            /// <summary>
            /// Creates an 11-point label in row 1 whose text is the bound value put into the
            /// format, so a NumImages of 4 reads "N. imag: 4".
            /// </summary>
            private static Label CreateCountLabel(int column, int columnSpan, LayoutOptions horizontalOptions, string path, string format)
            {
                var label = new Label
                {
                    FontSize = 11d,
                    HorizontalOptions = horizontalOptions,
                    TextColor = Colors.Black,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetRow(label, 1);
                Grid.SetColumn(label, column);
                Grid.SetColumnSpan(label, columnSpan);
                label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
                return label;
            }

            /// <summary>
            /// Returns the first match for the key, searching the elements in parentValues in order
            /// and then the application resources. Nearer resources therefore win over the
            /// application-wide ones.
            /// </summary>
            private Color FindColor(string key)
            {
                foreach (var value in parentValues)
                {
                    // IResourcesProvider is internal in MAUI 10; elements expose their Resources.
                    if (value is VisualElement provider && provider.Resources.TryGetValue(key, out var found))
                        return (Color)found;
                }

                if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var appFound))
                    return (Color)appFound;

                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
