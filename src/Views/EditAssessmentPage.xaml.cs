/*
 * Builds the assessment-editing page in code, bound to the Locator resource's Main view model.
 */
using MiroLix.Controls;
using MiroLix.Services;
using MiroLix.ViewModels;
using Microsoft.AppCenter.Crashes;
using Microsoft.Maui.Controls.Shapes;
using Mopups.Services;

namespace MiroLix.Views
{
    public partial class EditAssessmentPage : ContentPage
    {
        /// <summary>
        /// Most controls rebind their context to EditAssessment, so their command and property
        /// paths resolve there.
        /// </summary>
        private void InitializeComponent()
        {
            SetBinding(BindingContextProperty, new Binding("Main", source: Application.Current.Resources["Locator"]));
            NavigationPage.SetHasBackButton(this, false);

            //TITLE VIEW
            var titleView = new OnPlatform<View>();

            var gridIosTitle = new Grid();
            gridIosTitle.Style = (Style)Application.Current.Resources["GridIosTitleViewStyle"];
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridIosTitle.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            var btnBack = new ImageButton();
            Grid.SetColumn(btnBack, 0);
            btnBack.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnBack.SetBinding(ImageButton.CommandProperty, new Binding("CommBack"));
            btnBack.HeightRequest = 30;
            btnBack.Source = ImageSource.FromFile("ic_arrow_back_ios");
            btnBack.WidthRequest = 30;
            gridIosTitle.Children.Add(btnBack);

            var lblTitle = new Label();
            Grid.SetColumn(lblTitle, 1);
            lblTitle.HorizontalOptions = LayoutOptions.Center;
            lblTitle.SetBinding(Label.TextProperty, new Binding("EditAssessment.TxtTitle", stringFormat: " {0}"));
            lblTitle.TextColor = Colors.White;
            lblTitle.VerticalOptions = LayoutOptions.Center;
            gridIosTitle.Children.Add(lblTitle);

            var btnHeatMap = new ImageButton();
            Grid.SetColumn(btnHeatMap, 2);
            btnHeatMap.HeightRequest = 30;
            btnHeatMap.WidthRequest = 30;
            btnHeatMap.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnHeatMap.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnHeatMap.SetBinding(ImageButton.CommandProperty, new Binding("comHearMap"));
            btnHeatMap.Source = ImageSource.FromFile("ic_heat_map");
            gridIosTitle.Children.Add(btnHeatMap);

            var btnListAss = new ImageButton();
            Grid.SetColumn(btnListAss, 3);
            btnListAss.HeightRequest = 30;
            btnListAss.WidthRequest = 30;
            btnListAss.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnListAss.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnListAss.SetBinding(ImageButton.CommandProperty, new Binding("comListAss"));
            btnListAss.SetBinding(IsVisibleProperty, new Binding("IsEnabledAssessmentAnalisys"));
            btnListAss.Source = ImageSource.FromFile("ic_view_list");
            gridIosTitle.Children.Add(btnListAss);

            var btnUpload = new ImageButton();
            Grid.SetColumn(btnUpload, 4);
            btnUpload.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnUpload.SetBinding(ImageButton.CommandProperty, new Binding("comUpload"));
            btnUpload.HeightRequest = 30;
            btnUpload.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnUpload.SetBinding(ImageButton.SourceProperty, new Binding("IconUpload"));
            btnUpload.WidthRequest = 30;
            gridIosTitle.Children.Add(btnUpload);

            var btnCombination = new ImageButton();
            Grid.SetColumn(btnCombination, 5);
            btnCombination.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnCombination.SetBinding(ImageButton.CommandProperty, new Binding("comCombination"));
            btnCombination.HeightRequest = 30;
            btnCombination.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnCombination.SetBinding(ImageButton.SourceProperty, new Binding("IconCombination"));
            btnCombination.WidthRequest = 30;
            gridIosTitle.Children.Add(btnCombination);

            var btnCamera = new ImageButton();
            Grid.SetColumn(btnCamera, 6);
            btnCamera.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnCamera.SetBinding(ImageButton.CommandProperty, new Binding("GoCamera"));
            btnCamera.HeightRequest = 30;
            btnCamera.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnCamera.SetBinding(ImageButton.SourceProperty, new Binding("IconCamara"));
            btnCamera.WidthRequest = 30;
            gridIosTitle.Children.Add(btnCamera);

            var btnMenu = new ImageButton();
            Grid.SetColumn(btnMenu, 7);
            btnMenu.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            btnMenu.SetBinding(ImageButton.CommandProperty, new Binding("ComMenu"));
            btnMenu.HeightRequest = 30;
            btnMenu.HorizontalOptions = LayoutOptions.EndAndExpand;
            btnMenu.Source = ImageSource.FromFile("ic_menu");
            btnMenu.WidthRequest = 30;
            gridIosTitle.Children.Add(btnMenu);

            titleView.Platforms.Add(new On
            {
                Platform = new List<string> { "iOS" },
                Value = gridIosTitle
            });

            var lblTitleAndroid = new Label();
            lblTitleAndroid.Padding = new Thickness(0, 10, 0, 0);
            lblTitleAndroid.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            lblTitleAndroid.FontAttributes = FontAttributes.Bold;
            lblTitleAndroid.FontSize = 20;
            lblTitleAndroid.LineBreakMode = LineBreakMode.TailTruncation;
            lblTitleAndroid.SetBinding(Label.TextProperty, new Binding("TxtTitle"));
            lblTitleAndroid.TextColor = Colors.White;
            lblTitleAndroid.VerticalOptions = LayoutOptions.Center;

            titleView.Platforms.Add(new On
            {
                Platform = new List<string> { "Android" },
                Value = lblTitleAndroid
            });

            NavigationPage.SetTitleView(this, (View)titleView);

            //TOOLBAR
            var toolHeatMap = new ToolbarItem();
            toolHeatMap.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolHeatMap.SetBinding(MenuItem.CommandProperty, new Binding("comHearMap"));
            toolHeatMap.IconImageSource = ImageSource.FromFile("ic_heat_map");
            ToolbarItems.Add(toolHeatMap);

            var toolListAss = new ToolbarItem();
            toolListAss.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolListAss.SetBinding(MenuItem.IsEnabledProperty, new Binding("IsEnabledAssessmentAnalisys"));
            toolListAss.SetBinding(MenuItem.CommandProperty, new Binding("comListAss"));
            toolListAss.IconImageSource = ImageSource.FromFile("ic_view_list");
            ToolbarItems.Add(toolListAss);

            var toolUpload = new ToolbarItem();
            toolUpload.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolUpload.SetBinding(MenuItem.CommandProperty, new Binding("comUpload"));
            toolUpload.SetBinding(MenuItem.IconImageSourceProperty, new Binding("IconUpload"));
            ToolbarItems.Add(toolUpload);

            var toolCombination = new ToolbarItem();
            toolCombination.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolCombination.SetBinding(MenuItem.CommandProperty, new Binding("comCombination"));
            toolCombination.SetBinding(MenuItem.IconImageSourceProperty, new Binding("IconCombination"));
            ToolbarItems.Add(toolCombination);

            var toolCamera = new ToolbarItem();
            toolCamera.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolCamera.SetBinding(MenuItem.CommandProperty, new Binding("GoCamera"));
            toolCamera.SetBinding(MenuItem.IconImageSourceProperty, new Binding("IconCamara"));
            ToolbarItems.Add(toolCamera);

            var toolChangeSample = new ToolbarItem();
            toolChangeSample.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolChangeSample.SetBinding(MenuItem.CommandProperty, new Binding("commChangeSampleGeneral"));
            toolChangeSample.Order = ToolbarItemOrder.Secondary;
            toolChangeSample.SetBinding(MenuItem.TextProperty, new Binding("TxtChangeSamGen"));
            ToolbarItems.Add(toolChangeSample);

            var toolSamplesDetails = new ToolbarItem();
            toolSamplesDetails.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolSamplesDetails.SetBinding(MenuItem.CommandProperty, new Binding("commSamplesDetails"));
            toolSamplesDetails.SetBinding(MenuItem.IsEnabledProperty, new Binding("IsSampleImages"));
            toolSamplesDetails.Order = ToolbarItemOrder.Secondary;
            toolSamplesDetails.Text = "Samples details";
            ToolbarItems.Add(toolSamplesDetails);

            var toolUploadAll = new ToolbarItem();
            toolUploadAll.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolUploadAll.SetBinding(MenuItem.CommandProperty, new Binding("commUpdateImages"));
            toolUploadAll.Order = ToolbarItemOrder.Secondary;
            toolUploadAll.Text = "Upload All";
            ToolbarItems.Add(toolUploadAll);

            var toolDeleteAll = new ToolbarItem();
            toolDeleteAll.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolDeleteAll.SetBinding(MenuItem.CommandProperty, new Binding("commDeleteImages"));
            toolDeleteAll.Order = ToolbarItemOrder.Secondary;
            toolDeleteAll.Text = "Delete All";
            ToolbarItems.Add(toolDeleteAll);

            var toolSettings = new ToolbarItem();
            toolSettings.SetBinding(BindingContextProperty, new Binding("EditAssessment"));
            toolSettings.SetBinding(MenuItem.CommandProperty, new Binding("SettingsCommand"));
            toolSettings.Order = ToolbarItemOrder.Secondary;
            toolSettings.Text = "Settings";
            ToolbarItems.Add(toolSettings);

            StackLayoutEditAssessmentPage.Padding = new Thickness(5);
            StackLayoutEditAssessmentPage.SizeChanged += StackLayoutEditAssessmentPage_OnSizeChanged;
            StackLayoutEditAssessmentPage.VerticalOptions = LayoutOptions.FillAndExpand;
            StackLayoutEditAssessmentPage.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            StackLayoutEditAssessmentPage.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            StackLayoutEditAssessmentPage.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            //StackLayout 1
            StackLayout stackLayout01 = new StackLayout();
            Grid.SetRow(stackLayout01, 0);
            stackLayout01.BackgroundColor = (Color)Application.Current.Resources["PrimarySelravanColor"];
            stackLayout01.SetBinding(BindableObject.BindingContextProperty, new Binding("EditAssessment"));
            stackLayout01.SetBinding(VisualElement.HeightRequestProperty, new Binding("SizeData"));
            stackLayout01.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackLayout01.VerticalOptions = LayoutOptions.StartAndExpand;
            //ACTIVITY INDICATOR
            var activityOption = new ActivityIndicator() { Color = Colors.White };
            activityOption.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsWaiting", BindingMode.TwoWay));
            activityOption.SetBinding(IsVisibleProperty, new Binding("IsWaiting", BindingMode.TwoWay));
            stackLayout01.Children.Add(activityOption);
            //STACK CONTENIDO
            StackLayout stackLayout22 = new StackLayout();
            stackLayout22.Padding = new Thickness(8, 8, 8, 8);
            stackLayout22.SetBinding(BindableObject.BindingContextProperty, new Binding("DateAssessment"));
            stackLayout22.Orientation = StackOrientation.Vertical;
            stackLayout22.VerticalOptions = LayoutOptions.FillAndExpand;

            //SOLO CODIGO Y DATE
            var Stack01Grid = new Grid();
            Stack01Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            Stack01Grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(40) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            Stack01Grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            //TRIAL
            Label TxtTrial = new Label();
            Grid.SetRow(TxtTrial, 0);
            Grid.SetColumnSpan(TxtTrial, 6);
            TxtTrial.FontAttributes = FontAttributes.Bold;
            TxtTrial.FontSize = 18;
            TxtTrial.HorizontalOptions = LayoutOptions.StartAndExpand;
            TxtTrial.LineBreakMode = LineBreakMode.TailTruncation;
            TxtTrial.SetBinding(Label.TextProperty, new Binding("CodeTrial", stringFormat: " {0}"));
            TxtTrial.TextColor = Colors.White;
            TxtTrial.VerticalOptions = LayoutOptions.Center;
            Stack01Grid.Children.Add(TxtTrial);
            //Alfanumerico
            Label ttlCodigo = new Label();
            Grid.SetRow(ttlCodigo, 1);
            Grid.SetColumn(ttlCodigo, 0);
            ttlCodigo.FontAttributes = FontAttributes.Bold;
            ttlCodigo.FontSize = 18;
            ttlCodigo.HorizontalOptions = LayoutOptions.Start;
            ttlCodigo.SetBinding(Label.TextProperty, new Binding("Code", stringFormat: " {0}"));
            ttlCodigo.TextColor = Colors.White;
            ttlCodigo.SetBinding(Label.TextDecorationsProperty, new Binding("Uline"));
            ttlCodigo.VerticalOptions = LayoutOptions.Center;

            var verdeTapGestureRecognizer = new TapGestureRecognizer();
            verdeTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("SelectCode"));
            ttlCodigo.GestureRecognizers.Add(verdeTapGestureRecognizer);
            Stack01Grid.Children.Add(ttlCodigo);

