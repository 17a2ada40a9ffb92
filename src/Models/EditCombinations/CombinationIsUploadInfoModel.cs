/*
 * Tracks, for one rated part, whether its item is uploaded and whether it is an image, and reports
 * each flag change for binding.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.EditCombinations;

public class CombinationIsUploadInfoModel : NotifyModel
{
    private bool _isUpload;

    public bool IsUpload
    {
        get => _isUpload;
        set
        {
            _isUpload = value;
            OnPropertyChanged(nameof(IsUpload));
        }
    }

    private bool _isImage;

    /// <summary>
    /// Plain auto-property: unlike the two flags, changing it raises no OnPropertyChanged call.
    /// </summary>
    public string PartRatedName { get; set; }

    public bool IsImage
    {
        get => _isImage;
        set
        {
            _isImage = value;
            OnPropertyChanged(nameof(IsImage));
        }
    }
}
