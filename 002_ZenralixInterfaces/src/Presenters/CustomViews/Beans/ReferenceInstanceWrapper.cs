/*
 * Read-only view over a CustomReferenceInstance paired with a query-match flag from the caller.
 * Each property falls back to a default when the wrapped instance is null.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;
using System.Collections.Generic;

namespace Zenralix.Interfaces.Presenters.CustomViews.Beans
{
	public class ReferenceInstanceWrapper
	{
		#region Accessors

		private CustomReferenceInstance _refInstance;
		private bool _suitQuery;
		#endregion

		#region Constructors

		public ReferenceInstanceWrapper(CustomReferenceInstance refInstance, bool suitQuery)
		{
			_refInstance = refInstance;
			_suitQuery = suitQuery;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns -1 when no instance was given.
		/// </summary>
		public int Id => _refInstance?.Id ?? -1;

		public string Name => _refInstance?.Name ?? string.Empty;

		/// <summary>
		/// Returns a new empty list on each read when the instance or its params are null.
		/// </summary>
		public IList<CustomDynamicParam> DynamicParams => _refInstance?.DynamicParams ?? new List<CustomDynamicParam>();

		public bool SuitQuery => _suitQuery;

		#endregion
	}
}
