namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// A field that holds a drawn signature; it adds nothing to the common field members.
/// </summary>
public interface ICustomFieldSignature : ICustomField, ICustomFieldSubject, ICustomFieldBase {
}