            Image imgSaveSerIcon = new Image();
            Grid.SetRow(imgSaveSerIcon, 1);
            Grid.SetColumn(imgSaveSerIcon, 1);
            imgSaveSerIcon.HorizontalOptions = LayoutOptions.End;
            imgSaveSerIcon.SetBinding(IsVisibleProperty, new Binding("SaveSer"));
            imgSaveSerIcon.Source = ImageSource.FromFile("ic_warning.png");
            imgSaveSerIcon.VerticalOptions = LayoutOptions.Center;
            imgSaveSerIcon.WidthRequest = 30;
            var tapgestureMessServer = new TapGestureRecognizer();
            tapgestureMessServer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ShowMessage"));
            imgSaveSerIcon.GestureRecognizers.Add(tapgestureMessServer);
            Stack01Grid.Children.Add(imgSaveSerIcon);
            //Fecha
            Label lbEvDate = new Label();
            Grid.SetRow(lbEvDate, 1);
            Grid.SetColumn(lbEvDate, 2);
            Grid.SetColumnSpan(lbEvDate, 2);
            lbEvDate.FontAttributes = FontAttributes.Bold;
            lbEvDate.FontSize = 14;
            lbEvDate.HorizontalOptions = LayoutOptions.Start;
            lbEvDate.SetBinding(IsVisibleProperty, new Binding("EnabledDateNote"));
            lbEvDate.SetBinding(Label.TextProperty, new Binding("EvDate", stringFormat: " {0:yyyy-MM-dd}"));
            lbEvDate.TextColor = Colors.White;
            lbEvDate.VerticalOptions = LayoutOptions.Center;
            Stack01Grid.Children.Add(lbEvDate);

