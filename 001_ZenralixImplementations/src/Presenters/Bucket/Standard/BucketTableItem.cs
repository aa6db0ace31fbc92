/*
 * A plain row model holding display strings for one bucket event, filled by BucketPresenter.
 */
using Zenralix.Interfaces.Presenters.Bucket;

namespace Zenralix.Implementations.Presenters.Bucket.Standard
{
    public class BucketTableItem : IBucketTableItem
    {
        public BucketTableItem()
        {
        }

        /// <summary>
        /// The heading is set here, and the other fields are assigned afterwards.
        /// </summary>
        public BucketTableItem(string heading)
        {
            this.Heading = heading;
        }

        public string Heading { get; set; }
        public bool IsPartial { get; set; }
        public string SiteName { get; set; }
        public string EndDate { get; set; }
        public string EndTime { get; set; }
        public string ImageName { get; set; }
    }
} 
