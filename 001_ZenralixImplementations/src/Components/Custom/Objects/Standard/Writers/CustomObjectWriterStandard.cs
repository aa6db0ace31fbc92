/*
 * Exposes only the write of a single custom object and passes it to
 * ICustomObjectModel.SetCustomObject. With CustomObjectModelStandard, that write becomes an upsert
 * by Id in the DAO.
 */
using Zenralix.Interfaces.Components.Custom.Objects.Models;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Objects.Writers;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Writers
{
    public class CustomObjectWriterStandard : ICustomObjectWriter
    {
        private readonly ICustomObjectModel _model;

        public CustomObjectWriterStandard(ICustomObjectModel model)
        {
            _model = model;
        }

        public void SetCustomObject(CustomObject customObject) => _model.SetCustomObject(customObject);
    }
}
