/*
 * Pairs a numeric id with its text name, serialized under the keys "id" and "name".
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Beans.Ext;

public class ReferenceValue
{
    [DataMember(Name = KeyId)]
    public int id { get; set; } // числовое значение
    [DataMember(Name = KeyName)]
    public string name { get; set; } // текстовое значение

    public const string KeyId = "id";
    public const string KeyName = "name";
}
