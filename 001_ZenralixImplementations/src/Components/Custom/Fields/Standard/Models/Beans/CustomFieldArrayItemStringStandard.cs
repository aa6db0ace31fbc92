/*
 * The string-id counterpart of the integer array item: setters write the inherited name, id and
 * body members. Each one assigns directly, with no validation, so an empty or null id is kept as
 * is.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans
{
    [DataContract]
    public class CustomFieldArrayItemStringStandard : CustomFieldArrayItemString
    {
        public void SetName(string name)
        {
            Name = name;
        }

        public void SetId(string id)
        {
            _id = id;
        }

        public void SetBody(
            IList<CustomFieldArrayItemType<string>> body)
        {
            Body = body;
        }
    }
}