            Grid.SetRow(startDatePicker, 1);
            Grid.SetColumn(startDatePicker, 2);
            Grid.SetColumnSpan(startDatePicker, 2);
            startDatePicker.SetBinding(DatePicker.DateProperty, new Binding("EvDate", stringFormat: " {0:yyyy-MM-dd}"));
            startDatePicker.DateSelected += OnDateSelected;
            startDatePicker.FontSize = 14;
            startDatePicker.HorizontalOptions = LayoutOptions.Center;

            var colorVerde = new OnPlatform<Color>();
            colorVerde.Platforms.Add(new On
            {
                Platform = new List<string> { "iOS" },
                Value = "#65AC1E"
            });

            startDatePicker.SetBinding(IsVisibleProperty, new Binding("EnabledDate"));
            startDatePicker.TextColor = Colors.White;
            startDatePicker.VerticalOptions = LayoutOptions.End;
            startDatePicker.WidthRequest = 80;
            startDatePicker.BackgroundColor = (Color)colorVerde;
            Stack01Grid.Children.Add(startDatePicker);

            //Comentario Icono
            Image imgComent = new Image();
            Grid.SetRow(imgComent, 1);
            Grid.SetColumn(imgComent, 5);
            imgComent.HorizontalOptions = LayoutOptions.End;
            imgComent.Source = ImageSource.FromFile("ic_comment");
            imgComent.VerticalOptions = LayoutOptions.Center;
            imgComent.WidthRequest = 40;
            var tapgestureNote = new TapGestureRecognizer();
            tapgestureNote.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("NotesCommand"));
            imgComent.GestureRecognizers.Add(tapgestureNote);
            Stack01Grid.Children.Add(imgComent);

