namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans;

/// <summary>
/// Text case change an appearance rule applies; zero means none.
/// </summary>
public enum AppearanceRuleTransformation: int
{
   [System.ComponentModel.Description("none")] None = 0,

   [System.ComponentModel.Description("lowercase")]
   Lowercase = 1,

   [System.ComponentModel.Description("uppercase")]
   Uppercase = 2,

   /// <summary>
   /// Another version's spelling of None: the rule leaves the text case as it is.
   /// </summary>
   [System.ComponentModel.Description("none")] Unchanged = None,
}
