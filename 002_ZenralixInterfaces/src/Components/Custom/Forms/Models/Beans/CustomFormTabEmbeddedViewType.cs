using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Forms.Models.Beans;

/// <summary>
/// Description strings are the serialised names; keep them in step with the server values.
/// </summary>
public enum CustomFormTabEmbeddedViewType : byte {
	[Description("unknown")] Unknown = 0,
	[Description("current_model")] CurrentModel = 1,
	[Description("referenced_model")] ReferencedModel = 2,
	[Description("any_model")] AnyModel = 3,

	// Other spellings from callers of other versions (the form presenter accepts exactly these
	// three kinds of embedded view).
	[Description("current_model")] View = CurrentModel,
	[Description("referenced_model")] Reference = ReferencedModel,
	[Description("any_model")] RelatedView = AnyModel
}
