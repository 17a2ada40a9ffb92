/*
 * Shows action sheets and alerts for a page through platform code.
 */
using Microsoft.Maui.Controls.Internals;

namespace MiroLix.Interfaces;

public interface IPlatformActionSheetImplementation
{
    void DisplayActionSheet(Page sender, ActionSheetArguments actionSheetArguments);
    void DisplayAlert(Page sender, AlertArguments args);
}
