/*
 * Form presenter that adds Associate for a coId, ciId and fieldId triple.
 */
namespace Zenralix.Interfaces.Presenters.CustomObjectForm
{
    public interface ICustomAssociationFormPresenter : ICustomObjectFormPresenter
    {
        void Associate(int coId, int ciId, int fieldId);
    }
}
