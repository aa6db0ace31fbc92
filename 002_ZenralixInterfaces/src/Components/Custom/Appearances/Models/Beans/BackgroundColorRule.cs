/*
 * Background-color rule with no members of its own beyond those it inherits from MarkRule.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.Custom.Appearances.Models.Beans
{
	[DataContract]
	public class BackgroundColorRule : MarkRule
	{
	}
}
