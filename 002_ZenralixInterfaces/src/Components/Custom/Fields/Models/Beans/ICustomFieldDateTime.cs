/*
 * A date-time field with a date-only flag under the key only_date.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

public interface ICustomFieldDateTime: ICustomField
{
   [DataMember(Name = "only_date")]
   bool OnlyDate { get; }
}
