using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems.Beans;

namespace Streamline.Messages;

/// <summary>
/// Asks for a record's form to be opened: from a view (the record's view, and the record itself
/// when it is at hand), or from a script of another record's form (that record, the field that
/// asked and the access the form is opened with).
/// </summary>
public class OpenFormMessage
{
    public OpenFormMessage(int coId, int ciId, int viewId, CustomInstance? instance)
    {
        CoId = coId;
        CiId = ciId;
        ViewId = viewId;
        Instance = instance;
    }

    public OpenFormMessage(int coId, int ciId, int parentCoId, int parentCiId, string field, AccessMode accessMode)
    {
        CoId = coId;
        CiId = ciId;
        ParentCoId = parentCoId;
        ParentCiId = parentCiId;
        Field = field;
        AccessMode = accessMode;
    }

    public int CoId { get; }

    public int CiId { get; }

    public int? ViewId { get; }

    public CustomInstance? Instance { get; }

    public int? ParentCoId { get; }

    public int? ParentCiId { get; }

    public string? Field { get; }

    public AccessMode AccessMode { get; } = AccessMode.Normal;
}
