namespace Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

/// <summary>
/// A field whose value is numbered automatically; it adds nothing to the common field members.
/// </summary>
public interface ICustomFieldAutonumber : ICustomField, ICustomFieldSubject, ICustomFieldBase {
}
