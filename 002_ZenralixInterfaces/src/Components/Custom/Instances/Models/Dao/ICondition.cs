/*
 * A condition named by its Alias; ICustomInstanceDao.GetList takes a list of these.
 */
namespace Zenralix.Interfaces.Components.Custom.Instances.Models.Dao
{
    public interface ICondition
    {
        string Alias { get; set; }
    }
}
