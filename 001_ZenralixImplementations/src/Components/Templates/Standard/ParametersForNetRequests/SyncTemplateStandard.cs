using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Templates.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.Templates.Standard.ParametersForNetRequests
{
    /// <summary>
    /// Обёртка для параметров, необходимых для запроса по синхронизации шаблонов
    /// </summary>
    public class SyncTemplateStandard : SyncTemplate
    {
    }
}
