/*
 * Clears the cache synchronously, with nullable callbacks that show a spinner and then hide it
 * with a message.
 */
using System;

namespace Zenralix.Interfaces.Components.Services.ClearCache;

public interface IClearCacheService
{
    Action<string>? ShowSpinner { get; set; }
    Action<string>? HideSpinnerAndShowMessage { get; set; }
    void ClearCacheSync();
}
