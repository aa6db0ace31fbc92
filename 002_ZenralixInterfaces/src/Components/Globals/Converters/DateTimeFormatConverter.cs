using System;
using System.Globalization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;

namespace Zenralix.Interfaces.Components.Globals.Converters
    {
    /// <summary>
    /// Класс конвертера для JSON и даты и времени.
    /// </summary>
    public class DateTimeFormatConverter : JsonConverter
        {
        /// <summary>
        /// Маска даты для внешнего (по отношению к серверу) отображения.
        /// </summary>
        private string FullDateMaskForVisualValue { get; }


        #region Constructions

        /// <summary>
        /// Write-only converter for DateTime; the mask decides the written text, defaulting to
        /// minutes precision such as 2024-03-05 14:07.
        /// </summary>
        public DateTimeFormatConverter(string fullDateMaskForVisualValue = "yyyy-MM-dd HH:mm")
            {
            FullDateMaskForVisualValue = fullDateMaskForVisualValue;
            }

        /// <summary>
        /// Возможность конвертации.
        /// </summary>
        /// <param name="objectType">Тип.</param>
        /// <returns>Да, если это <see cref="DateTime"/>.</returns>
        public override bool CanConvert(Type objectType) => objectType == typeof(DateTime);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
            // Non-DateTime values are formatted as text and parsed with the ToDateTime extension
            // before output.
            var serverDt = value switch
                {
                DateTime dt     => dt,
                _               => $"{value}".ToDateTime()
                };
            // Local and Unspecified values are converted with ToUniversalTime, so an Unspecified
            // value is treated as local time before output.
            var defUtcDt = serverDt.Kind == DateTimeKind.Utc ? serverDt : serverDt.ToUniversalTime();

                var text = defUtcDt.ToString(FullDateMaskForVisualValue, CultureInfo.InvariantCulture);
                // A date on its own is written bare, as callers take the text as the value and
                // parse it back with ToDateTime; inside an object or array it is written as a
                // quoted JSON string so the output stays valid JSON.
                if (writer.WriteState == WriteState.Start)
                    writer.WriteRawValue(text);
                else
                    writer.WriteValue(text);
            }
        #endregion Constructions

        /// <summary>
        /// Возможность чтения.
        /// </summary>
        public override bool CanRead => false;

        /// <summary>
        /// CanRead is false, so the serializer never calls this; reading DateTime uses its own
        /// default handling.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
            throw new NotSupportedException();
            }
        }
    }
