/*
 * Builds, in code, the popup for editing rating combinations. It has a header, labels for the
 * current plot, sample and treatment, images of rated parts, a scrollable data grid, plot and
 * sample step buttons and a rating keypad. Keypad presses write into the static
 * EditCombinationsDataInput, but only while ChangeInputDataAllowed is true. Each step button sets
 * a static DoClicker flag on EditAssessmentViewModel before calling EditCombinationsViewModel, and
 * it does nothing while that flag is already set.
 */
using MiroLix.Commands;
using MiroLix.Utils;
using Mopups.Pages;


namespace MiroLix.Views.EditCombinations;

public partial class EditCombinationView : PopupPage
{
    /// <summary>
    /// Holds the scroll view with the combination grid; its height is pinned when the keypad
    /// closes.
    /// </summary>
    private StackLayout GridContain;
    private ScrollView clViewEditComb2;
    private Grid gridDataCombination;
    private Grid gridKeyboard;
    /// <summary>
    /// Shows "Keypad" while the keypad is visible and "...." while it is hidden.
    /// </summary>
    private Button keyboardIcon;
    private Button bPrevPlot;
    private Button bPrevSample;
    private Button bNextSample;
    private Button bNextPlot;

    public EditCombinationView()
    {
        InitializeComponent();
        this.BackgroundInputTransparent = true;
        this.InputTransparent = false;
        this.HasSystemPadding = false;
        this.BindingContext = (Application.Current as App).Locator.EditCombinations;

    }

