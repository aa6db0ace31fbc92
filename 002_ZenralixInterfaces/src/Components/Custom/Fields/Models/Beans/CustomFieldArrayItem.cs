/*
 * Serializable array items for a custom field, each with a display name from "name" and a typed
 * value from "value" that may hold nested child items under "body". The generic type turns its
 * value into the string Id that the base class declares, with closed forms for int and string
 * values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans
{
    [DataContract]
    public class CustomFieldArrayItem
    {
        public virtual string Id { get; protected set; } = null!;

        [DataMember(Name = "name")]
        public string Name { get; protected set; } = null!;
    }

    [DataContract]
    public class CustomFieldArrayItemInteger : CustomFieldArrayItemType<int>
    {
    }

    [DataContract]
    public class CustomFieldArrayItemString : CustomFieldArrayItemType<string>
    {
    }

    [DataContract]
    public class CustomFieldArrayItemType<T> : CustomFieldArrayItem
    {
        /// <summary>
        /// An integer item whose value is 7 reports Id "7".
        /// </summary>
        public override string Id => this._id!.ToString()!;

        [DataMember(Name = "value")]
        public T _id { get; protected set; } = default!;

        [DataMember(Name = "body")]
        public IList<CustomFieldArrayItemType<T>>? Body { get; protected set; } = null!;
    }
}
