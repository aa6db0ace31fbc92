using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// One field of a record as scripts see it: its value and visible value, and its state (visible,
	/// enabled, required) together with the scripts that decide that state. Lower-case names are the
	/// names scripts use.
	/// </summary>
	public interface IJsFieldData
	{
		int id { get; }
		string alias { get; }
		string name { get; set; }
		CustomFieldType type { get; }
		/// <summary>
		/// Type-specific detail; its kind depends on the field type.
		/// </summary>
		object subType { get; }
		/// <summary>
		/// Model and record the field belongs to.
		/// </summary>
		int coId { get; set; }
		int ciId { get; set; }

		object value { get; set; }
		/// <summary>
		/// The value as shown to the user, e.g. the name behind a reference id.
		/// </summary>
		object visibleValue { get; set; }

		bool isVisible { get; set; }
		string visibleScript { get; set; }
		bool isEnabled { get; set; }
		string enabledScript { get; set; }
		bool isRequired { get; set; }
		string requiredScript { get; set; }

		IOptionItemWrapper[] options { get; }
		/// <summary>
		/// The field's options as a JSON string.
		/// </summary>
		string fieldOptions { get; set; }
		bool multiselect { get; }

		/// <summary>
		/// Names of the attached files.
		/// </summary>
		string[] attachments { get; }
		bool isAttachmentEnabled { get; set; }
		bool isAttachmentChanged { get; }
		bool isCommentEnabled { get; set; }
	}
}
