/*
 * Holds a settable hash string for the global scripts configuration.
 */
namespace Zenralix.Interfaces.Components.Custom.GlobalScripts.Beans;

public interface IGlobalScriptsConfig {
	string Hash { get; set; }
}
