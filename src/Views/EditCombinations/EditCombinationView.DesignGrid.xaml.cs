/*
 * Shows a popup that arranges the items of a bindable list in a fixed number of grid columns,
 * filling cells row by row. The constructor sets the view model as binding context and builds a 5
 * x 5 grid through InitializeGrid. InitializeGrid subscribes PlaceItems to child changes, defines
 * auto-sized rows and columns, and installs an item template that draws each item as a name label
 * plus two status icons. PlaceItems then recomputes every child's row and column from its index
 * whenever a child is added or removed.
 */
using Mopups.Pages;
using MiroLix.ViewModel;
using Microsoft.Maui.Controls.Shapes;

using System.Runtime.CompilerServices;

namespace MiroLix.Views.EditCombinations
{
    public partial class EditCombinationView : PopupPage
    {
        public EditCombinationView(EditCombinationDesignViewModel param)
        {
            InitializeComponent();

            // Set before the grid is built, so template bindings such as PartRatedName resolve
            // against the items supplied through this context.
            this.BindingContext = param;

            // Build a k x k grid.
            int k = 5;
            this.InitializeGrid(k, k);
        }

        public void InitializeGrid(int rows, int cols)
        {
            // Each generated item is placed in the next cell, row by row.
            mainDetailGrid.ChildAdded -= PlaceItems;
            // Removing the handler before adding it keeps exactly one subscription, so calling
            // InitializeGrid again does not run PlaceItems twice per change.
            mainDetailGrid.ChildAdded += PlaceItems;
            mainDetailGrid.ChildRemoved -= PlaceItems;
            // Removals are handled too, so the remaining children shift back and no cell stays
            // empty.
            mainDetailGrid.ChildRemoved += PlaceItems;

            // Clear any existing column definitions.
            mainDetailGrid.ColumnDefinitions.Clear();
            // Create the specified number of columns.
            for (int i = 0; i < cols; i++)
            {
                // Auto width makes each column as wide as its widest item.
                mainDetailGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            }

            // Clear existing rows.
            mainDetailGrid.RowDefinitions.Clear();
            // Create the specified number of rows.
            for (int i = 0; i < rows; i++)
            {
                mainDetailGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // For each cell, create a template layout.
            for (int r = 0; r < rows; r++)
            {
                for (int c = 0; c < cols; c++)
                {

                    // Each call replaces the grid's item template with an equivalent one, so the
                    // template last set here is the one used for generated items.
                    BindableLayout.SetItemTemplate(mainDetailGrid,
                        new DataTemplate(() =>                      // each call returns a NEW grid
                        {
                            // Each item is its own three-column grid with a fixed height of 25,
                            // holding a label, a status image and an upload icon.
                            var g = new Grid { HeightRequest = 25 };

                            // define columns INSIDE the item grid
                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                            g.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                            // 1) label (column 0)
                            var label = new Label
                            {
                                FontSize = 14,
                                Margin = new Thickness(10, 0, 0, 0),
                                TextColor = Color.Parse("#000000"),
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                            };
                            Grid.SetColumn(label, 0);
                            // With stringFormat, a PartRatedName of "Door" is shown as "Door:".
                            label.SetBinding(Label.TextProperty, new Binding("PartRatedName", stringFormat: "{0}:"));
                            g.Children.Add(label);

                            // 2) image‑status (column 1)
                            var img = new Image
                            {
                                WidthRequest = 24,
                                HeightRequest = 24,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Source = ImageSource.FromFile("ic_imageGreen.png")
                            };
                            Grid.SetColumn(img, 1);
                            // The IsImage triggers switch the status icon between the green image
                            // and the no-images image; the green image is also the default source.
                            img.Triggers.Add(new DataTrigger(typeof(Image))
                            {
                                Binding = new Binding("IsImage"),
                                Value = "true",
                                Setters = { new Setter { Property = Image.SourceProperty,
                                                          Value    = ImageSource.FromFile("ic_imageGreen.png") } }
                            });
                            img.Triggers.Add(new DataTrigger(typeof(Image))
                            {
                                Binding = new Binding("IsImage"),
                                Value = "false",
                                Setters = { new Setter { Property = Image.SourceProperty,
                                                          Value    = ImageSource.FromFile("ic_noimages.png") } }
                            });
                            g.Children.Add(img);

                            // 3) upload indicator (column 2)
                            var up = new Image
                            {
                                WidthRequest = 24,
                                HeightRequest = 24,
                                VerticalOptions = LayoutOptions.Center,
                                HorizontalOptions = LayoutOptions.Center,
                                Source = ImageSource.FromFile("ic_upload_car.png")
                            };
                            Grid.SetColumn(up, 2);
                            // The upload icon is shown only while the item's IsUpload value is
                            // true.
                            up.SetBinding(Image.IsVisibleProperty, new Binding("IsUpload"));
                            g.Children.Add(up);

                            return g;
                        }));

                }
            }
        }

        private void PlaceItems(object sender, ElementEventArgs e)
        {
            // The column count comes from the current definitions, so placement follows whatever
            // InitializeGrid last built.
            int cols = mainDetailGrid.ColumnDefinitions.Count;
            // With no columns defined, the index division below would divide by zero, so placement
            // is skipped.
            if (cols == 0)
                return;
            // Every child is repositioned, not only the changed one, so positions stay consistent
            // after an insertion or removal in the middle.
            for (int i = 0; i < mainDetailGrid.Children.Count; i++)
            {
                var view = (BindableObject)mainDetailGrid.Children[i];
                // Index divided by column count gives the row and the remainder gives the column;
                // with 5 columns, child 7 goes to row 1, column 2.
                Grid.SetRow(view, i / cols);
                Grid.SetColumn(view, i % cols);
            }
        }

    }
}