    /// <summary>
    /// The root grid has two rows. Row 0 is star-sized and holds the content; row 1 is auto-sized
    /// and holds the keypad, so hiding the keypad frees its height. Grid.Add takes the column
    /// first, then the row. Keypad rows 0–2 in columns 1–3 hold digits 1–9, and row 4 repeats the
    /// four step buttons.
    /// </summary>
    private void InitializeComponent()
    {
        this.SetBinding(BindingContextProperty, new Binding("Main", source: Application.Current.Resources["Locator"]));

        var primaryColor = (Color)Application.Current.Resources["PrimarySelravanColor"];

        var rootGrid = new Grid
        {
            Padding = new Thickness(0, 10, 0, 0),
            BackgroundColor = Colors.White,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        rootGrid.SetBinding(BindingContextProperty, "EditAssessment");
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        rootGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        rootGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        var contentGrid = new Grid
        {
            Padding = new Thickness(5),
            BackgroundColor = Colors.White,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        contentGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        contentGrid.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        // Header: back button, trial code and assessment code
        var headerLayout = new StackLayout
        {
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Center,
            Orientation = StackOrientation.Horizontal
        };
        var backButton = new ImageButton
        {
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Start,
            Source = ImageSource.FromFile("ic_arrow_back_green"),
            WidthRequest = 30,
            IsVisible = DeviceInfo.Platform == DevicePlatform.iOS
        };
        backButton.SetBinding(ImageButton.CommandProperty, "ButCommandExitEditComb");
        headerLayout.Children.Add(backButton);

        var trialLayout = new StackLayout
        {
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        var trialCodeLabel = new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.StartAndExpand,
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center
        };
        trialCodeLabel.SetBinding(BindingContextProperty, "DateAssessment");
        trialCodeLabel.SetBinding(Label.TextProperty, "CodeTrial");
        trialLayout.Children.Add(trialCodeLabel);

        var assessmentCodeLabel = new Label
        {
            Margin = new Thickness(5, 0, 0, 0),
            FontAttributes = FontAttributes.Bold,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.End,
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 50
        };
        assessmentCodeLabel.SetBinding(BindingContextProperty, "DateAssessment");
        assessmentCodeLabel.SetBinding(Label.TextProperty, "Code");
        trialLayout.Children.Add(assessmentCodeLabel);
        headerLayout.Children.Add(trialLayout);
        contentGrid.Add(headerLayout, 0, 0);

        // Title and filter button
        var titleLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Center,
            Orientation = StackOrientation.Horizontal
        };
        titleLayout.Children.Add(new Label
        {
            FontAttributes = FontAttributes.Bold,
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            Text = "Edit combinations: ",
            TextColor = Colors.Black
        });
        var filtersButton = new ImageButton
        {
            HeightRequest = 25,
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("ic_pencil.png"),
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 25
        };
        filtersButton.SetBinding(ImageButton.CommandProperty, "ShowFiltersEditCombinationCommand");
        titleLayout.Children.Add(filtersButton);
        contentGrid.Add(titleLayout, 0, 1);

        // Current plot, sample and treatment
        var locationLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            Orientation = StackOrientation.Horizontal
        };
        var plotLabel = new Label
        {
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Colors.Black,
            TextDecorations = TextDecorations.Underline
        };
        plotLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentNumPlotCom", stringFormat: "Plot: {0}"));
        var changePlotTap = new TapGestureRecognizer();
        changePlotTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectChangePlot");
        plotLabel.GestureRecognizers.Add(changePlotTap);
        locationLayout.Children.Add(plotLabel);

        var moveImage = new Image
        {
            HorizontalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("ic_cut"),
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 25
        };
        moveImage.SetBinding(IsEnabledProperty, "IsMove");
        moveImage.SetBinding(IsVisibleProperty, "IsMove");
        var movePlotTap = new TapGestureRecognizer();
        movePlotTap.SetBinding(TapGestureRecognizer.CommandProperty, "SelectMovePlot");
        moveImage.GestureRecognizers.Add(movePlotTap);
        locationLayout.Children.Add(moveImage);

        var sampleLabel = new Label
        {
            Margin = new Thickness(5, 0, 0, 0),
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Colors.Black
        };
        sampleLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentNumSampCom", stringFormat: "Sample: {0}"));
        locationLayout.Children.Add(sampleLabel);

        var treatmentLabel = new Label
        {
            Margin = new Thickness(5, 0, 0, 0),
            FontSize = 14,
            HorizontalOptions = LayoutOptions.Center,
            TextColor = Colors.Black
        };
        treatmentLabel.SetBinding(Label.TextProperty, new Binding("EditCombinationsData.CurrentCombinations.CurrentTreatmentCom", stringFormat: "Treatment: {0}"));
        locationLayout.Children.Add(treatmentLabel);

        var commentButton = new ImageButton
        {
            Margin = new Thickness(10, 0, 0, 0),
            HeightRequest = 30,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
            Source = ImageSource.FromFile("ic_comment_green"),
            WidthRequest = 30
        };
        commentButton.SetBinding(ImageButton.CommandProperty, "ShowPlotCommentCommand");
        locationLayout.Children.Add(commentButton);
        contentGrid.Add(locationLayout, 0, 2);

        // Rated part images
        var imagesLayout = new FlexLayout
        {
            Margin = new Thickness(15, 0, 15, 0),
            Direction = Microsoft.Maui.Layouts.FlexDirection.Row,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        imagesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "EditCombinationsData.CurrentCombinations.PartRatedImageIsUploadInfoItemsToShow");
        BindableLayout.SetItemTemplate(imagesLayout, new DataTemplate(LoadDataTemplate));
        contentGrid.Add(imagesLayout, 0, 3);

        // Combination data
        GridContain = new StackLayout();
        GridContain.SizeChanged += GridContain_OnSizeChanged;
        var dataGrid = new Grid();
        dataGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        dataGrid.RowDefinitions.Add(new RowDefinition(GridLength.Auto));
        dataGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));
        dataGrid.Add(new StackLayout(), 0, 0);
        gridDataCombination = new Grid
        {
            ColumnSpacing = 5,
            RowSpacing = 2
        };
        gridDataCombination.SizeChanged += GridDataCombination_OnSizeChanged;
        dataGrid.Add(gridDataCombination, 0, 1);
        dataGrid.Add(new StackLayout(), 0, 2);
        clViewEditComb2 = new ScrollView { Content = dataGrid };
        GridContain.Children.Add(clViewEditComb2);
        contentGrid.Add(GridContain, 0, 4);

        // Plot and sample navigation
        var buttonsLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Orientation = StackOrientation.Horizontal,
            VerticalOptions = LayoutOptions.End
        };
        buttonsLayout.SetBinding(IsVisibleProperty, "VisibleButtons");
        buttonsLayout.Children.Add(CreateStepButton("Prev. Plot", primaryColor, clicketPrevPlot));
        buttonsLayout.Children.Add(CreateStepButton("Prev. Sample", primaryColor, clicketPrevSample));
        buttonsLayout.Children.Add(CreateStepButton("Next Sample", primaryColor, clicketNextSample));
        buttonsLayout.Children.Add(CreateStepButton("Next Plot", primaryColor, clicketNextPlot));
        contentGrid.Add(buttonsLayout, 0, 5);
        rootGrid.Add(contentGrid, 0, 0);

        // Rating keypad
        gridKeyboard = new Grid
        {
            Margin = new Thickness(5),
            BackgroundColor = Colors.LightGray,
            VerticalOptions = LayoutOptions.EndAndExpand
        };
        gridKeyboard.SetBinding(IsVisibleProperty, "VisibleKey");
        for (int row = 0; row < 5; row++)
            gridKeyboard.RowDefinitions.Add(new RowDefinition(new GridLength(50)));
        for (int column = 0; column < 4; column++)
            gridKeyboard.ColumnDefinitions.Add(new ColumnDefinition(GridLength.Star));

        var fullButton = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            FontSize = 17,
            Text = "100",
            TextColor = Colors.Black,
            ImageSource = new FileImageSource { File = "nextcharmin.png" }
        };
        fullButton.Clicked += Button_100Down;
        gridKeyboard.Add(fullButton, 0, 0);

        var missingButton = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            FontSize = 10,
            Text = "Missing",
            TextColor = Colors.Black,
            ImageSource = new FileImageSource { File = "nextcharmin.png" }
        };
        missingButton.Clicked += Button_MissingDown;
        gridKeyboard.Add(missingButton, 0, 1);

        var zeroButton = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            FontSize = 17,
            Text = "0",
            TextColor = Colors.Black,
            ImageSource = new FileImageSource { File = "nextcharmin.png" }
        };
        zeroButton.Clicked += Button_0Down;
        gridKeyboard.Add(zeroButton, 2, 3);

        gridKeyboard.Add(CreateDigitButton("1"), 1, 0);
        gridKeyboard.Add(CreateDigitButton("2"), 2, 0);
        gridKeyboard.Add(CreateDigitButton("3"), 3, 0);

        var deleteButton = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            TextColor = Colors.Black,
            ImageSource = new FileImageSource { File = "delchar.png" }
        };
        deleteButton.Clicked += Button_Ondelcharacter;
        gridKeyboard.Add(deleteButton, 0, 2);

        var keyboardLayout = new StackLayout
        {
            HorizontalOptions = LayoutOptions.Fill,
            Orientation = StackOrientation.Horizontal
        };
        keyboardIcon = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
            HorizontalOptions = LayoutOptions.Start,
            Text = "....",
            TextColor = Colors.Black,
            VerticalOptions = LayoutOptions.Center
        };
        keyboardIcon.Clicked += Button_ChangeKeyboard;
        keyboardLayout.Children.Add(keyboardIcon);

        var closeKeyboardGrid = new Grid
        {
            HeightRequest = 40,
            HorizontalOptions = LayoutOptions.End,
            VerticalOptions = LayoutOptions.Center,
            WidthRequest = 40
        };
        closeKeyboardGrid.Children.Add(new Image
        {
            Aspect = Aspect.AspectFit,
            Source = ImageSource.FromFile("closed_b.png")
        });
        var closeKeyboardButton = new Button
        {
            BackgroundColor = Colors.Transparent,
            CornerRadius = 10
        };
        closeKeyboardButton.Clicked += Button_ClosedKeyboard;
        closeKeyboardButton.SetBinding(Button.CommandProperty, "AddCommand");
        closeKeyboardGrid.Children.Add(closeKeyboardButton);
        keyboardLayout.Children.Add(closeKeyboardGrid);
        gridKeyboard.Add(keyboardLayout, 0, 3);

        gridKeyboard.Add(CreateDigitButton("4"), 1, 1);
        gridKeyboard.Add(CreateDigitButton("5"), 2, 1);
        gridKeyboard.Add(CreateDigitButton("6"), 3, 1);
        gridKeyboard.Add(CreateDigitButton("7"), 1, 2);
        gridKeyboard.Add(CreateDigitButton("8"), 2, 2);
        gridKeyboard.Add(CreateDigitButton("9"), 3, 2);
        gridKeyboard.Add(CreateDigitButton("0"), 1, 3);
        gridKeyboard.Add(CreateDigitButton("."), 2, 3);

        var nextButton = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            TextColor = Colors.Black,
            ImageSource = new FileImageSource { File = "nextchar.png" }
        };
        nextButton.Clicked += Button_Next;
        gridKeyboard.Add(nextButton, 3, 3);

        bPrevPlot = CreateKeyboardStepButton(" <  Plot", primaryColor, clicketPrevPlot);
        gridKeyboard.Add(bPrevPlot, 0, 4);
        bPrevSample = CreateKeyboardStepButton(" <  Sample", primaryColor, clicketPrevSample);
        gridKeyboard.Add(bPrevSample, 1, 4);
        bNextSample = CreateKeyboardStepButton("Sample >", primaryColor, clicketNextSample);
        gridKeyboard.Add(bNextSample, 2, 4);
        bNextPlot = CreateKeyboardStepButton("Plot >", primaryColor, clicketNextPlot);
        gridKeyboard.Add(bNextPlot, 3, 4);
        rootGrid.Add(gridKeyboard, 0, 1);

        this.Content = rootGrid;
    }

    /// <summary>
    /// The bottom bar reuses the keypad's step handlers, so both sets of buttons share the same
    /// DoClicker guards.
    /// </summary>
    private Button CreateStepButton(string text, Color backgroundColor, EventHandler clicked)
    {
        var button = new Button
        {
            Margin = new Thickness(5),
            Padding = new Thickness(10, 0),
            BackgroundColor = backgroundColor,
            CornerRadius = 15,
            FontSize = 10,
            HeightRequest = 60,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Text = text,
            TextColor = Colors.White,
            VerticalOptions = LayoutOptions.End
        };
        button.Clicked += clicked;
        return button;
    }

    private Button CreateKeyboardStepButton(string text, Color backgroundColor, EventHandler clicked)
    {
        var button = new Button
        {
            BackgroundColor = backgroundColor,
            CornerRadius = 10,
            FontAttributes = FontAttributes.Bold,
            FontSize = 12,
            Text = text,
            TextColor = Colors.White
        };
        button.Clicked += clicked;
        return button;
    }

    /// <summary>
    /// Each digit button appends its own Text, so "." and "0" use the same handler as "1"–"9".
    /// </summary>
    private Button CreateDigitButton(string text)
    {
        var button = new Button
        {
            BackgroundColor = Colors.White,
            CornerRadius = 10,
            FontAttributes = FontAttributes.Bold,
            FontSize = 20,
            Text = text,
            TextColor = Colors.Black
        };
        button.Clicked += Button_OnClicked;
        return button;
    }

    /// <summary>
    /// Appends the text, so pressing "1", "." and "5" builds "1.5". Input from a sender that is not
    /// a Button is ignored.
    /// </summary>
    private async void Button_OnClicked(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            if (EditCombinationsDataInput.ChangeInputDataAllowed)
                EditCombinationsDataInput.InputRatingValue += button.Text;
        }
    }

    /// <summary>
    /// Missing, 100 and 0 call dedicated setters rather than appending text, under the same guard.
    /// </summary>
    private async void Button_MissingDown(object sender, EventArgs e)
    {
        if (EditCombinationsDataInput.ChangeInputDataAllowed)
            EditCombinationsDataInput.SetMissingRating();
    }

    private async void Button_100Down(object sender, EventArgs e)
    {
        if (EditCombinationsDataInput.ChangeInputDataAllowed)
            EditCombinationsDataInput.SetFullRating();
    }

    private async void Button_0Down(object sender, EventArgs e)
    {
        if (EditCombinationsDataInput.ChangeInputDataAllowed)
            EditCombinationsDataInput.SetZeroRating();
    }

    private async void Button_Ondelcharacter(object sender, EventArgs e)
    {
        if (EditCombinationsDataInput.ChangeInputDataAllowed)
        EditCombinationsDataInput.DelChar();
    }

    /// <summary>
    /// The same button also fires the bound AddCommand.
    /// </summary>
    private async void Button_ClosedKeyboard(object sender, EventArgs e)
    {
        // Fixes the data area at its current height, so it does not stretch into the row the
        // keypad frees.
        GridContain.HeightRequest = GridContain.Height;
        // Not awaited, so the scroll runs while the keypad hides.
        clViewEditComb2.ScrollToAsync(0, 0, true);
        gridKeyboard.IsVisible = false;
        keyboardIcon.Text = "....";
    }

    private async void Button_ChangeKeyboard(object sender, EventArgs e)
    {
        if (gridKeyboard.IsVisible == false)
        {
            gridKeyboard.IsVisible = true;
            keyboardIcon.Text = "Keypad";
        }
        else
        {
            gridKeyboard.IsVisible = false;
            keyboardIcon.Text = "....";
        }
    }

    private async void GridContain_OnSizeChanged(object sender, EventArgs e)
    {
    }

    private async void GridDataCombination_OnSizeChanged(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// This view never resets the flag, so while it stays true, later taps are dropped.
    /// </summary>
    public void clicketPrevPlot(object sender, EventArgs e)
    {
        if (EditAssessmentViewModel.DoClickerPrevPlot == false)
        {
            EditAssessmentViewModel.DoClickerPrevPlot = true;

            // Passes the step as an int; ePrev moves back one plot.
            EditCombinationsViewModel.SelectPlot((int)LocationPathToCombination.eStepSelect.ePrev);
        }
    }

    public void clicketNextPlot(object sender, EventArgs e)
    {
        if (EditAssessmentViewModel.DoClickerNextPlot == false)
        {
            EditAssessmentViewModel.DoClickerNextPlot = true;
            EditCombinationsViewModel.SelectPlot((int)LocationPathToCombination.eStepSelect.eNext);
        }
    }

    public void clicketPrevSample(object sender, EventArgs e)
    {
        if (EditAssessmentViewModel.DoClickerPrevSample == false)
        {
            EditAssessmentViewModel.DoClickerPrevSample = true;
            // Samples go through ChangeSample, while plots go through SelectPlot.
            EditCombinationsViewModel.ChangeSample((int)LocationPathToCombination.eStepSelect.ePrev);
        }
    }

    public void clicketNextSample(object sender, EventArgs e)
    {
        if (EditAssessmentViewModel.DoClickerNextSample == false)
        {
            EditAssessmentViewModel.DoClickerNextSample = true;
            EditCombinationsViewModel.ChangeSample((int)LocationPathToCombination.eStepSelect.eNext);
        }
    }


}
