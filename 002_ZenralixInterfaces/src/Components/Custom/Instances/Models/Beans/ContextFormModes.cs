using System.ComponentModel;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	/// <summary>
	/// Form mode handed to scripts as ctx.form_mode; the Description strings are the values scripts
	/// see. EDIT is the ordinary form, the same value the script context starts with.
	/// </summary>
	public enum ContextFormModes
	{
		[Description("form")]
		EDIT = 0,

		/// <summary>
		/// The form is shown for its actions only, as with FormModes.ActionsOnly.
		/// </summary>
		[Description("actions_only")]
		OnlyPortalActions = 1
	}
}
