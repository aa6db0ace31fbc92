/*
 * Saves the form through two entry points, SaveForm and SaveFormSync.
 */
namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
	public interface ICustomObjectFormSaveOperation
	{
		void SaveForm();
		void SaveFormSync();
	}
}
