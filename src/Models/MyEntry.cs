using Microsoft.Maui.Controls;

namespace MiroLix.Models;

/// <summary>
/// Entry for values typed with the app's own keypad; MyEntryRenderer keeps the soft keyboard
/// closed for it on Android.
/// </summary>
public class MyEntry : Entry
{
}
