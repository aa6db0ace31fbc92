/*
 * Saves and reads named string flags for the instance model.
 */
namespace Zenralix.Interfaces.Components.Custom.Instances.Models;

public interface ICustomInstanceModelFlags
{
    public void SaveFlag(string flagName, string flagValue);
    public string GetFlag(string flagName);
}
