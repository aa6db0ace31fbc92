/*
 * Applies the options returned with a custom form action result by parsing a JSON object into
 * key/value pairs and dispatching each key to a handler. Only "removed_record" has an effect: it
 * deletes a record from the local instance store through the injected controller. Malformed JSON
 * is logged, not thrown.
 */
using Zenralix.Interfaces.Components.Custom.Instances.Controllers;
using Zenralix.Interfaces.Components.Logger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Zenralix.Implementations.Presenters.CustomObjectFormActions.Standard
{
    public class ActionResultOptionsHandler : IActionResultOptionsHandler
    {
        private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<ActionResultOptionsHandler>();

        private readonly ICustomInstanceController _instanceController;

        public ActionResultOptionsHandler(
            ICustomInstanceController instanceController)
        {
            _instanceController = instanceController;
        }

        public void Handle(
            string optionsJson)
        {
            try
            {
                // A null input becomes an empty string, which deserializes to null, so the
                // fallback empty dictionary makes the call do nothing.
                var options = JsonConvert.DeserializeObject<Dictionary<string, object>>(
                    optionsJson ?? string.Empty) ?? new Dictionary<string, object>();

                HandleOptions(options);
            }
            catch (JsonException jx)
            {
                Logger.Error($"Parse action result options error: {jx.Message} {jx.StackTrace}", jx);
            }
        }

        private void HandleOptions(
            IDictionary<string, object> options)
        {
            foreach (var option in options)
            {
                HandleOption(option.Key, option.Value);
            }
        }

        private void HandleOption(
            string key,
            object value)
        {
            // Each key is handled on its own, so an unknown key is logged and the loop moves on to
            // the next.
            switch (key)
            {
                case "removed_record":
                    HandleRemovedRecord(value);
                    break;
                default:
                    Logger.Error($"Undefined action result option key: {key}");
                    break;
            }
        }

        private void HandleRemovedRecord(
            object value)
        {
            // Nested objects arrive as JObject when deserialized to object, and other value shapes
            // are ignored; {"modelAlias": 3, "recordId": 42} deletes record 42 of model 3.
            if (value is JObject jobject)
            {
                var modelAlias = jobject["modelAlias"].Value<int>();
                var recordId = jobject["recordId"].Value<int>();

                _instanceController.DeleteInstanceLocally(modelAlias, recordId);
            }
        }
    }
}
