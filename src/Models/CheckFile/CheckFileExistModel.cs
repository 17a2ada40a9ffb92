using MiroLix.Models.Base;

namespace MiroLix.Models.CheckFile;

public class CheckFileExistModel : NotifyModel
{
    private string _newFilePath;

    public string OriginFilePath { get; set; }
    public bool CanAccessOriginFile { get; set; }
    public Sample CurrentSample { get; set; }

    // Picked on the fix-images page after the page is shown, so it notifies.
    public string NewFilePath
    {
        get => _newFilePath;
        set
        {
            _newFilePath = value;
            OnPropertyChanged(nameof(NewFilePath));
        }
    }
}
