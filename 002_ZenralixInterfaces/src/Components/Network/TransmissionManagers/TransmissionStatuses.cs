/*
 * Lists the transfer statuses, each with display text in its Description attribute.
 */
using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Network.TransmissionManagers;

/// <summary>
/// Defines statuses of data transmission
/// </summary>
public enum TransmissionStatuses : byte {
    /// <summary>
    /// Apart from Ok at 0, each value is a single bit: 1, 2, 4, 8, 16 and 32, then 128, which skips
    /// 64.
    /// </summary>
    [Description("Success")]
    Ok = 0,
    [Description("Fail")]
    Fail = 1,
    [Description("Net error")]
    NetError = 2,
    [Description("Not modified")]
    NotModified = 4,
    [Description("File not found")]
    FileNotFound = 8,
    [Description("Sending")]
    Sending = 16,
    [Description("Waiting")]
    Waiting = 32,
    [Description("Not defined")]
    NotDefined = 128
}
