/*
 * Provides the Android compatibility renderer for MyEntry, which tints the native text field light
 * green and keeps the soft keyboard from showing. OnElementChanged styles the control, moves the
 * PropertyChanging handler from the old element to the new one and turns off ShowSoftInputOnFocus;
 * OnPropertyChanging hides the keyboard whenever focus is about to change.
 */
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Views.InputMethods;
using Android.Widget;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Controls.Platform;

namespace MiroLix
{
    class MyEntryRenderer : EntryRenderer
    {
        public MyEntryRenderer(Context context) : base(context)
        {            

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Microsoft.Maui.Controls.Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
                Control.SetBackgroundColor(Color.LightGreen);
            base.OnElementChanged(e);

            // The casts require the element to be a Models.MyEntry; any other Entry would raise
            // InvalidCastException.
            if (e.NewElement != null)
                ((Models.MyEntry)e.NewElement).PropertyChanging += OnPropertyChanging;

            if (e.OldElement != null)
                ((Models.MyEntry)e.OldElement).PropertyChanging -= OnPropertyChanging;

            Control.ShowSoftInputOnFocus = false;
        }

        void OnPropertyChanging(object sender, Microsoft.Maui.Controls.PropertyChangingEventArgs propertyChangingEventArgs)
        {
            // PropertyChanging fires before IsFocused changes, so the keyboard is hidden both on
            // gaining and on losing focus; flag 0 requests no special hide behavior.
            if (propertyChangingEventArgs.PropertyName ==
            Microsoft.Maui.Controls.VisualElement.IsFocusedProperty.PropertyName)
            {
                (Context.GetSystemService(Context.InputMethodService) as InputMethodManager).HideSoftInputFromWindow(Control.WindowToken, 0);
            }
        }

    }
}
