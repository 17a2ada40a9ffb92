/*
 * Implements the Android action sheet and alert interface with empty bodies, so both calls return
 * immediately, display nothing and ignore their arguments.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Microsoft.Maui.Controls.Internals;
using MiroLix.Interfaces;
using MiroLix.Platforms;

namespace MiroLix.Platforms
{
    public class PlatformActionSheetImplementation : IPlatformActionSheetImplementation
    {
        public void DisplayActionSheet(Page sender, ActionSheetArguments actionSheetArguments)
        {
        }

        public void DisplayAlert(Page sender, AlertArguments args)
        {

        }
    }
}
