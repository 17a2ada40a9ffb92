/*
 * Builds the editor view in code. The page binds to Main of the Locator resource, and the root
 * grid binds to its EditAssessment, so every inner binding path is relative to that view model.
 * The plot and sample step buttons appear twice: in the bar shown by VisibleButtons and under the
 * keypad shown by VisibleKey. Both copies share the same click handlers.
 */
using MiroLix.ViewModels;

namespace MiroLix.Views.EditCombinations;

/// <summary>
/// Layout of the value editor driven by EditAssessmentViewModel: header, the combination grid
/// (filled by CreateGridDataCombination), plot/sample steps and the keypad.
/// </summary>
public partial class EditCombinationView
{
    private StackLayout GridContain;
    private ScrollView clViewEditComb2;
    private Grid gridDataCombination;
    private Grid mainDetailGrid;
    private Button keyboardIcon;
    private Button bPrevPlot;
    private Button bPrevSample;
    private Button bNextSample;
    private Button bNextPlot;

    private void InitializeComponent()
    {
        SetBinding(BindingContextProperty, new Binding("Main", source: Application.Current.Resources["Locator"]));
        var primaryColor = (Color)Application.Current.Resources["PrimarySelravanColor"];

        var rootGrid = new Grid { Padding = new Thickness(5), BackgroundColor = Colors.White };
        rootGrid.SetBinding(BindingContextProperty, "EditAssessment");
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));

        // Header: exit, trial and assessment codes, filters and comment
        var header = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
        var exitButton = new Button { Text = "BACK" };
        exitButton.SetBinding(Button.CommandProperty, "ButCommandExitEditComb");
        header.Children.Add(exitButton);
        var trialCode = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center };
        trialCode.SetBinding(Label.TextProperty, "DateAssessment.CodeTrial");
        header.Children.Add(trialCode);
        var assessmentCode = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center };
        assessmentCode.SetBinding(Label.TextProperty, "DateAssessment.Code");
        header.Children.Add(assessmentCode);
        var filtersButton = new ImageButton { HeightRequest = 25, WidthRequest = 25, Source = ImageSource.FromFile("ic_pencil.png") };
        filtersButton.SetBinding(ImageButton.CommandProperty, "ShowFiltersEditCombinationCommand");
        header.Children.Add(filtersButton);
        var commentButton = new ImageButton { HeightRequest = 25, WidthRequest = 25, Source = ImageSource.FromFile("ic_comment_green") };
        commentButton.SetBinding(ImageButton.CommandProperty, "ShowPlotCommentCommand");
        header.Children.Add(commentButton);
        rootGrid.Add(header, 0, 0);

        // Current plot (tap to jump), move plot, sample, treatment and SSU/PR switch
        var location = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 5 };
        var plotLabel = new Label { TextColor = Colors.Black, TextDecorations = TextDecorations.Underline, VerticalOptions = LayoutOptions.Center };
        plotLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentNumPlotCom", stringFormat: "Plot: {0}"));
        var changePlotTap = new TapGestureRecognizer();
        changePlotTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectChangePlot");
        plotLabel.GestureRecognizers.Add(changePlotTap);
        location.Children.Add(plotLabel);
        var moveButton = new ImageButton { HeightRequest = 25, WidthRequest = 25, Source = ImageSource.FromFile("ic_cut") };
        moveButton.SetBinding(IsVisibleProperty, "IsMove");
        moveButton.SetBinding(ImageButton.CommandProperty, "SelectMovePlot");
        location.Children.Add(moveButton);
        var sampleLabel = new Label { TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center };
        sampleLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentNumSampCom", stringFormat: "Sample: {0}"));
        location.Children.Add(sampleLabel);
        var treatmentLabel = new Label { TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center };
        treatmentLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentTreatmentCom", stringFormat: "Treatment: {0}"));
        location.Children.Add(treatmentLabel);
        var suuPrButton = new Button { Text = "SSU/PR" };
        suuPrButton.Clicked += ChangeSuuPr;
        location.Children.Add(suuPrButton);
        rootGrid.Add(location, 0, 1);

        mainDetailGrid = new Grid();
        rootGrid.Add(mainDetailGrid, 0, 2);

        // Combination rows: label, previous value, use and the value entry
        GridContain = new StackLayout();
        GridContain.SizeChanged += GridContain_OnSizeChanged;
        gridDataCombination = new Grid { ColumnSpacing = 5, RowSpacing = 2 };
        gridDataCombination.SizeChanged += GridDataCombination_OnSizeChanged;
        clViewEditComb2 = new ScrollView { Content = gridDataCombination };
        GridContain.Children.Add(clViewEditComb2);
        rootGrid.Add(GridContain, 0, 3);

        // Plot and sample steps, shown while the keypad is hidden
        var steps = new Grid { ColumnSpacing = 5 };
        steps.SetBinding(IsVisibleProperty, "VisibleButtons");
        for (int column = 0; column < 4; column++)
            steps.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));
        steps.Add(CreateStepButton("Prev. Plot", primaryColor, clicketPrevPlot), 0, 0);
        steps.Add(CreateStepButton("Prev. Sample", primaryColor, clicketPrevSample), 1, 0);
        steps.Add(CreateStepButton("Next Sample", primaryColor, clicketNextSample), 2, 0);
        steps.Add(CreateStepButton("Next Plot", primaryColor, clicketNextPlot), 3, 0);
        rootGrid.Add(steps, 0, 4);

        // Keypad, shown while a value entry is selected
        var keypad = new Grid { BackgroundColor = Colors.LightGray, ColumnSpacing = 2, RowSpacing = 2 };
        keypad.SetBinding(IsVisibleProperty, "VisibleKey");
        for (int row = 0; row < 6; row++)
            keypad.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        for (int column = 0; column < 4; column++)
            keypad.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        keypad.Add(CreateKeyButton("100", Button_100Down), 0, 0);
        keypad.Add(CreateKeyButton("1", Button_OnClicked), 1, 0);
        keypad.Add(CreateKeyButton("2", Button_OnClicked), 2, 0);
        keypad.Add(CreateKeyButton("3", Button_OnClicked), 3, 0);
        keypad.Add(CreateKeyButton("Missing", Button_MissingDown), 0, 1);
        keypad.Add(CreateKeyButton("4", Button_OnClicked), 1, 1);
        keypad.Add(CreateKeyButton("5", Button_OnClicked), 2, 1);
        keypad.Add(CreateKeyButton("6", Button_OnClicked), 3, 1);
        keypad.Add(CreateKeyButton("Del", Button_Ondelcharacter), 0, 2);
        keypad.Add(CreateKeyButton("7", Button_OnClicked), 1, 2);
        keypad.Add(CreateKeyButton("8", Button_OnClicked), 2, 2);
        keypad.Add(CreateKeyButton("9", Button_OnClicked), 3, 2);
        keypad.Add(CreateKeyButton("Clear", ButtonClear_OnClicked), 0, 3);
        keypad.Add(CreateKeyButton("0", Button_OnClicked), 1, 3);
        keypad.Add(CreateKeyButton(".", Button_OnClicked), 2, 3);
        keypad.Add(CreateKeyButton("Next", Button_Next), 3, 3);
        keypad.Add(CreateKeyButton("0 Down", Button_0Down), 0, 4);
        keypad.Add(CreateKeyButton("Copy Down", Button_CopyDown), 1, 4);
        keyboardIcon = CreateKeyButton("....", Button_ChangeKeyboard);
        keypad.Add(keyboardIcon, 2, 4);
        keypad.Add(CreateKeyButton("Close", Button_ClosedKeyboard), 3, 4);

        bPrevPlot = CreateStepButton(" <  Plot", primaryColor, clicketPrevPlot);
        keypad.Add(bPrevPlot, 0, 5);
        bPrevSample = CreateStepButton(" <  Sample", primaryColor, clicketPrevSample);
        keypad.Add(bPrevSample, 1, 5);
        bNextSample = CreateStepButton("Sample >", primaryColor, clicketNextSample);
        keypad.Add(bNextSample, 2, 5);
        bNextPlot = CreateStepButton("Plot >", primaryColor, clicketNextPlot);
        keypad.Add(bNextPlot, 3, 5);
        rootGrid.Add(keypad, 0, 5);

        Content = rootGrid;
    }

    private static Button CreateStepButton(string text, Color backgroundColor, EventHandler clicked)
    {
        var button = new Button { BackgroundColor = backgroundColor, FontSize = 12, Text = text, TextColor = Colors.White };
        button.Clicked += clicked;
        return button;
    }

    private static Button CreateKeyButton(string text, EventHandler clicked)
    {
        var button = new Button { BackgroundColor = Colors.White, FontSize = 16, Text = text, TextColor = Colors.Black };
        button.Clicked += clicked;
        return button;
    }

    protected override bool OnBackButtonPressed()
    {
        // Back leaves the editor the way its BACK button does, saving the current values.
        MainViewModel.GetInstance().EditAssessment?.ButCommandExitEditComb.Execute(null);
        // Returning true stops the default back navigation, so the editor closes only through the
        // command.
        return true;
    }
}
