using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.Logger;

namespace Zenralix.Interfaces.Components.Beans.FlexObjects;

// Не является контейнером
// Содержит элемент и данные по нему, например имя и расширенный атрибут
[DataContract]
public class FlexAttribute
{
    /// <summary>
    /// These keys must match the names FlexAttributeConverter reads: "name" and "v".
    /// </summary>
    public const string KeyName = "name";
    public const string KeyValue = "v";
    
    [DataMember(Name = KeyName)]
    private string _name;   // Имя
    [DataMember(Name = KeyValue)]
    private object _value;

    public virtual string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    public virtual object Value
    {
        get { return _value; }
        set { _value = value; }
    }
}
