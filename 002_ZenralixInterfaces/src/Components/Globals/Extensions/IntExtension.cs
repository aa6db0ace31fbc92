using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class IntExtension
    {
        /// <summary>
        /// A new one-item list, for calls that take a list of ids: ciId.ToList().
        /// </summary>
        public static List<int> ToList(this int value)
        {
            return new List<int> { value };
        }
    }
}
