/*
 * One selectable part rated: GroupElements holds the combination records that share it, ElementRef
 * holds a single record, and the id, code, name and SSU code label the row. Only IsSelected raises
 * a change notice.
 */
using MiroLix.Models.Base;

namespace MiroLix.Models.AssCombination;

public class AssCombinationSelectPartRatedModel : NotifyModel
{
    private bool _isSelected;

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            _isSelected = value;
            OnPropertyChanged(nameof(IsSelected));
        }
    }

    public List<AssCombinationInitialDataModel> GroupElements { get; set; }
    public AssCombinationInitialDataModel ElementRef { get; set; }
    public long PartRatedId { get; set; }
    public string PartRatedCode { get; set; }
    public string PartRatedName { get; set; }
    public string SsuCode { get; set; }
}
