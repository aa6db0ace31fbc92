using System;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Network.NetworkNoConcatPkg.Parser
{
    /// <summary>
    /// Every reply type is read by the general parser; types with their own parser build it
    /// themselves.
    /// </summary>
    public class ParserFactory : IParserFactory
    {
        public IParser Build()
        {
            return new ParserGeneral();
        }

        public IParser Build(Type type)
        {
            return new ParserGeneral();
        }
    }
}
