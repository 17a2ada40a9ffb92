/*
 * A ViewCell that carries two bindable colors, one for the selected state and one for the
 * unselected state. Both default to transparent and are bound one way. The class only stores these
 * colors; nothing in it changes the cell's background.
 */
using Microsoft.Maui.Controls;

namespace MiroLix.Controls
{
    public class CustomViewCell : ViewCell
    {
        public static readonly BindableProperty SelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(SelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Colors.Transparent, BindingMode.OneWay);

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        public static readonly BindableProperty UnSelectedBackgroundColorProperty =
            BindableProperty.Create(nameof(UnSelectedBackgroundColor), typeof(Color), typeof(CustomViewCell), Colors.Transparent, BindingMode.OneWay);

        public Color UnSelectedBackgroundColor
        {
            get => (Color)GetValue(UnSelectedBackgroundColorProperty);
            set => SetValue(UnSelectedBackgroundColorProperty, value);
        }
    }
}
