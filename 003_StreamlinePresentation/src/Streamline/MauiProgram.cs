using Zenralix.Interfaces.DependencyInjection;

namespace Streamline;

public static class MauiProgram
{
    public static IDependencyInjection Container { get; set; }
}
