/*
 * Builds a filter page entirely in code. The page binds to "Main" on the application-level
 * "Locator" resource, and the root grid binds to its "RemoteFilter" object. A scrolling area holds
 * three framed sections: the user label with the teams list, seven labeled switches, and the years
 * list. Accept and cancel buttons in the grid's second row bind to commands on that same object.
 */
using MiroLix.ViewModel;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using System;
using static MiroLix.ViewModel.FiltersViewModel;

namespace MiroLix.Views
{
    public partial class RemoteFilterView : ContentPage
    {
        public RemoteFilterView()
        {
            InitializeComponent();

            // Sent after InitializeComponent, so anything receiving "ended" gets a page whose
            // layout and bindings already exist.
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Send(this, "ended");
        }

        private void InitializeComponent()
        {
            SetBinding(BindingContextProperty, new Binding("Main", source: GetResource("Locator")));
            NavigationPage.SetHasBackButton(this, false);

            Label title = new Label
            {
                Padding = new Thickness(0, 10, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 20,
                LineBreakMode = LineBreakMode.TailTruncation,
                Text = "Filters",
                TextColor = Colors.White,
                VerticalOptions = LayoutOptions.StartAndExpand,
            };
            NavigationPage.SetTitleView(this, title);

            Grid rootGrid = new Grid();
            rootGrid.SetBinding(BindingContextProperty, "RemoteFilter");
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label userLabel = new Label
            {
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                TextColor = (Color)GetResource("PrimarySelravanColor"),
            };
            userLabel.SetBinding(Label.TextProperty, new Binding("UserName", stringFormat: "User: {0}"));

            ListView teamsList = new ListView
            {
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                SeparatorVisibility = SeparatorVisibility.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(new TeamTemplateLoader { root = this }.LoadDataTemplate),
            };
            teamsList.SetBinding(ListView.ItemsSourceProperty, "ListValueTeams");

            Grid indicationGrid = new Grid();
            for (int row = 0; row < 7; row++)
            {
                indicationGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            }
            indicationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
            indicationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            SwitchD = new Switch();
            SwitchF = new Switch();
            SwitchH = new Switch();
            SwitchI = new Switch();
            SwitchP = new Switch();
            SwitchS = new Switch();
            SwitchV = new Switch();

            AddIndication(indicationGrid, 0, "Indication D", SwitchD, "PopupD", toggledD);
            AddIndication(indicationGrid, 1, "Indication F", SwitchF, "PopupF", toggledF);
            AddIndication(indicationGrid, 2, "Indication H", SwitchH, "PopupH", toggledH);
            AddIndication(indicationGrid, 3, "Indication I", SwitchI, "PopupI", toggledI);
            AddIndication(indicationGrid, 4, "Indication P", SwitchP, "PopupP", toggledP);
            AddIndication(indicationGrid, 5, "Indication S", SwitchS, "PopupS", toggledS);
            AddIndication(indicationGrid, 6, "Indication V", SwitchV, "PopupV", toggledV);

            CollectionView yearsList = new CollectionView
            {
                SelectionMode = SelectionMode.None,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ItemTemplate = new DataTemplate(new YearTemplateLoader { root = this }.LoadDataTemplate),
            };
            yearsList.SetBinding(ItemsView.ItemsSourceProperty, "ListYearsSelected");

            StackLayout sections = new StackLayout
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            sections.Children.Add(CreateSection(userLabel, teamsList));
            sections.Children.Add(CreateSection(indicationGrid));
            sections.Children.Add(CreateSection(yearsList));

            ScrollView scroll = new ScrollView
            {
                BackgroundColor = Colors.White,
                Content = sections,
            };
            Grid.SetRow(scroll, 0);
            rootGrid.Children.Add(scroll);

            StackLayout buttons = new StackLayout
            {
                Padding = new Thickness(10),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Spacing = 5,
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(buttons, 1);

            Button acceptButton = new Button
            {
                Style = (Style)GetResource("primaryButton"),
                Text = "ACCEPT",
            };
            acceptButton.SetBinding(Button.CommandProperty, "ButCommandUserTeams");
            buttons.Children.Add(acceptButton);

            Button cancelButton = new Button
            {
                Style = (Style)GetResource("primaryButton"),
                Text = "CANCEL",
            };
            cancelButton.SetBinding(Button.CommandProperty, "ButCommandCancel");
            buttons.Children.Add(cancelButton);

            rootGrid.Children.Add(buttons);

            Content = rootGrid;
        }

        private static object GetResource(string key)
        {
            // The ResourceDictionary indexer throws if the key is absent.
            return Application.Current.Resources[key];
        }

        private static Frame CreateSection(params View[] children)
        {
            // Children are added in argument order, so CreateSection(userLabel, teamsList) puts
            // the label above the list.
            StackLayout inner = new StackLayout
            {
                Padding = new Thickness(0, 5, 0, 0),
                Orientation = StackOrientation.Vertical,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            foreach (View child in children)
            {
                inner.Children.Add(child);
            }

            return new Frame
            {
                Margin = new Thickness(1),
                CornerRadius = 0,
                HasShadow = true,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = inner,
            };
        }

        private static void AddIndication(Grid grid, int row, string text, Switch toggle, string path, EventHandler<ToggledEventArgs> handler)
        {
            Label label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                Text = text,
                TextColor = (Color)GetResource("PrimarySelravanColor"),
                VerticalOptions = LayoutOptions.Center,
            };
            Grid.SetRow(label, row);
            Grid.SetColumn(label, 0);
            grid.Children.Add(label);

            // The switch takes column 1 of the same row as its label, which sits in column 0.
            Grid.SetRow(toggle, row);
            Grid.SetColumn(toggle, 1);
            // Each switch is bound to its Popup property and also raises its own Toggled handler.
            toggle.SetBinding(Switch.IsToggledProperty, path);
            toggle.Toggled += handler;
            grid.Children.Add(toggle);
        }
    }
}
