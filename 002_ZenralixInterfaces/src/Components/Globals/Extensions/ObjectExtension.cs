using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Converters;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    /// <summary>
    /// Turns any object into JSON text, with reference loops skipped and shared converters applied
    /// for doubles, dates and serializable types.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class ObjectExtension
    {
        public static string Stringify(this object arg)
        {
            // Null and the empty string both give an empty string rather than JSON "null" or a
            // quoted "".
            if (arg == null || arg.Equals(""))
            {
                return string.Empty;
            }

            // Strings come back as they are, without JSON quotes.
            if (arg is string)
            {
                return (string)arg;
            }

            var serializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None,
                Converters =
                {
                    new DoubleFormatConverter(),
                    new DateTimeFormatConverter("yyyy-MM-dd HH:mm"),
                    new JsonSerializableConverter()
                }
            };
            return JsonConvert.SerializeObject(arg, serializerSettings);
        }
    }
}
