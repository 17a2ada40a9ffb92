/*
 * Base class for bindable models. OnPropertyChanged raises PropertyChanged and, when no name is
 * passed, uses the calling member's name, so a setter can call it with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace MiroLix.Models.Base;

public class NotifyModel : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
