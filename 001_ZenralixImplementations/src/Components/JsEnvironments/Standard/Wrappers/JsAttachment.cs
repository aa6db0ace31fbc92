using Jint;
using Jint.Native.Object;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

/// <Summary>
/// Class: JsAttachment
/// Description: Wrapper for attachment functionalities.
/// </Summary>
public class JsAttachment : ObjectInstance
{
    /// <summary>
    /// Carries no members of its own; it exposes only what the base ObjectInstance provides.
    /// </summary>
    public JsAttachment(Engine engine)
        : base(engine)
    {
    }

}
