/*
 * Chooses the template for each form item by type: items implementing IRelatedItemViewModel get
 * RelatedTemplate, and all other items get FieldTemplate.
 */
using Streamline.Presentation.UI.ViewModels.COForm;
namespace Streamline.Presentation.UI.Views.DataTemplates.COFormFields;
public class COFormFieldTemplateSelector : DataTemplateSelector
{
	public DataTemplate? FieldTemplate { get; set; }
	public DataTemplate? RelatedTemplate { get; set; }
	protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
	{

		// A null item fails this check, so it falls through to FieldTemplate.
		if (item is IRelatedItemViewModel)
		{
			return RelatedTemplate!;
		}

		return FieldTemplate!;
	}
}
