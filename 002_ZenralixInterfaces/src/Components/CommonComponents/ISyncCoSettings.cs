/*
 * Sync state for a list of coIds: last foreground and background sync times as longs, meta-archive
 * flags and a StartSynchronization integer.
 */
namespace Zenralix.Interfaces.Components.CommonComponents;

public interface ISyncCoSettings
{
   System.Collections.Generic.IList<int> CoIds { get; }

   long TimeOfLastSync { get; set; }

   long TimeOfLastBgSync { get; set; }

   bool IsMetaArchiveWasDownloaded { get; set; }

   bool SaveCompressedMetaArchive { get; set; }

   bool SyncCoMetaArchive { get; set; }

   bool CoMetaCache { get; set; }

   int StartSynchronization { get; set; }
}
