/*
 * Lists ids for a coId, removes all entries under a parent coId, and adds parent-to-refCoId links
 * tagged with syncViewId.
 */
namespace Zenralix.Interfaces.Components.Custom.InstanceReferenceViews.Resources;

/// <summary>
/// Ресурс-контроллер для создания вью-ссылки.
/// </summary>
public interface ICustomInstanceReferenceViewResource
{
    public IList<int> GetList(int coId);


    public void RemoveAllForParent(int coId);


    public void Add(int parentCoId, int refCoId, int syncViewId);
}
