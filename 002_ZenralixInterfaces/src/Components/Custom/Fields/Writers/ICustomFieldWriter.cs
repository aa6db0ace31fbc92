/*
 * Takes the custom fields for one custom object as a JSON string.
 */
namespace Zenralix.Interfaces.Components.Custom.Fields.Writers;

public interface ICustomFieldWriter {
	void SetCustomFields(int coId, string json);
}
