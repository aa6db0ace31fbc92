/*
 * Stores keyed values that scripts can write and read back later.
 */
using System.Collections.Generic;
using System.Dynamic;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

public class JsContent
{
    private readonly Dictionary<string, object> _content = new();

    /// <summary>
    /// Adding an existing key replaces its value. An `ExpandoObject` is stored as a dictionary
    /// copy, but nested objects inside it are not copied.
    /// </summary>
    public void add(string key, object value)
    {
        if (_content.ContainsKey(key))
        {
            _content.Remove(key);
        }

        if (value is ExpandoObject expando)
        {
            _content.Add(key, new Dictionary<string, object>(expando));
        }
        else
        {
            _content.Add(key, value);
        }
    }

    public object get(string key)
    {
        // A missing key returns null.
        _content.TryGetValue(key, out var value);
        return value;
    }
}
