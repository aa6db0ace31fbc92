using System;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Globals.Converters
    {
    /// <summary>
    /// Класс конвертера для JSON и с плавающей точкой.
    /// </summary>
    public class DoubleFormatConverter : JsonConverter
        {
        public override bool CanConvert(Type objectType) => objectType == typeof(double) || objectType == typeof(double?);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
            var d = $"{value}".ToDouble();
            // A whole number is written as a JSON integer, e.g. 5.0 becomes 5 while 5.25 stays
            // 5.25.
            if(Math.Abs(d % 1) <  double.Epsilon)
                try
                {
                // Convert.ToInt64 on the original value is tried first; if that throws, for
                // example on out-of-range input, the parsed double is written as is instead.
                writer.WriteValue(Convert.ToInt64(value));
                }
            catch
                {
                writer.WriteValue(d);
                }
            else
                writer.WriteValue(d);
            }
        /// <summary>
        /// Возможность чтения.
        /// </summary>
        public override bool CanRead => false;

        /// <summary>
        /// CanRead is false, so deserialization of double never reaches this method.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
            throw new NotSupportedException();
            }
        }
    }
