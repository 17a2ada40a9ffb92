/*
 * Code-behind of the assessment editing page. The constructor builds the view and then attaches
 * the grouped list's templates. The back button, the date picker and the size events all forward
 * to the EditAssessmentViewModel taken from MainViewModel.GetInstance(). Every handler here
 * tolerates a null EditAssessment, so events raised before that view model exists do nothing. The
 * templates bind to group and combination items by property name, so those names must exist on the
 * bound objects.
 */
using MiroLix.ViewModels;

namespace MiroLix.Views
{
    public partial class EditAssessmentPage
    {
        // Views that InitializeComponent places and configures.
        private readonly Grid StackLayoutEditAssessmentPage = new Grid();
        private readonly DatePicker startDatePicker = new DatePicker();
        private readonly Editor EditorNotes = new Editor();
        private readonly Grid StackLayoutCarousel = new Grid();
        private readonly CarouselView CarouselViewImages = new CarouselView();

        public EditAssessmentPage()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because it searches the built tree for the grouped
            // ListView.
            SetGroupsAssessmentsTemplates();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back runs the same exit as the title-bar back button (completeness check, refresh);
            // that command ignores it while a popup is open.
            MainViewModel.GetInstance().EditAssessment?.CommBack.Execute(null);
            // Returning true keeps the platform from popping the page itself, so the page is left
            // only through the command.
            return true;
        }

        private async void OnDateSelected(object sender, DateChangedEventArgs e)
        {
            EditAssessmentViewModel editAssessment = MainViewModel.GetInstance().EditAssessment;
            // The binding sets the date when the page opens (from a header whose date is not yet
            // editable), which raises this event too; only a different date picked by the user is saved.
            if (editAssessment == null || !editAssessment.DateAssessment.EnabledDate || e.NewDate == null || e.NewDate.Value.Date == editAssessment.Assesment.EvDate.Date)
            {
                return;
            }
            // The time of day is dropped, so both the comparison above and the stored value use
            // midnight.
            DateTime newDate = e.NewDate.Value.Date;
            // Both the assessment and the header copy get the new date before saving, so the next
            // comparison and the page see it.
            editAssessment.Assesment.EvDate = newDate;
            editAssessment.DateAssessment.EvDate = newDate;
            // Passes the current code and comment unchanged, so the save changes only the date.
            await editAssessment.GoSaveAssessment(editAssessment.Assesment.Id, editAssessment.DateAssessment.Code, newDate, editAssessment.Assesment.Comment);
        }

        private void StackLayoutEditAssessmentPage_OnSizeChanged(object sender, EventArgs e)
        {
            // Hands the root grid to the view model on every resize, not only once.
            MainViewModel.GetInstance().EditAssessment?.SetPageView(StackLayoutEditAssessmentPage);
        }

        private void CarouselViewImages_OnSizeChanged(object sender, EventArgs e)
        {
            // Hands the carousel to the view model on every resize.
            MainViewModel.GetInstance().EditAssessment?.SetCarouselView(CarouselViewImages);
        }

        /// <summary>
        /// The crop/organism list built in InitializeComponent: one header per crop group (GS,
        /// add organism) and one row per combination (organism GS, fill values).
        /// </summary>
        private void SetGroupsAssessmentsTemplates()
        {
            // Takes the first ListView with grouping enabled among the page's descendants. First
            // throws if there is none, so InitializeComponent must have added it.
            var listAssessments = StackLayoutEditAssessmentPage.GetVisualTreeDescendants().OfType<ListView>().First(l => l.IsGroupingEnabled);

            // The header grid has a star column for the name and two Auto columns for its buttons.
            listAssessments.GroupHeaderTemplate = new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(5), BackgroundColor = Colors.White };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var lblName = new Label { FontAttributes = FontAttributes.Bold, TextColor = Colors.Black, VerticalOptions = LayoutOptions.Center };
                // The path is the lowercase "name", and bindings match property names by case.
                lblName.SetBinding(Label.TextProperty, new Binding("name"));
                grid.Children.Add(lblName);

                var btnGs = new Button();
                Grid.SetColumn(btnGs, 1);
                // Shows the group's range; for example, GsFrom "10" and GsTo "30" display as "GS
                // 10/30".
                btnGs.SetBinding(Button.TextProperty, new MultiBinding
                {
                    Bindings = { new Binding("GsFrom"), new Binding("GsTo") },
                    StringFormat = "GS {0}/{1}"
                });
                btnGs.SetBinding(Button.CommandProperty, new Binding("ChangeGsCrop"));
                grid.Children.Add(btnGs);

                var btnAddOrg = new ImageButton { HeightRequest = 30, WidthRequest = 30 };
                Grid.SetColumn(btnAddOrg, 2);
                btnAddOrg.SetBinding(ImageButton.SourceProperty, new Binding("IconAddOrgPre"));
                btnAddOrg.SetBinding(ImageButton.CommandProperty, new Binding("GoAddOrg"));
                grid.Children.Add(btnAddOrg);

                return new ViewCell { View = grid };
            });

            listAssessments.ItemTemplate = new DataTemplate(() =>
            {
                var grid = new Grid { Padding = new Thickness(10, 4), BackgroundColor = Colors.White };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var stackData = new StackLayout();
                var lblData = new Label { FontSize = 12, TextColor = Colors.Black };
                // Two stacked labels: DisplayData in black above ValueComb in gray.
                lblData.SetBinding(Label.TextProperty, new Binding("DisplayData"));
                stackData.Children.Add(lblData);
                var lblValue = new Label { FontSize = 12, TextColor = Colors.Gray };
                lblValue.SetBinding(Label.TextProperty, new Binding("ValueComb"));
                stackData.Children.Add(lblValue);
                grid.Children.Add(stackData);

                var btnGs = new Button();
                Grid.SetColumn(btnGs, 1);
                btnGs.SetBinding(Button.TextProperty, new Binding("Gs"));
                btnGs.SetBinding(Button.CommandProperty, new Binding("ChangeGsOrganism"));
                grid.Children.Add(btnGs);

                var btnFill = new Button { Text = "FILL" };
                Grid.SetColumn(btnFill, 2);
                // FILL runs the row item's SelectCombination command without a command parameter.
                btnFill.SetBinding(Button.CommandProperty, new Binding("SelectCombination"));
                grid.Children.Add(btnFill);

                // Wrapped in a ViewCell, as the ListView templates here do.
                return new ViewCell { View = grid };
            });
        }
    }
}
