/*
 * Builds the rows of the remote filter lists in code. Each loader keeps the RemoteFilterView in
 * root, and the change handlers reach the filter through it: they cast root.BindingContext to
 * MainViewModel and read its RemoteFilter. Team rows come back wrapped in a ViewCell; year rows
 * come back as a bare Grid.
 */
using MiroLix.Helpers;
using MiroLix.ViewModels;
using MiroLix.Views;

namespace MiroLix.ViewModel
{
    /// <summary>
    /// Row templates of RemoteFilterView. A change made in a row marks the filter as changed, and
    /// switching the last team or season off switches the first one back on.
    /// </summary>
    public class FiltersViewModel
    {
        /// <summary>
        /// A team row: the team name and a switch bound to Teams.IsEnable.
        /// </summary>
        public class TeamTemplateLoader
        {
            /// <summary>
            /// Must be set before any row is toggled. The handler casts root.BindingContext to
            /// MainViewModel, so a null root or a different context throws.
            /// </summary>
            public RemoteFilterView root;

            public object LoadDataTemplate()
            {
                Grid grid = new Grid { Padding = new Thickness(0, 2) };
                // Star widths of 5 and 2 give the name five sevenths of the row and the switch two
                // sevenths.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

                Label name = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 18,
                    TextColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor"),
                    VerticalOptions = LayoutOptions.Center,
                };
                name.SetBinding(Label.TextProperty, "Name");
                grid.Children.Add(name);

                Switch enabled = new Switch();
                // TwoWay binding, so toggling writes back to Teams.IsEnable, which raises its own
                // PropertyChanged.
                enabled.SetBinding(Switch.IsToggledProperty, "IsEnable", BindingMode.TwoWay);
                // Toggled also fires when IsEnable changes from code, for example when the
                // at-least-one check switches a team back on, so that change sets ChangeFilter
                // too.
                enabled.Toggled += (sender, e) =>
                {
                    RemoteFilterViewModel filter = ((MainViewModel)root.BindingContext).RemoteFilter;
                    filter.ChangeFilter = true;
                    // Switching a team on cannot leave the list with none enabled, so the check
                    // runs only when one is switched off.
                    if (!e.Value)
                    {
                        filter.CheckAtLeastOneActive();
                    }
                };
                Grid.SetColumn(enabled, 1);
                grid.Children.Add(enabled);

                // Team rows are wrapped in a ViewCell; the year template returns its Grid directly
                // instead.
                return new ViewCell { View = grid };
            }
        }

        /// <summary>
        /// A season row: a check box bound to YearClass.IsSelected and the year.
        /// </summary>
        public class YearTemplateLoader
        {
            public RemoteFilterView root;

            public object LoadDataTemplate()
            {
                Grid grid = new Grid();
                // The Auto column fits the check box, and the star column gives the year label the
                // rest of the width.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                CheckBox selected = new CheckBox { Color = ResourceHelper.GetResource<Color>("PrimarySelravanColor") };
                // TwoWay binding, so checking the box writes back to YearClass.IsSelected.
                selected.SetBinding(CheckBox.IsCheckedProperty, "IsSelected", BindingMode.TwoWay);
                // CheckedChanged also fires when IsSelected changes from code, such as when a year
                // is re-checked by the at-least-one rule.
                selected.CheckedChanged += (sender, e) =>
                {
                    RemoteFilterViewModel filter = ((MainViewModel)root.BindingContext).RemoteFilter;
                    filter.ChangeFilter = true;
                    // Only unchecking can empty the season selection, so the check runs just then.
                    if (!e.Value)
                    {
                        filter.CheckAtLeastOneYearActive();
                    }
                };
                grid.Children.Add(selected);

                Label year = new Label
                {
                    FontSize = 18,
                    TextColor = ResourceHelper.GetResource<Color>("PrimarySelravanColor"),
                    VerticalOptions = LayoutOptions.Center,
                };
                year.SetBinding(Label.TextProperty, "Year");
                Grid.SetColumn(year, 1);
                grid.Children.Add(year);

                // A bare Grid, unlike the ViewCell the team template returns.
                return grid;
            }
        }
    }
}
