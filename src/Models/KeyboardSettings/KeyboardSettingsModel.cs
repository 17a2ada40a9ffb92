/*
 * Holds the keyboard setting for vertical next-command orientation as a bindable property that
 * notifies on each assignment.
 */
using MiroLix.Models.Base;
using MiroLix.Models.Speech.Enum;

namespace MiroLix.Models.KeyboardSettings;

public class KeyboardSettingsModel : NotifyModel
{
    private bool _isNextCommandVerticalOrientation;

    public bool IsNextCommandVerticalOrientation
    {
        get => _isNextCommandVerticalOrientation;
        set
        {
            _isNextCommandVerticalOrientation = value;
            OnPropertyChanged(nameof(IsNextCommandVerticalOrientation));
        }
    }
}
