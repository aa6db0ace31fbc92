/*
 * Holds the tab bar configuration as one JSON string that can be read and written.
 */
namespace Zenralix.Interfaces.Components.CommonComponents;

public interface ITabBarSettings
{
   string TabBarJson { get; set; }
}
