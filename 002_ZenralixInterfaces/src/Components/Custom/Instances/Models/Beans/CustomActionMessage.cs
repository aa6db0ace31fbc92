/*
 * Message returned by a custom action, made of an optional header, list lines and value.
 * GetContent joins these parts into one text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

[DataContract]
public class CustomActionMessage
{
    private const string KeyValue = "value";
    
    private const string KeyType = "type";
    
    private const string KeyList = "list";
    
    private const string KeyHeader = "header";

    [DataMember(Name = KeyValue)]
    public string Value { get; set; }
    [DataMember(Name = KeyType)]
    public string Type { get; set; }
    [DataMember(Name = KeyList)]
    public IList<string> List { get; set; }
    [DataMember(Name = KeyHeader)]
    public string Header { get; set; }

    /// <summary>
    /// Trims the joined text, so a message whose parts hold only whitespace counts as empty.
    /// </summary>
    public bool IsEmpty() => string.IsNullOrEmpty(GetContent().Trim());

    /// <summary>
    /// Each part that is present adds its own line: Header "H", List ["a","b"] and Value "v" give
    /// "H\na\nb\nv", and the value gets no trailing newline.
    /// </summary>
    public string GetContent()
    {
        string content = string.Empty;
        
        if (!string.IsNullOrEmpty(Header))
            content += Header + "\n";

        if (List?.Count > 0)
            content = List.Aggregate(content, (current, item) => current + item + "\n");

        if (!string.IsNullOrEmpty(Value))
            content += Value;

        return content;
    }
}
