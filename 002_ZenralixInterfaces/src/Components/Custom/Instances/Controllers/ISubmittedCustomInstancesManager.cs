/*
 * Holds one last submitted instance, which Mark sets, Get reads and Reset drops.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.Custom.Instances.Controllers;


public interface ISubmittedCustomInstancesManager
{
    public CustomInstance GetLastSubmittedInstance();
    public void MarkLastSubmittedInstance(CustomInstance instance);
    public void ResetSubmittedInstance();
}
