/*
 * Read-only row data for the bucket table. The end date and end time are already strings, ready
 * for display.
 */
namespace Zenralix.Interfaces.Presenters.Bucket
{
    public interface IBucketTableItem
    {
        string Heading { get; }
        string SiteName { get; }
        string EndDate { get; }
        string EndTime { get; }
        bool IsPartial { get; }
        string ImageName { get; }
    }
}
