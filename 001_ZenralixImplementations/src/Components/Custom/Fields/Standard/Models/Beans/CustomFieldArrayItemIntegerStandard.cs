/*
 * Fills an integer-id array item through setters, since the name, id and body members live on the
 * inherited base type. Each setter only assigns, with no checks, so null names or bodies are
 * stored as given.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Implementations.Components.Custom.Fields.Standard.Models.Beans
{
    [DataContract]
    public class CustomFieldArrayItemIntegerStandard : CustomFieldArrayItemInteger
    {
        public void SetName(string name)
        {
            Name = name;
        }

        public void SetId(int id)
        {
            _id = id;
        }

        public void SetBody(
            IList<CustomFieldArrayItemType<int>> body)
        {
            Body = body;
        }
    }
}
