/*
 * Shows a trial's plots as two grids of colored labels: one laid out by treatment, and one field
 * map placed by column and block. The constructor calls CreateDummyGrids with zero width only to
 * set the VisibleSpecificPath flag on the view model from MainViewModel.GetInstance(), and that
 * flag decides which grid and caption are visible. The grids are filled once, when the container
 * first reports a positive width through GridPlotsContent_OnSizeChanged. Back navigation from the
 * toolbar handler or the hardware button goes through GoInit, which pops this page and hands
 * control to the trial view model.
 */
using MiroLix.ViewModels;
using Plugin.Maui.Calendar.Controls;
using Mopups.Services;
using System.Linq;
using MiroLix.Models;
using Microsoft.Maui.Devices;
using AppCenterCrashes = Microsoft.AppCenter.Crashes.Crashes;

namespace MiroLix.Views;

public partial class TrialAssessmentsPage : ContentPage
{
    /// <summary>
    /// Becomes true the first time the container reports a positive width, so later size changes do
    /// not rebuild the grids.
    /// </summary>
    private bool _gridsLoaded = false;
    public TrialAssessmentsPage()
    {
        try
        {
            InitializeComponent();
            // The row template built in code (RowTemplate) replaces the XAML one, which binds members the rows lack.
            listAssessments.ItemTemplate = new DataTemplate(new RowTemplate().LoadDataTemplate);

            // On iOS every toolbar item declared for the page is removed.
            if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
            {
                ToolbarItems.Clear();
            }

            // With width 0 and loadGrids false, this call lays nothing out; it only recomputes
            // VisibleSpecificPath, which the branch below reads.
            CreateDummyGrids(0);
            // Exactly one of the two grids and its caption is visible: the path grid when the
            // plots carry column and block numbers, the treatment grid otherwise.
            if (MainViewModel.GetInstance().TrialAssessments.VisibleSpecificPath)
            {
                plotPathsGrid.IsVisible = true;
                LabelPath.IsVisible = true;
                plotTrainGrid.IsVisible = false;
                LabelPath2.IsVisible = false;
            }
            else
            {
                plotPathsGrid.IsVisible = false;
                LabelPath.IsVisible = false;
                plotTrainGrid.IsVisible = true;
                LabelPath2.IsVisible = true;
            }
        }
        catch (Exception ex)
        {
            // Errors during construction are written to the console and reported to App Center
            // instead of being rethrown, so the page still opens, possibly half set up.
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            AppCenterCrashes.TrackError(ex);
        }
    }
    private void GoBackCommand(object sender, EventArgs e)
    {
        GoInit();
    }
    /// <summary>
    /// Returning true stops the platform's default back handling in every case; while a Mopups
    /// popup is on the stack, the press does nothing here.
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        if (MopupService.Instance.PopupStack.Count < 1)
        {
            GoInit();
        }
        return true;
    }
    void OnPreviousMonthButtonClicked(object sender, EventArgs e)
    {
        // Selects the date one month before the month currently shown, for example 15 March when
        // the calendar shows 15 April.
        calendar.SelectedDate = calendar.ShownDate.AddMonths(-1);
    }
    /// <summary>
    /// Pops this page without animation before asking the view model to move to the trial view.
    /// </summary>
    public async Task GoInit()
    {
        MainViewModel mainViewModel = MainViewModel.GetInstance();
        await Application.Current.MainPage.Navigation.PopAsync(false);
        mainViewModel.GoTrialViewModel();
    }
    /// <summary>
    /// Computes the grid dimensions from the trial's plots and, only when loadGrids is true and
    /// gridWidth is positive, rebuilds both grids from scratch with one label per plot.
    /// </summary>
    public void CreateDummyGrids(double gridWidth, bool loadGrids = false)
    {
        try
        {
            MainViewModel mainViewModel = MainViewModel.GetInstance();

            // Entries are picked by index, by row in the treatment grid and by block number in the
            // path grid.
            string[] defaultColors = new string[] { "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFBC8F8F", "FFDAA520", "FFF0FFF0", "FFF5F5F5", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700",
        "FF20B2AA", "FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700",
        "FF20B2AA", "FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700",
        "FF20B2AA", "FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700",
        "FF20B2AA", "FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5", "D0CECE", "F8CBAD", "F2F2F2", "FFE699", "FFFD700",
        "FF20B2AA", "FF80000","FFF0FF0","FF40E0D0","FF5F5FDC","FFFFFFF0","FFDAA520","FFF0FFF0","FFF5F5F5"};
            // All dimensions stay 0 when the trial has no plots, so the layout loops below add
            // nothing.
            long rows = 0;
            long columns = 0;
            long pathCols = 0;
            long pathRows = 0;
            long cellsPerRow = 0;
            // Reset first so that a trial without plots, or without column or block numbers, ends
            // up showing the treatment grid.
            mainViewModel.TrialAssessments.VisibleSpecificPath = false;
            if (mainViewModel.TrialAssessments.Trial.Plots != null)
            {
                Plot[] orderPlotsByTreatNumber = mainViewModel.TrialAssessments.Trial.Plots;
                orderPlotsByTreatNumber = orderPlotsByTreatNumber.OrderBy(item => item.TreatNumber).ToArray();
                if (orderPlotsByTreatNumber != null && orderPlotsByTreatNumber.Length > 0)
                {
                    // Counts how many plots share the lowest treatment number; for example, 12
                    // plots over 4 treatments of 3 plots each give cellsPerRow 3.
                    long temporalTreatNumber = orderPlotsByTreatNumber[0].TreatNumber;
                    foreach (var item in orderPlotsByTreatNumber)
                    {
                        if (item.TreatNumber != temporalTreatNumber)
                        {
                            break;
                        }
                        else
                        {
                            cellsPerRow++;
                        }
                    }

                    // The path grid is as wide as the largest column number and as tall as the
                    // largest block number.
                    pathCols = orderPlotsByTreatNumber.Max(c => c.ColumnNumber);
                    pathRows = orderPlotsByTreatNumber.Max(f => f.Block);
                    if (pathRows > 0 && pathCols > 0 && pathRows > 0)
                    {
                        mainViewModel.TrialAssessments.VisibleSpecificPath = true;
                    }

                    // Integer division: in the example above, 12 plots / 3 gives 4 columns, and
                    // rows equals cellsPerRow, so 3 rows. cellsPerRow is at least 1 here because
                    // the first plot is always counted.
                    columns = mainViewModel.TrialAssessments.Trial.Plots.Length / cellsPerRow;
                    rows = cellsPerRow;
                }
            }
            if (loadGrids && gridWidth > 0)
            {
                int defaultSize = 50;
                double gridWidthDivideColumns = defaultSize;
                if (columns > 0)
                {
                    // Columns share the available width but are never narrower than 50; with a
                    // width of 300, 4 columns get 75 each, while 10 columns would get 30, raised
                    // to 50.
                    gridWidthDivideColumns = gridWidth / columns;
                    if (gridWidthDivideColumns < defaultSize)
                    {
                        gridWidthDivideColumns = defaultSize;
                    }

                }
                // Children and definitions are cleared before rebuilding so that a second build
                // does not stack labels on the old ones.
                plotTrainGrid.Children.Clear();
                plotTrainGrid.RowDefinitions.Clear();
                plotTrainGrid.ColumnDefinitions.Clear();

                for (long i = 0; i < rows; i++)
                {
                    plotTrainGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                }
                for (long j = 0; j < columns; j++)
                {
                    plotTrainGrid.ColumnDefinitions.Add(new ColumnDefinition(gridWidthDivideColumns));

                }
                // The path grid is cleared and resized only when it is the visible one; its column
                // width follows the same rule, with a minimum of 50.
                if (mainViewModel.TrialAssessments.VisibleSpecificPath)
                {

                    double gridWidthDivideColumnsPathGrid = defaultSize;
                    if (pathCols > 0)
                    {
                        gridWidthDivideColumnsPathGrid = gridWidth / pathCols;
                        if (gridWidthDivideColumnsPathGrid < defaultSize)
                        {
                            gridWidthDivideColumnsPathGrid = defaultSize;
                        }

                    }

                    plotPathsGrid.Children.Clear();
                    plotPathsGrid.RowDefinitions.Clear();
                    plotPathsGrid.ColumnDefinitions.Clear();

                    for (long i = 0; i < pathRows; i++)
                    {
                        plotPathsGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                    }
                    for (long j = 0; j < pathCols; j++)
                    {
                        plotPathsGrid.ColumnDefinitions.Add(new ColumnDefinition(gridWidthDivideColumnsPathGrid));
                    }
                }


                Plot[] bloquesPlot = Array.Empty<Plot>(); ;
                // Path order: when the first plot in the trial's array has a column number, plots
                // are sorted by column and, within a column, by descending plot number; otherwise
                // they are sorted by plot number alone.
                if (mainViewModel.TrialAssessments.Trial != null && mainViewModel.TrialAssessments.Trial.Plots != null)
                {
                    if (mainViewModel.TrialAssessments.Trial.Plots.Count() > 0 && mainViewModel.TrialAssessments.Trial.Plots[0].ColumnNumber > 0)
                        bloquesPlot = mainViewModel.TrialAssessments.Trial.Plots.OrderBy(item => item.ColumnNumber).ThenByDescending(item => item.Number).ToArray();
                    else
                        bloquesPlot = mainViewModel.TrialAssessments.Trial.Plots.OrderBy(item => item.Number).ToArray();

                }
                // The treatment grid takes plots in plot-number order and fills them row by row;
                // in the 3 by 4 example, the sixth plot (x = 5) lands at row 1, column 1.
                Plot[] plots = mainViewModel.TrialAssessments.Trial.Plots.OrderBy(item => item.Number).ToArray();
                int x = 0;
                for (int i = 0; i < rows; i++)
                {
                    for (int j = 0; j < columns; j++)
                    {
                        // Cells past the last plot stay empty, so a count that is not a multiple
                        // of the columns leaves the last row short.
                        if (plots.Length > x && plots[x] != null)
                        {
                            string hexString = "";
                            string number = "", treatNumber = "";
                            if (plots != null && plots[i] != null && plots[x] != null)
                            {
                                number = plots[x].Number.ToString();
                                treatNumber = plots[x].TreatNumber.ToString();
                            }

                            // The colour depends only on the row; rows past the end of the colour
                            // table fall back to F2F2F2.
                            hexString = "F2F2F2";
                            if (defaultColors.Length > i)
                            {
                                hexString = defaultColors[i];
                            }
                            Label label = new Label()
                            {
                                BackgroundColor = Color.FromArgb(hexString),
                                Text = number + "-" + treatNumber,
                                Padding = 5,
                                FontSize = 12,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.Fill,
                                HorizontalOptions = LayoutOptions.Fill
                            };
                            Grid.SetRow(label, i);
                            Grid.SetColumn(label, j);
                            Grid grid2 = (Grid)plotTrainGrid;
                            grid2.Add(label);
                            x++;
                        }
                    }
                }

                // pathIndex advances once per plot placed, separately from the loop indices, so
                // the loops only bound how many plots are taken.
                int pathIndex = 0;
                int colorIndex = 0;
                for (int i = 0; i < pathRows; i++)
                {
                    for (int j = 0; j < pathCols; j++)
                    {
                        if (bloquesPlot.Length > pathIndex && bloquesPlot[pathIndex] != null)
                        {
                            string number = "", treatNumber = "";
                            if (bloquesPlot != null && bloquesPlot[i] != null && bloquesPlot[pathIndex] != null)
                            {
                                number = bloquesPlot[pathIndex].Number.ToString();
                                treatNumber = bloquesPlot[pathIndex].TreatNumber.ToString();
                                colorIndex = pathIndex;
                            }
                            if (mainViewModel.TrialAssessments.VisibleSpecificPath && bloquesPlot[pathIndex] != null)
                            {
                                string hexString = "F2F2F2";
                                // The colour is looked up by the plot's block number, so all plots
                                // of one block share a colour.
                                if (defaultColors[int.Parse(bloquesPlot[colorIndex].Block.ToString())] != null)
                                {
                                    hexString = defaultColors[int.Parse(bloquesPlot[colorIndex].Block.ToString())];
                                }
                                Label pathLabel = new Label()
                                {
                                    BackgroundColor = Color.FromArgb(hexString),
                                    Text = number + "-" + treatNumber,
                                    Padding = 5,
                                    FontSize = 12,
                                    HorizontalTextAlignment = TextAlignment.Center,
                                    VerticalTextAlignment = TextAlignment.Center,
                                    VerticalOptions = LayoutOptions.Fill,
                                    HorizontalOptions = LayoutOptions.Fill
                                };

                                // Plots with a block and a column number are placed by those
                                // numbers instead of by loop position: column = ColumnNumber - 1,
                                // and row = highest block - Block, which puts the highest block on
                                // the top row. With 4 blocks, block 4 goes to row 0 and block 1 to
                                // row 3.
                                if (bloquesPlot[pathIndex].Block != 0 && bloquesPlot[pathIndex].ColumnNumber != 0)
                                {
                                    long maxColPathCols = bloquesPlot.Max(c => c.Block);
                                    plotPathsGrid.Add(pathLabel, int.Parse(bloquesPlot[pathIndex].ColumnNumber.ToString()) - 1, int.Parse((maxColPathCols - bloquesPlot[pathIndex].Block).ToString()));
                                }
                                else if (j < pathCols && i < pathRows)
                                {
                                    // Plots without both numbers fall back to the current loop
                                    // cell; the Grid.Add extension takes the column before the
                                    // row.
                                    plotPathsGrid.Add(pathLabel, j, i);
                                }
                            }
                            pathIndex++;
                        }
                    }
                }

            }
        }
        catch (Exception ex)
        {
            // A failure partway through leaves whatever labels were already added; the error is
            // logged and reported instead of being rethrown.
            Console.WriteLine(ex.ToString());
            Console.Write(ex.StackTrace);
            AppCenterCrashes.TrackError(ex);
        }
    }

    /// <summary>
    /// Builds the grids from the sender's width the first time the sender is a Grid with positive
    /// width.
    /// </summary>
    private void GridPlotsContent_OnSizeChanged(object sender, EventArgs e)
    {
        var tmpGrid = (sender as Grid);
        
        if (tmpGrid != null && tmpGrid.Width > 0 && !_gridsLoaded)
        {
            // The flag is set before the build so that a size change raised during the build
            // cannot start a second one.
            _gridsLoaded = true;
            CreateDummyGrids(tmpGrid.Width, true);
        }
    }
}
