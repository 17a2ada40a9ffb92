/*
 * Carries one file-check record; replacing it raises no change notice.
 */
using MiroLix.Models.CheckFile;

namespace MiroLix.Models.Base;

public class FixImageModel : NotifyModel
{
    public CheckFileExistModel CheckFileExistData { get; set; }
}
