using Microsoft.Maui.Controls;

namespace MiroLix.Controls
{
    /// <summary>
    /// A list cell whose row follows its content: when the content is measured again (a part shown
    /// or hidden), the row is asked to resize. BackgroundColor paints the content.
    /// </summary>
    public class ExpandableViewCell : ViewCell
    {
        public static readonly BindableProperty BackgroundColorProperty =
            BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(ExpandableViewCell), null, BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) => ((ExpandableViewCell)bindable).ApplyBackgroundColor());

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(View) && View != null)
            {
                ApplyBackgroundColor();
                View.MeasureInvalidated += (sender, e) => ForceUpdateSize();
            }
        }

        private void ApplyBackgroundColor()
        {
            if (View != null && BackgroundColor != null)
            {
                View.BackgroundColor = BackgroundColor;
            }
        }
    }
}