            stackLayout22.Children.Add(Stack01Grid);

            var stackComentarios = new StackLayout();
            stackComentarios.SetBinding(IsVisibleProperty, new Binding("VisibleNotas"));
            var frameNotes = new Frame();
            frameNotes.Margin = new Thickness(5, 5, 5, 5);
            frameNotes.BackgroundColor = Colors.White;
            frameNotes.CornerRadius = 15;
            frameNotes.HasShadow = true;

            StackLayout stackLayoutComment = new StackLayout();
            stackLayoutComment.Margin = new Thickness(5, 5, 5, 5);
            stackLayoutComment.Orientation = StackOrientation.Vertical;


            StackLayout stackLayoutButton = new StackLayout();
            stackLayoutButton.Orientation = StackOrientation.Horizontal;

            //Titulo
            Label lblComment = new Label();
            lblComment.BackgroundColor = Colors.White;
            lblComment.FontAttributes = FontAttributes.Bold;
            lblComment.FontSize = 15;
            lblComment.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblComment.Text = "Comments:";
            lblComment.TextColor = Colors.Black;
            lblComment.VerticalOptions = LayoutOptions.Center;
            stackLayoutButton.Children.Add(lblComment);

            //BOTON GUARDAR
            Button btnSave = new Button();
            btnSave.BackgroundColor = (Color)Application.Current.Resources["PrimarySelravanColor"];
            btnSave.SetBinding(Button.CommandProperty, new Binding("SaveNotesCommand"));
            btnSave.CornerRadius = 15;
            btnSave.SetBinding(IsVisibleProperty, new Binding("EnabledNotes"));
            btnSave.Text = "SAVE";
            btnSave.TextColor = Colors.White;
            btnSave.WidthRequest = 70;
            stackLayoutButton.Children.Add(btnSave);

