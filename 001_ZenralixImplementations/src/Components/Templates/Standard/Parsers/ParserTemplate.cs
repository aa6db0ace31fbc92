/*
 * Builds a TemplateStandard from a JSON object. It reads the id, hash and type keys directly and
 * hands the objects array to ParserUtils.JsonToFlex to build the content tree. Any failure is
 * logged and rethrown to the caller.
 */
using System;
using System.Text;

using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Interfaces.Components.Beans.FlexObjects;
using Zenralix.Interfaces.Components.Network.Parser;
using Newtonsoft.Json.Linq;

namespace Zenralix.Implementations.Components.Templates.Standard.Parsers
{
    /// <summary>
    /// Парсер для получения шаблона
    /// </summary>
    public class ParserTemplate : IParser
    {
        private static readonly Interfaces.Components.Logger.IAppLogger Logger = Interfaces.Components.Logger.LoggerFactoryWrapper.GetLogger<ParserTemplate>();

        /// <summary>
        /// Парсинг набора данных в шаблон
        /// </summary>
        /// <typeparam name="T">Ожидаемый тип</typeparam>
        /// <param name="jsonByteArray"></param>
        /// <returns>Ожидаемый тип или NULL</returns>
        public T Pars<T>(byte[] jsonByteArray) where T : class, new()
        {
            string jsonString = Encoding.UTF8.GetString(jsonByteArray);

            try
            {
                // T is constructed first. If T is not TemplateStandard, the null-conditional
                // setters are skipped and the method returns null, although the objects array is
                // still parsed.
                T model = new T();

                JToken jsonObject = JObject.Parse(jsonString);
                TemplateStandard template = model as TemplateStandard;

                // id must be present and convertible to int, while a missing hash or type becomes
                // a null string.
                template?.SetId((int)jsonObject.SelectToken("id"));
                template?.SetHash((string)jsonObject.SelectToken("hash"));
                template?.SetType((string)jsonObject.SelectToken("type"));
                // The cast needs objects to be an array; a missing key gives null, and
                // JsonToFlex's loop then throws.
                var content = ParserUtils.JsonToFlex((JArray)jsonObject.SelectToken("objects"));
                template?.SetContent(content);

                return template as T;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                throw e;
            }
        }
    }
}
