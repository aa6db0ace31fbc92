/*
 * Supplies the layout-specific settings of the generic standard resource model. It passes the DAO,
 * meta-info model and server time provider straight to the base, names the resource "Layouts", and
 * picks the layouts entry out of an object's hash list for the base model to read.
 */
using Zenralix.Implementations.Components.Custom.Resources.Standard.Models;
using Zenralix.Interfaces.Components.Custom.Layouts.Models;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Layouts.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.TimeProviders;

namespace Zenralix.Implementations.Components.Custom.Layouts.Standard.Models
{
    /// <summary>
    /// 	Модель разметки.
    /// </summary>
    public class CustomLayoutModelStandard : CustomResourceModelStandard<CustomLayout>, ICustomLayoutModel
    {
        private const string DefaultResourceName = "Layouts";

        /// <summary>
        /// 	Конструктор.
        /// </summary>
        /// <param name="dao">Реализация интерфейса ICustomLayoutDao</param>
        /// <param name="coInfoModel">Экземпляр реализующий IMetaInfoModel</param>
        /// <param name="serverTimeProvider">Экземпляр реализующий IServerTimeProviderReadOnly</param>
        public CustomLayoutModelStandard(ICustomLayoutDao dao, IMetaInfoModel coInfoModel, IServerTimeProviderReadOnly serverTimeProvider) : base(dao, coInfoModel, serverTimeProvider)
        {
        }

        protected override string ResourceName => DefaultResourceName;

        protected override string GetResourceHash(CustomObject.ListHash hashes)
        {
            // A null hash list and a null Layouts entry both yield an empty string, so the base
            // never receives null from this override.
            return hashes?.Layouts ?? string.Empty;
        }
    }
}
