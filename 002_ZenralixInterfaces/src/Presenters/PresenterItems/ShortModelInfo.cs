/*
 * Immutable pair of a name and an object id, set by the constructor.
 */
namespace Zenralix.Interfaces.Presenters.PresenterItems;


public class ShortModelInfo
{
    public ShortModelInfo(string name, int coId)
    {
        Name = name;
        CoId = coId;
    }

    public string Name { get; }
    public int CoId { get; }
}
