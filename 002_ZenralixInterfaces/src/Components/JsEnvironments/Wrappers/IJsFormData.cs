using System.Collections.Generic;
using Zenralix.Interfaces.Components.Globals.Wrappers;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// The open form as scripts see it: its sections, and whether attachments were changed.
	/// </summary>
	public interface IJsFormData
	{
		IList<IJsFormSection> Sections { get; }
		/// <summary>
		/// Shared with the form, so a later change is seen without setting the form again; may be
		/// null.
		/// </summary>
		StructWrapper<bool> IsAttachmentChanged { get; }
	}
}
