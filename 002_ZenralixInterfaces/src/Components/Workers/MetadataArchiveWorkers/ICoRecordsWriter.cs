/*
 * Saves a list of custom object records under one coId.
 */
using System.Collections.Generic;

namespace Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers
{
    public interface ICoRecordsWriter
    {
        void Save(int coId, IList<CustomObjectRecord> records);
    }
}
