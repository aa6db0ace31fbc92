/*
 * Wraps the "integer" entry of the variable types; Integer stays null when that entry is absent.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.ApplicationSettings.Models.Beans;

[DataContract]
public class VariableTypes
{
    [DataMember(Name = "integer")]
    public VariableIntegerType Integer { get; set; }
}
