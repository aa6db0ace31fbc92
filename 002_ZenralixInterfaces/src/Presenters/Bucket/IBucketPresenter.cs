/*
 * Builds the bucket's table rows and exposes the message for an empty bucket.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.Bucket
{
    public interface IBucketPresenter
    {
        IList<IBucketTableItem> PrepareEventViewData();
        string EmptyBucketMessage { get; }
    }
}
