/*
 * Starts the metadata archive download. It raises integer progress updates through
 * DownloadProgressChangedEvent and state changes through StateChangedEvent.
 */
namespace Zenralix.Interfaces.Components.Workers.MetadataArchiveWorkers
{
    using System;
    using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

    public interface IMetadataArchiveWorker
    {
        event EventHandler<IntEventArgs> DownloadProgressChangedEvent;
        event EventHandler<StateEventArgs> StateChangedEvent;

        void StartDownload();
    }
}
