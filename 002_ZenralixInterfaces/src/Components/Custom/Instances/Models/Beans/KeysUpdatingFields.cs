using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Beans
{
	/// <summary>
	/// Aliases of preset fields that are refilled whenever preset fields are set, even when they
	/// already hold a value; other preset fields are filled only while empty.
	/// </summary>
	public static class KeysUpdatingFields
	{
		private static readonly HashSet<string> Keys = new(StringComparer.Ordinal)
		{
			Consts.UpdatedAtAlias,
			Consts.UpdatedByAlias
		};

		public static bool Contains(string alias) => alias != null && Keys.Contains(alias);
	}
}
