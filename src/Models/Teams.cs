using System.ComponentModel;
using SQLite;

namespace MiroLix.Models;

// Table of the user's teams; IsEnable is switched from the remote filter list.
public class Teams : INotifyPropertyChanged
{
    private bool _isEnable;

    [PrimaryKey]
    public string IdPrimay { get; set; }
    public long Id { get; set; }
    public string UserValue { get; set; }
    public string Name { get; set; }

    public bool IsEnable
    {
        get => _isEnable;
        set
        {
            _isEnable = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEnable)));
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;
}
