/*
 * Gives script code a logger whose trace, info, error and debug methods pass a message to the
 * application logger; warn goes to info, and http, verbose and silly go to debug. Each message is
 * turned into text first: null becomes "null", strings and booleans pass through, and anything
 * else becomes compact JSON. Every call returns an identifier: either the caller's message code
 * cut to at most 20 characters, or a number taken from the current clock. The IsSilent flag stops
 * the output but still returns that identifier.
 */
using System;
using System.Dynamic;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using Zenralix.Implementations.Components.JsEnvironments.Standard.Helpers;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers
{
    public class JsPlasticineLogWrapper
    {
        /// <summary>
        /// One static logger is shared by every instance of this wrapper, so all script log lines
        /// go to the same category.
        /// </summary>
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<JsPlasticineLogWrapper>();

        /// <summary>
        /// Longest message code that GenerateRequestId returns; longer codes are cut, not rejected.
        /// </summary>
        private const int MaxMsbCodeLength = 20;
        /// <summary>
        /// When true, every level method skips the logger call but still builds and returns an
        /// identifier, so callers see no difference in the return value.
        /// </summary>
        internal bool IsSilent { get; set; }

        public string trace(object message)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Trace(StringifyMessage(message));
            return GenerateRequestId();
        }

        public string trace(object message, string tag)
        {
            if (IsSilent) return GenerateRequestId();
            // A null tag is written as the literal text, e.g. tag null and message "x" log "null:
            // x".
            Logger.Trace((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId();
        }

        public string trace(object message, string tag, string msgCode)
        {
            // With a message code, the identifier returned is that code itself (cut if needed), so
            // a script can pass a known code and get it back; a null code falls back to the
            // clock-based number.
            if (IsSilent) return GenerateRequestId(msgCode);
            Logger.Trace((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId(msgCode);
        }

        /// <summary>
        /// Warnings are logged at Info level, not at a separate warning level.
        /// </summary>
        public string warn(object message)
        {
            return info(message);
        }

        public string warn(object message, string tag)
        {
            return info(message, tag);
        }

        public string warn(object message, string tag, string msgCode)
        {
            return info(message, tag, msgCode);
        }

        public string info(object message)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Info(StringifyMessage(message));
            return GenerateRequestId();
        }

        public string info(object message, string tag)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Info((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId();
        }

        public string info(object message, string tag, string msgCode)
        {
            if (IsSilent) return GenerateRequestId(msgCode);
            Logger.Info((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId(msgCode);
        }

        public string error(object message)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Error(StringifyMessage(message));
            return GenerateRequestId();
        }

        public string error(object message, string tag)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Error((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId();
        }

        public string error(object message, string tag, string msgCode)
        {
            if (IsSilent) return GenerateRequestId(msgCode);
            Logger.Error((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId(msgCode);
        }

        public string debug(object message)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Debug(StringifyMessage(message));
            return GenerateRequestId();
        }

        public string debug(object message, string tag)
        {
            if (IsSilent) return GenerateRequestId();
            Logger.Debug((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId();
        }

        public string debug(object message, string tag, string msgCode)
        {
            if (IsSilent) return GenerateRequestId(msgCode);
            Logger.Debug((tag ?? "null") + ": " + StringifyMessage(message));
            return GenerateRequestId(msgCode);
        }
                
        /// <summary>
        /// http, verbose and silly have no level of their own and are logged at Debug.
        /// </summary>
        public string http(object message)
        {
            return debug(message);
        }

        public string http(object message, string tag)
        {
            return debug(message, tag);
        }

        public string http(object message, string tag, string msgCode)
        {
            return debug(message, tag, msgCode);
        }

        public string verbose(object message)
        {
            return debug(message);
        }

        public string verbose(object message, string tag)
        {
            return debug(message, tag);
        }

        public string verbose(object message, string tag, string msgCode)
        {
            return debug(message, tag, msgCode);
        }

        public string silly(object message)
        {
            return debug(message);
        }

        public string silly(object message, string tag)
        {
            return debug(message, tag);
        }

        public string silly(object message, string tag, string msgCode)
        {
            return debug(message, tag, msgCode);
        }

        /// <summary>
        /// Booleans go through bool.ToString, so they print as "True" or "False", not as the JSON
        /// forms true and false.
        /// </summary>
        private static string StringifyMessage(object message)
        {
            if (message == null) return "null";
            if (message is string) return (string)message;
            if (message is bool) return ((bool)message).ToString();

            return Serialize(message);
        }

        private static string Serialize(object obj)
        {
            // Ignoring reference loops skips cyclic references instead of throwing.
            // Formatting.None keeps the output on one line. The converters control how doubles,
            // dates (given the "yyyy-MM-dd HH:mm" pattern) and script values are written.
            return JsonConvert.SerializeObject(obj, new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Formatting = Formatting.None,
                Converters =
                {
                    new Zenralix.Interfaces.Components.Globals.Converters.DoubleFormatConverter(),
                    new Zenralix.Interfaces.Components.Globals.Converters.DateTimeFormatConverter("yyyy-MM-dd HH:mm"),
                    new Zenralix.Interfaces.Components.Globals.Converters.JsonSerializableConverter(),
                    new JsValueConverter()
                }
            });
        }

        private static string GenerateRequestId(string msgCode = null)
        {
            // For example, a 25-character code returns its first 20 characters, and a code of
            // exactly 20 characters is returned unchanged.
            if (msgCode != null && msgCode.Length > MaxMsbCodeLength) msgCode = msgCode[..MaxMsbCodeLength];
            // The number is local-time ticks modulo 1,000,000,000, so it runs from 0 to 999999999
            // and repeats about every 100 seconds. Two calls within the same tick get the same
            // value.
            return msgCode ?? (DateTime.Now.Ticks % 1_000_000_000).ToString();
        }
    }
}
