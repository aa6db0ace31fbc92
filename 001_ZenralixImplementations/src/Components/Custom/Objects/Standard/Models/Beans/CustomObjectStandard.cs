/*
 * Turns a stored CustomObjectDto row back into a CustomObject. It copies the plain columns into
 * the inherited fields and parses the two JSON text columns, Hashes and Status, back into objects.
 * It is the read-side counterpart of CustomObjectDto.Update, which writes those two columns with
 * JsonConvert.SerializeObject.
 */
using System.Runtime.Serialization;
using Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Dao;
using Zenralix.Interfaces.Components.Custom.Objects.Models.Beans;
using Newtonsoft.Json;

namespace Zenralix.Implementations.Components.Custom.Objects.Standard.Models.Beans
{
    [DataContract]
    public class CustomObjectStandard : CustomObject
    {
        public CustomObjectStatuses Status
        {
            get => _status;
            set => _status = value;
        }
        
        public CustomObjectStandard()
        {
        }

        public CustomObjectStandard(CustomObjectDto dto)
        {
            _id = dto.Id;
            _alias = dto.Alias;
            _hash = dto.Hash;
            _hashes = JsonConvert.DeserializeObject<ListHash>(dto.Hashes);
            _image = dto.IconURL;
            _jsVisibilityRule = dto.JsVisibilityRule;
            _accessScript = dto.AccessScript;
            _name = dto.Name;
            _order = dto.Order;
            _plural = dto.Plural;
            _singular = dto.Singular;
            _system = dto.System;
            // Status can also be rewritten on its own by the DAO's UpdateStatus, which serializes
            // it the same way, so this parse reads either write path.
            _status = JsonConvert.DeserializeObject<CustomObjectStatuses>(dto.Status);
        }
    }
}
