using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Interfaces.Components.Network.TransmissionManagers;

/// <summary>
/// Manager for uploading files.
/// </summary>
public interface IFileTransmissionManager
{
    /// <summary>
    /// Raised when the access status of any queued file changes.
    /// </summary>
    event EventHandler<StatusesResourceItemAccessEventArgs>? ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// Time interval of check file upload tasks
    /// </summary>
    int UpdateTime { get; set; }
    /// <summary>
    /// Number of files simultaneously transmitted by the network
    /// </summary>
    int SimultaneouslySendCount { get; set; }
    /// <summary>
    /// List of transmitted and pending transmission files.
    /// </summary>
    IList<IFileTransmission> FileTransmissions { get; }
    /// <summary>
    /// Creates an object of the IFileTransmission and add it to the SentItemList list.
    /// </summary>
    /// <param name="fileName">File name.</param>
    /// <param name="info">File Description</param>
    /// <param name="type">Resource Type</param>
    /// <param name="parentId">Id of parent resource.</param>
    /// <returns>1 - file successfully added to list, 0 - file does not exist, -1 - transmitted file already contains in the list, -2 - error of adding.</returns>
    int SendFile(string fileName, string info = "", string? type = null, int parentId = 0);
    /// <summary>
    /// Stops all file transfers and removes them from the queue.
    /// </summary>
    void Clear();
    /// <summary>
    /// Save the state of the uploaded files.
    /// </summary>
    void SaveState();
    /// <summary>
    /// Restore the manager's state to the state: file transfer disabled and all files paused. 
    /// </summary>
    void RestoreState();

    #region Methods for download files

    /// <summary>
    /// Downloads remote file to the local storage.
    /// </summary>
    /// <param name="remoteUri">The path of the remote file</param>
    void DownloadFile(string remoteUri);
    /// <summary>
    /// Downloads remote file to the local storage.
    /// </summary>
    /// <param name="remoteUri">The path of the remote file</param>
    /// <param name="destinationFileName">The destination for the file</param>
    void DownloadFile(string remoteUri, string destinationFileName);
    /// <summary>
    /// Asynchronously downloads remote file to the local storage with ability to restart downloading after some time.
    /// </summary>
    /// <param name="uriStr">The path of the remote file</param>
    /// <param name="OnDownloadFileCompleted">The action that performs when downloading completed</param>
    /// <param name="OnDownloadProgressChanged">The action that performs when progress changed</param>
    /// <param name="tryRestarting">The maximum number of trying restart downloading with using the same token</param>
    /// <param name="timeMs">The timeout in ms before using the same token to restarting downloading. First call will be without timeout</param>
    void DownloadFileAsync(string uriStr, Action<bool, string> OnDownloadFileCompleted, Action<int, string> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0);
    /// <summary>
    /// Asynchronously downloads remote file to the local storage with ability to restart downloading after some time.
    /// </summary>
    /// <param name="uriStr">The path of the remote file</param>
    /// <param name="destinationFileName">The destination for the file</param>
    /// <param name="OnDownloadFileCompleted">The action that performs when downloading completed</param>
    /// <param name="OnDownloadProgressChanged">The action that performs when progress changed</param>
    /// <param name="tryRestarting">The maximum number of trying restart downloading with using the same token</param>
    /// <param name="timeMs">The timeout in ms before using the same token to restarting downloading. First call will be without timeout</param>
    void DownloadFileAsync(string uriStr, string destinationFileName, Action<bool, string> OnDownloadFileCompleted, Action<int, string> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0);
    /// <summary>
    /// Asynchronously downloads remote file to the local storage with ability to restart downloading after some time.
    /// </summary>
    /// <param name="uriStr">The path of the remote file</param>
    /// <param name="OnDownloadFileCompleted">The action that performs when downloading completed</param>
    /// <param name="OnDownloadProgressChanged">The action that performs when progress changed</param>
    /// <param name="tryRestarting">The maximum number of trying restart downloading with using the same token</param>
    /// <param name="timeMs">The timeout in ms before using the same token to restarting downloading. First call will be without timeout</param>
    void DownloadFileAsync(string uriStr, Action<bool> OnDownloadFileCompleted, Action<int> OnDownloadProgressChanged, int tryRestarting = 0, int timeMs = 0);
    /// <summary>
    /// Asynchronously downloads remote file to the local storage.
    /// </summary>
    /// <param name="uriStr">The path of the remote file</param>
    /// <param name="destinationFileName">The destination for the file</param>
    /// <param name="OnDownloadFileCompleted">The action that performs when downloading completed</param>
    void DownloadFileAsync(string uriStr, string destinationFileName, Action<bool> OnDownloadFileCompleted);

    /// <summary>
    /// Downloads the file and returns the file size
    /// </summary>
    /// <param name="fullPath">File name</param>
    long GetFileSize(string fullPath);

    #endregion
}
