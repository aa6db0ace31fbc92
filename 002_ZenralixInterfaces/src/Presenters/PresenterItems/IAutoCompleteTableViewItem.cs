/*
 * Read-only autocomplete row: a main string, an extra string and its index.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems
{
    public interface IAutoCompleteTableViewItem
    {
        string Str { get; }
        string AdditionalStr { get; }
        int Index { get; }
    }
}
