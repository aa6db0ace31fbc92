/*
 * Base field contract that holds only the integer id, under the key id.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldBase
{
   [DataMember(Name = "id")] int Id { get; }
}
