/*
 * Builds a form items factory bound to one CustomInstance, in either basic or extended form.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface IFormItemsFactoryCreator
	{
		IFormItemsFactory Create(CustomInstance instance);
		IFormItemsFactoryExtended CreateExtended(CustomInstance instance);
	}
}
