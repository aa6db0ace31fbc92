/*
 * Creates IParser instances, either a default one or one chosen by a Type.
 */
using System;

namespace Zenralix.Interfaces.Components.Network.Parser;

public interface IParserFactory
{
    IParser Build();
    IParser Build(Type type);
}
