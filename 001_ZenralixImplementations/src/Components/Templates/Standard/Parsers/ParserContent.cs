using System;
using System.Text;

using Zenralix.Implementations.Components.Templates.Standard.Models;
using Zenralix.Interfaces.Components.Network.Parser;

namespace Zenralix.Implementations.Components.Templates.Standard.Parsers
{
    /// <summary>
    /// Парсер для получения коллекции объектов из контента
    /// </summary>
    public class ParserContent : IParser
    {
        private static readonly Interfaces.Components.Logger.IAppLogger Logger = Interfaces.Components.Logger.LoggerFactoryWrapper.GetLogger<ParserContent>();

        /// <summary>
        /// Парсинг набора данных 
        /// </summary>
        /// <typeparam name="T">Ожидаемый тип</typeparam>
        /// <param name="jsonByteArray"></param>
        /// <returns>Ожидаемый тип или NULL</returns>
        public T Pars<T>(byte[] jsonByteArray) where T : class, new()
        {
            // The bytes are decoded as UTF-8 before parsing.
            string jsonString = Encoding.UTF8.GetString(jsonByteArray);

            try
            {
                // The content must be a JSON array. The result is a List of FlexBase, so any other
                // T yields null.
                return ParserUtils.JsonToFlex(Newtonsoft.Json.Linq.JArray.Parse(jsonString)) as T;
            }
            catch (Exception e)
            {
                Logger.Error(e.Message + " " + e.StackTrace, e);
                // Parse errors are logged and passed on to the caller.
                throw e;
            }
        }
    }
}
