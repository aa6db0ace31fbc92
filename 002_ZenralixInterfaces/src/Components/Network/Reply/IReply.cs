using System;
using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using Zenralix.Interfaces.Components.Globals.States;
using Zenralix.Interfaces.Components.Globals.Statuses;

namespace Zenralix.Interfaces.Components.Network.Reply;

/// <summary>
/// Represents data of response.
/// </summary>
public interface IReply
{
    /// <summary>
    /// Indicates that all data of response was downloaded.
    /// </summary>
    event EventHandler<StatusesNetOperationEventArgs>? FinishedEvent;

    /// <summary>
    /// Reports upload progress as a double.
    /// </summary>
    event EventHandler<DoubleEventArgs>? UpdateUploadEvent;

    /// <summary>
    /// Fully qualified because this namespace is also named Reply.
    /// </summary>
    Globals.States.Reply State { get; }

    NetOperation Status { get; }

    /// <summary>
    /// Status code and ids are settable, while State, Status and ErrorMessage are read-only.
    /// </summary>
    int StatusCode { get; set; }

    string ErrorMessage { get; }

    int ResourceId { get; set; }

    int Id { get; set; }

    /// <summary>
    /// T must be a class with a parameterless constructor, matching IParser.Pars.
    /// </summary>
    T GetParsData<T>() where T : class, new();
    /// <summary>
    /// Returns the reply body as text without parsing.
    /// </summary>
    string GetRawData();
}
