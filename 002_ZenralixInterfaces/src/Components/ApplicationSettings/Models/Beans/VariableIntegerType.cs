/*
 * Describes the integer variable type as a type string and a "range" list of long values. Nothing
 * checks the list's length or order.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class VariableIntegerType
{
    [DataMember(Name = "type")]
    public string Type { get; set; }

    [DataMember(Name = "range")]
    public IList<long> Range { get; set; }
}
