using System;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;

namespace Zenralix.Interfaces.Components.Network.TransmissionManagers;

/// <summary>
/// Represents transmitted file.
/// </summary>
public interface IFileTransmission
{
    /// <summary>
    /// Raised when the access status of this file changes.
    /// </summary>
    event EventHandler<StatusesResourceItemAccessEventArgs>? ResourceItemAccessStatusChangeEvent;

    /// <summary>
    /// File name.
    /// </summary>
    string FileName { get; }
    /// <summary>
    /// Percent of successfully transmitted data from 0.0 to 100.0.
    /// </summary>
    double Progress { get; }
    /// <summary>
    /// Current information about transmission process.
    /// </summary>
    string Info { get; }
    /// <summary>
    /// Amount data of transmitted data in bytes.
    /// </summary>
    long Size { get; }
    /// <summary>
    /// Current status of file.
    /// </summary>
    TransmissionStatuses Status { get; }
    /// <summary>
    /// Message about an error that occurred while uploading the file.
    /// </summary>
    string ErrorMessage { get; }
    /// <summary>
    /// Unique id of file in the transmission queue.
    /// </summary>
    int Id { get; }
    /// <summary>
    /// Parent resource id.
    /// </summary>
    int ParentId { get; }
    /// <summary>
    /// Resource type.
    /// </summary>
    string Type { get; }
}
