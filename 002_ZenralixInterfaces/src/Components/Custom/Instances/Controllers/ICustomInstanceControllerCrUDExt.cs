using Zenralix.Interfaces.Components.BaseComponents.BaseControllers;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers;

/// <summary>
/// Интерфейс для контроллера коллекций с расширенным функционалом создания инстансов в 
/// локальной бд.
/// </summary>
public interface ICustomInstanceControllerCrUDExt : ICustomInstanceController, IControllerEventHandler
{
    /// <summary>
    /// Метод синхронного создания инстанса в локальной бд
    /// </summary>
    /// <param name="json">Строка в формате json, содержащая e объект Instance</param>
    void CreateOrUpdate(string json);
}
