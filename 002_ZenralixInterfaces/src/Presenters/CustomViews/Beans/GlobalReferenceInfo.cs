/*
 * Settable implementation of ICustomFieldReferenceData holding a reference's name, target object
 * and view ids, display format and qualifier, with no validation.
 */
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Presenters.CustomViews.Beans
{
	public class GlobalReferenceInfo : ICustomFieldReferenceData
	{

		#region Accessors

		public string Name { get; set; }

		public int ReferenceCoId { get; set; }

		public int ReferenceViewId { get; set; }

		public string DisplayFormat { get; set; }

		public string Qualifier { get; set; }
		
		#endregion

	}
}
