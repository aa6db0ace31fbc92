// ReSharper disable InconsistentNaming
namespace Zenralix.Interfaces.Components.CommonComponents.Beans
{
  /// <summary>
  /// Pairs a CoId with a ViewId; the private setters fix both once the constructor has set them.
  /// </summary>
  public struct DataCachingIds
  {
    public int CoId { get; private set; }
    public int ViewId { get; private set; }

    public DataCachingIds(int coId, int viewId)
    {
      CoId = coId;
      ViewId = viewId;
    }
  }
}
