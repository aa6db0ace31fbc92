using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    /// <summary>
    /// The attributes of a model (custom object) that scripts read through
    /// ctx.instance.getModelAttributes(); the names are those of the server's object definition.
    /// </summary>
    public class JsModelAttributeWrapper
    {
        public JsModelAttributeWrapper(CustomObject customObject)
        {
            id = customObject.Id;
            alias = customObject.Alias;
            name = customObject.Name;
            singular = customObject.Singular;
            plural = customObject.Plural;
            order = customObject.Order;
        }

        public int id { get; }

        public string alias { get; }

        public string name { get; }

        public string singular { get; }

        public string plural { get; }

        public int order { get; }
    }
}
