/*
 * Turns a custom field into the reference descriptors a presenter uses, switching on FieldType and
 * copying the referenced CoId, view id, display format and qualifier.
 */
using System.Collections.Generic;
using System.Linq;
using Zenralix.Interfaces.Components.Custom.Fields.Models.Beans;
using Zenralix.Interfaces.Presenters.PresenterItems;

namespace Zenralix.Interfaces.Presenters.Extensions;

public static class CustomFieldExtension
{
	public static IList<ReferenceItemData> BuildPresenterReferences(this ICustomField field)
	{
		switch (field.FieldType)
		{
			case CustomFieldType.Reference:
				return new List<ReferenceItemData>
				{
					new()
					{
						// If FieldType says Reference but the field does not implement
						// ICustomFieldReference, each cast yields null, so the single entry gets 0
						// ids and empty strings.
						CoId = (field as ICustomFieldReference)?.ReferenceCoId ?? 0,
						ViewId = (field as ICustomFieldReference)?.ReferenceViewId ?? 0,
						DisplayFormat = (field as ICustomFieldReference)?.DisplayFormat ?? string.Empty,
						Qualifier = (field as ICustomFieldReference)?.Qualifier ?? string.Empty
					}
				};
			case CustomFieldType.ReferenceToList:
				return new List<ReferenceItemData>
				{
					new()
					{
						CoId = (field as ICustomFieldReferenceToList)?.ReferenceCoId ?? 0,
						ViewId = (field as ICustomFieldReferenceToList)?.ReferenceViewId ?? 0,
						DisplayFormat = (field as ICustomFieldReferenceToList)?.DisplayFormat ?? string.Empty,
						Qualifier = (field as ICustomFieldReferenceToList)?.Qualifier ?? string.Empty
					}
				};
			case CustomFieldType.GlobalReference:
				// Unlike the other branches, this one returns null rather than an empty list when
				// the field is not a global reference or has no References, so callers must handle
				// null.
				return field is not ICustomFieldGlobalReference gr 
				       || gr.References == null
					? null
					: gr.References
						.Select(x => new ReferenceItemData
						{
							CoId = x.ReferenceCoId, 
							ViewId = x.ReferenceViewId, 
							DisplayFormat = x.DisplayFormat,
							Qualifier = x.Qualifier
						})
						.ToList();
			default:
				// Any other field type yields an empty, non-null list.
				return new List<ReferenceItemData>();
		}
	}
}
