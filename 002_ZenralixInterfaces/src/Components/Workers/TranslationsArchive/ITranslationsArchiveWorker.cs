/*
 * Starts the translations archive download. It reports integer progress through
 * DownloadProgressChangedEvent and state changes through StateChangedEvent.
 */
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using System;

namespace Zenralix.Interfaces.Components.Workers.TranslationsArchive
{
    public interface ITranslationsArchiveWorker
    {
        event EventHandler<IntEventArgs> DownloadProgressChangedEvent;
        event EventHandler<StateEventArgs> StateChangedEvent;

        void StartDownload();
    }
}
