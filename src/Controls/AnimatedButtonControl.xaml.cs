/*
 * A Grid that hosts one swappable child view and turns a tap into a short press animation, then a
 * bound command, then a Tapped event. Setting ButtonTemplate clears the grid and adds the new view
 * as its only child. Each tap runs through one async handler that sets _isAnimating for its whole
 * run. Taps that arrive while an earlier one is still animating or executing are dropped, not
 * queued. The command fires only after the animation ends, or at once when DisableAnimation is
 * true.
 */
using System.Windows.Input;

namespace MiroLix.Controls;

public class AnimatedButtonControl : Grid
{
    /// <summary>
    /// Set before the first await and cleared only after the command and Tapped have run, so repeat
    /// taps during the roughly 200 ms of scaling are ignored.
    /// </summary>
    private bool _isAnimating = false;


    public AnimatedButtonControl()
	{
        GestureRecognizers.Add(new TapGestureRecognizer
        {
            Command = new Command(async (o) =>
            {
                if (!_isAnimating) 
                { 
                    // Start the animation process
                    _isAnimating = true;

                    // Opacity stays at half for both 100 ms scale steps and is restored before the
                    // command runs. DisableAnimation skips only these steps.
                    if (!DisableAnimation)
                    {
                        this.Opacity = .50;
                        // Perform the scale animation
                        await this.ScaleTo(0.985, 100, Easing.CubicOut);
                        await this.ScaleTo(1, 100, Easing.CubicIn);
                        this.Opacity = 1;
                    }

                    // CanExecute is checked with the same parameter that Execute receives. A null
                    // command, or one reporting false, is skipped, but Tapped is still raised
                    // below.
                    if (ClickCommand != null && ClickCommand.CanExecute(ClickCommandParameter))
                    {
                        ClickCommand.Execute(ClickCommandParameter);
                    }

                    // Raised with null EventArgs after the command step, whether or not the
                    // command ran.
                    Tapped?.Invoke(this, null);

                    _isAnimating = false;
                }
            })
        });
    }

    public event EventHandler Tapped;
    public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(
        nameof(ClickCommand),
        typeof(ICommand),
        typeof(AnimatedButtonControl),
        null,
        BindingMode.TwoWay);

    public ICommand ClickCommand
    {
        get => (ICommand)GetValue(ClickCommandProperty);
        set => SetValue(ClickCommandProperty, value);
    }

    public static readonly BindableProperty ClickCommandParameterProperty = BindableProperty.Create(
        nameof(ClickCommandParameter),
        typeof(object),
        typeof(AnimatedButtonControl),
        null,
        BindingMode.TwoWay);

    public object ClickCommandParameter
    {
        get => GetValue(ClickCommandParameterProperty);
        set => SetValue(ClickCommandParameterProperty, value);
    }

    public static readonly BindableProperty ButtonTemplateProperty = BindableProperty.Create(
        nameof(ButtonTemplate),
        typeof(View),
        typeof(AnimatedButtonControl),
        null,
        BindingMode.TwoWay,
        propertyChanged: OnButtonTemplateChanged);
    /// <summary>
    /// Removes any previous child before adding, so the grid always holds just the latest template
    /// view.
    /// </summary>
    private static void OnButtonTemplateChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var customButton = (AnimatedButtonControl)bindable;
        var newContent = (View)newValue;

            customButton.Children.Clear();
        customButton.Children.Add(newContent);
    }

    public View ButtonTemplate
    {
        get => (View)GetValue(ButtonTemplateProperty);
        set => SetValue(ButtonTemplateProperty, value);
    }

    /// <summary>
    /// Defaults to false, so the press animation runs unless a binding turns it off.
    /// </summary>
    public static readonly BindableProperty DisableAnimationProperty = BindableProperty.Create(
        nameof(DisableAnimation),
        typeof(bool),
        typeof(AnimatedButtonControl),
        false,
        BindingMode.TwoWay);

    public bool DisableAnimation
    {
        get { return (bool)GetValue(DisableAnimationProperty); }
        set { SetValue(DisableAnimationProperty, value); }
    }

}
