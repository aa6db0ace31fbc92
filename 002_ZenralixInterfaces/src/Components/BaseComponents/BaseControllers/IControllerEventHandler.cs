using Zenralix.Interfaces.Components.Globals.CustomEventArgs;
using System;

namespace Zenralix.Interfaces.Components.BaseComponents.BaseControllers
{
    /// <summary>
    /// Lets a controller report access status for a whole resource and for single items.
    /// </summary>
    public interface IControllerEventHandler
    {
        event EventHandler<StatusesResourceAccessEventArgs> ResourceAccessStatusChangeEvent;

        event EventHandler<StatusesResourceItemAccessEventArgs> ResourceItemAccessStatusChangeEvent;
    }

    /// <summary>
    /// Lower value means higher priority, so 0 outranks 100.
    /// </summary>
    public enum ResourcePriority : byte
    {
        Hight = 0, //Любое обращение к данным ресурса (например онлайн запрос данных)
        BackGround = 100, //Фоновое обновление данных ресурса

        // Spellings used by older callers for a foreground (user-waiting) sync; 0 is already the
        // highest priority.
        High = Hight,
        Realtime = Hight
    }
}