            stackLayoutComment.Children.Add(stackLayoutButton);

            EditorNotes.AutoSize = EditorAutoSizeOption.TextChanges;
            EditorNotes.BackgroundColor = Colors.White;
            EditorNotes.SetBinding(InputView.IsReadOnlyProperty, new Binding("NoteReadOnly"));
            EditorNotes.Keyboard = Keyboard.Chat;
            EditorNotes.MaxLength = 250;
            EditorNotes.SetBinding(Editor.TextProperty, new Binding("Comment"));
            EditorNotes.TextColor = Colors.Black;
            EditorNotes.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayoutComment.Children.Add(EditorNotes);

            frameNotes.Content = stackLayoutComment;
            stackComentarios.Children.Add(frameNotes);
            stackLayout22.Children.Add(stackComentarios);

            //LIST PLOT
            var list = new ListView { Background = new SolidColorBrush((Color)Application.Current.Resources["PrimarySelravanColor"]) };
            list.HasUnevenRows = true;
            list.SetBinding(HeightRequestProperty, new Binding("HeightList"));
            list.SetBinding(ListView.ItemsSourceProperty, new Binding("GroupsSamplesPLot"));
            list.SetBinding(ListView.SelectedItemProperty, new Binding("SelectedItemSamplePlot", BindingMode.TwoWay));
            list.VerticalOptions = LayoutOptions.Start;
            list.ItemTemplate = new DataTemplate(()=>
            {
                double maxGridWidth = this.Width - 400;

                if (maxGridWidth < 400)
                {
                    maxGridWidth = 400;
                }

                var grid = new Grid
                {
                    ColumnSpacing = 8,
                    VerticalOptions = LayoutOptions.Fill,
                    Padding = new Thickness(10, 4),
                    BackgroundColor = (Color)Application.Current.Resources["PrimarySelravanColor"],
                    WidthRequest = maxGridWidth
                };

                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(6, GridUnitType.Star) });

