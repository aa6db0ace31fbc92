/*
 * A static access point that forwards logger requests to a settable factory, so LoggerFactory must
 * be assigned before any GetLogger call.
 */
namespace Zenralix.Interfaces.Components.Logger;

public static class LoggerFactoryWrapper
{
    public static IAppLoggerFactory LoggerFactory { get; set; }
    
    public static IAppLogger GetLogger<T>()
    {
        return LoggerFactory.GetLogger<T>();
    }

    public static IAppLogger GetLogger(System.Type type)
    {
        return LoggerFactory.GetLogger(type);
    }
}
