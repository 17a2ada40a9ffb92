/*
 * Groups the controls of one grid row: an on/off switch, two labels, and buttons that move the row
 * up or down; Position is the row index.
 */
namespace MiroLix.Models.AssCombination;

public class AssCombinationGridModel
{
    public int Position { get; set; }
    public Switch SwitchControl { get; set; }
    public Label LabelAssessment { get; set; }
    public Label LabelCombination { get; set; }
    public Button ButtonOrderUp { get; set; }
    public Button ButtonOrderDown { get; set; }
}
