using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.InstanceViews.Models.Beans;

/// <summary>
/// Тип статуса захода человека на вью.
/// </summary>
public enum InstanceViewStatuses : byte
{
    /// <summary>
    /// человек еще не загружался
    /// </summary>
    [Description("Not Defined")] NotDefined = 0,

    /// <summary>
    /// Синхронный период
    /// </summary>
    [Description("In Sync")] InSync = 1,

    /// <summary>
    /// Синхронизированный период
    /// </summary>
    [Description("Synchronized")] Synchronized = 2,

    /// <summary>
    /// Another spelling of Synchronized: the view holds all its records or has just been updated.
    /// </summary>
    [Description("Synchronized")] HaveAllInstanceOrUpdated = Synchronized
}