                Label lbItemPlot = new Label();
                Grid.SetRow(lbItemPlot, 0);
                Grid.SetColumn(lbItemPlot, 0);
                lbItemPlot.FontAttributes = FontAttributes.Bold;
                lbItemPlot.FontSize = 12;
                lbItemPlot.HorizontalOptions = LayoutOptions.Start;
                lbItemPlot.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.OneWay));
                lbItemPlot.SetBinding(Label.TextProperty, new Binding("PlotCarrusel", stringFormat: "Plot: {0}"));
                lbItemPlot.TextColor = Colors.Black;
                lbItemPlot.TextDecorations = TextDecorations.Underline;

                var itemPlotTap = new TapGestureRecognizer();
                itemPlotTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("selectPlotCarrusel"));
                lbItemPlot.GestureRecognizers.Add(itemPlotTap);

                grid.Children.Add(lbItemPlot);

                Label lbItemTrial = new Label();
                Grid.SetRow(lbItemTrial, 0);
                Grid.SetColumn(lbItemTrial, 1);
                lbItemTrial.FontAttributes = FontAttributes.Bold;
                lbItemTrial.FontSize = 12;
                lbItemTrial.HorizontalOptions = LayoutOptions.Start;
                lbItemTrial.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.OneWay));
                lbItemTrial.SetBinding(Label.TextProperty, new Binding("TreatCarrusel", stringFormat: "Treat.: {0}"));
                lbItemTrial.TextColor = Colors.Black;
                grid.Children.Add(lbItemTrial);

                Label lbItemSample = new Label();
                Grid.SetRow(lbItemSample, 0);
                Grid.SetColumn(lbItemSample, 2);
                lbItemSample.FontAttributes = FontAttributes.Bold;
                lbItemSample.FontSize = 12;
                lbItemSample.HorizontalOptions = LayoutOptions.Start;
                lbItemSample.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.OneWay));
                lbItemSample.SetBinding(Label.TextProperty, new Binding("SampleCarrusel", stringFormat: "Sample: {0}"));
                lbItemSample.TextColor = Colors.Black;
                lbItemSample.TextDecorations = TextDecorations.Underline;

                var itemSampleTap = new TapGestureRecognizer();
                itemSampleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("selectSampleCarrusel"));
                lbItemSample.GestureRecognizers.Add(itemSampleTap);

                grid.Children.Add(lbItemSample);

                Label lbItemPR = new Label();
                Grid.SetRow(lbItemPR, 0);
                Grid.SetColumn(lbItemPR, 3);
                lbItemPR.FontAttributes = FontAttributes.Bold;
                lbItemPR.FontSize = 12;
                lbItemPR.HorizontalOptions = LayoutOptions.FillAndExpand;
                lbItemPR.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.OneWay));
                lbItemPR.SetBinding(Label.TextProperty, new Binding("PRCarrusel", stringFormat: "SSU/PR: {0}"));
                lbItemPR.TextColor = Colors.Black;
                grid.Children.Add(lbItemPR);

                Label lbItemGenImages = new Label();
                Grid.SetRow(lbItemGenImages, 0);
                Grid.SetColumn(lbItemGenImages, 0);
                Grid.SetColumnSpan(lbItemGenImages, 4);
                lbItemGenImages.FontAttributes = FontAttributes.Bold;
                lbItemGenImages.FontSize = 12;
                lbItemGenImages.HorizontalOptions = LayoutOptions.Center;
                lbItemGenImages.SetBinding(IsVisibleProperty, new Binding("IsGeneralImage", mode: BindingMode.OneWay));
                lbItemGenImages.SetBinding(Label.TextProperty, new Binding("NumImageGen", stringFormat: "{0}"));
                lbItemGenImages.TextColor = Colors.Black;
                lbItemGenImages.VerticalOptions = LayoutOptions.Center;
                grid.Children.Add(lbItemGenImages);

                // The rows are the parts rated of GroupsSamplesPLot.
                Label lbItemSamplesPlot = new Label { FontSize = 12, TextColor = Colors.Black };
                Grid.SetColumnSpan(lbItemSamplesPlot, 4);
                lbItemSamplesPlot.SetBinding(Label.TextProperty, new Binding("InfoGSamplePlot"));
                grid.Children.Add(lbItemSamplesPlot);

                return new ViewCell { View = grid };
            });

            stackLayout22.Children.Add(list);

            //LIST ASSESSMENTS
            var listAssessments = new ListView();
            listAssessments.BackgroundColor = (Color)Application.Current.Resources["PrimarySelravanColor"];
            listAssessments.HasUnevenRows = true;
            listAssessments.HorizontalOptions = LayoutOptions.FillAndExpand;
            listAssessments.IsGroupingEnabled = true;
            listAssessments.SetBinding(ListView.ItemsSourceProperty, new Binding("gropsAssessments"));
            listAssessments.VerticalOptions = LayoutOptions.FillAndExpand;
            stackLayout22.Children.Add(listAssessments);

            stackLayout01.Children.Add(stackLayout22);
            StackLayoutEditAssessmentPage.Children.Add(stackLayout01);

            //CAROUSEL
            StackLayoutCarousel.SetBinding(Grid.RowProperty, new Binding("RowCarrusel"));
            StackLayoutCarousel.SetBinding(Grid.RowSpanProperty, new Binding("RowSpanCarrusel"));
            StackLayoutCarousel.Padding = new Thickness(13, 13, 13, 13);
            StackLayoutCarousel.SetBinding(VisualElement.BackgroundColorProperty, new Binding("ColorCarrusel"));
            StackLayoutCarousel.SetBinding(BindableObject.BindingContextProperty, new Binding("EditAssessment"));
            StackLayoutCarousel.SetBinding(HeightRequestProperty, new Binding("SizePhoto"));
            StackLayoutCarousel.VerticalOptions = LayoutOptions.EndAndExpand;
            StackLayoutCarousel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });
            StackLayoutCarousel.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            StackLayoutCarousel.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(30) });

            //COMPONENTES SUPERIORES
            Grid gridData = new Grid();
            Grid.SetRow(gridData, 0);
            gridData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            gridData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
            gridData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            gridData.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) });

            Label lbTxtPlot = new Label();
            Grid.SetRow(lbTxtPlot, 0);
            Grid.SetColumn(lbTxtPlot, 0);
            lbTxtPlot.FontAttributes = FontAttributes.Bold;
            lbTxtPlot.FontSize = 12;
            lbTxtPlot.HorizontalOptions = LayoutOptions.Start;
            lbTxtPlot.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.TwoWay));
            lbTxtPlot.SetBinding(Label.TextProperty, new Binding("PlotCarrusel", stringFormat: "Plot: {0}"));
            lbTxtPlot.TextColor = Colors.Black;
            lbTxtPlot.TextDecorations = TextDecorations.Underline;

            var plotTap = new TapGestureRecognizer();
            plotTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("selectPlotCarrusel"));
            lbTxtPlot.GestureRecognizers.Add(plotTap);

            gridData.Children.Add(lbTxtPlot);
            
            Label lbTxtTrial = new Label();
            Grid.SetRow(lbTxtTrial, 0);
            Grid.SetColumn(lbTxtTrial, 1);
            lbTxtTrial.FontAttributes = FontAttributes.Bold;
            lbTxtTrial.FontSize = 12;
            lbTxtTrial.HorizontalOptions = LayoutOptions.Start;
            lbTxtTrial.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.TwoWay));
            lbTxtTrial.SetBinding(Label.TextProperty, new Binding("TreatCarrusel", stringFormat: "Treat.: {0}"));
            lbTxtTrial.TextColor = Colors.Black;
            gridData.Children.Add(lbTxtTrial);

            Label lbTxtSample = new Label();
            Grid.SetRow(lbTxtSample, 0);
            Grid.SetColumn(lbTxtSample, 2);
            lbTxtSample.FontAttributes = FontAttributes.Bold;
            lbTxtSample.FontSize = 12;
            lbTxtSample.HorizontalOptions = LayoutOptions.Start;
            lbTxtSample.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.TwoWay));
            lbTxtSample.SetBinding(Label.TextProperty, new Binding("SampleCarrusel", stringFormat: "Sample: {0}"));
            lbTxtSample.TextColor = Colors.Black;
            lbTxtSample.TextDecorations = TextDecorations.Underline;

            var sampleTap = new TapGestureRecognizer();
            sampleTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("selectSampleCarrusel"));
            lbTxtSample.GestureRecognizers.Add(sampleTap);

            gridData.Children.Add(lbTxtSample);

            Label lbTxtPR = new Label();
            Grid.SetRow(lbTxtPR, 0);
            Grid.SetColumn(lbTxtPR, 3);
            lbTxtPR.FontAttributes = FontAttributes.Bold;
            lbTxtPR.FontSize = 12;
            lbTxtPR.HorizontalOptions = LayoutOptions.FillAndExpand;
            lbTxtPR.SetBinding(IsVisibleProperty, new Binding("IsVisibleCarrusel", mode: BindingMode.TwoWay));
            lbTxtPR.SetBinding(Label.TextProperty, new Binding("PRCarrusel", stringFormat: "SSU/PR: {0}"));
            lbTxtPR.TextColor = Colors.Black;
            gridData.Children.Add(lbTxtPR);

            Label lbTxtGenImages = new Label();
            Grid.SetRow(lbTxtGenImages, 0);
            Grid.SetColumn(lbTxtGenImages, 0);
            Grid.SetColumnSpan(lbTxtGenImages, 4);
            lbTxtGenImages.FontAttributes = FontAttributes.Bold;
            lbTxtGenImages.FontSize = 12;
            lbTxtGenImages.HorizontalOptions = LayoutOptions.Center;
            lbTxtGenImages.SetBinding(IsVisibleProperty, new Binding("IsGeneralImage", mode: BindingMode.TwoWay));
            lbTxtGenImages.SetBinding(Label.TextProperty, new Binding("NumImageGen", stringFormat: "{0}"));
            lbTxtGenImages.TextColor = Colors.Black;
            lbTxtGenImages.VerticalOptions = LayoutOptions.Center;
            gridData.Children.Add(lbTxtGenImages);

            StackLayoutCarousel.Children.Add(gridData);

            //Carousel
            Grid.SetRow(CarouselViewImages, 1);
            CarouselViewImages.HorizontalOptions = LayoutOptions.FillAndExpand;
            CarouselViewImages.SetBinding(ItemsView.ItemsSourceProperty, new Binding("MyDataSource"));
            CarouselViewImages.Loop = false;
            CarouselViewImages.IsScrollAnimated = false;
            CarouselViewImages.SetBinding(CarouselView.PositionProperty, new Binding("MyPosition"));
            CarouselViewImages.SizeChanged += CarouselViewImages_OnSizeChanged;
            CarouselViewImages.VerticalOptions = LayoutOptions.FillAndExpand;

            //DATA TEMPLATE CAROUSEL
            CarouselViewImages.ItemTemplate = new DataTemplate(() =>
            {
                var grid2 = new Grid();
                grid2.HorizontalOptions = LayoutOptions.FillAndExpand;
                grid2.VerticalOptions = LayoutOptions.FillAndExpand;

                Image image = new Image();
                image.SetBinding(Image.SourceProperty, new Binding("ImageCarr"));
                var imageTap = new TapGestureRecognizer();
                imageTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("TapCommand"));
                image.GestureRecognizers.Add(imageTap);
                grid2.Children.Add(image);

                return grid2;
            });

            StackLayoutCarousel.Children.Add(CarouselViewImages);

            //Botonera
            Grid gridBtnCarrusel = new Grid();
            Grid.SetRow(gridBtnCarrusel, 2);
            gridBtnCarrusel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gridBtnCarrusel.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            //ICONO UPLOAD
            Image imgUploadServer = new Image();
            Grid.SetColumn(imgUploadServer, 0);
            imgUploadServer.HeightRequest = 24;
            imgUploadServer.HorizontalOptions = LayoutOptions.Center;
            imgUploadServer.SetBinding(Image.SourceProperty, new Binding("ImageUpload"));
            imgUploadServer.VerticalOptions = LayoutOptions.End;
            imgUploadServer.WidthRequest = 24;
            gridBtnCarrusel.Children.Add(imgUploadServer);
            //ICONO FULL SCREEN
            Image imgMaximize = new Image();
            Grid.SetColumn(imgMaximize, 1);
            imgMaximize.HeightRequest = 24;
            imgMaximize.HorizontalOptions = LayoutOptions.End;
            imgMaximize.SetBinding(Image.SourceProperty, new Binding("ImageFullScreen"));
            imgMaximize.VerticalOptions = LayoutOptions.End;
            imgMaximize.WidthRequest = 24;
            var hideShowTapGestureRecognizer = new TapGestureRecognizer();
            hideShowTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("ChangeSizeCarCommand"));
            imgMaximize.GestureRecognizers.Add(hideShowTapGestureRecognizer);
            gridBtnCarrusel.Children.Add(imgMaximize);

            StackLayoutCarousel.Children.Add(gridBtnCarrusel);

            StackLayoutEditAssessmentPage.Children.Add(StackLayoutCarousel);

            this.Content = StackLayoutEditAssessmentPage;
        }
    }
}
