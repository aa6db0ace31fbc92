/*
 * Turns a UTF-8 JSON array of view descriptors into CustomViewStandard objects. Only entries whose
 * "type" is one of the listed view kinds are kept; the rest are logged. Any parse failure is
 * logged and then rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenralix.Implementations.Components.Custom.Views.Standard.Models.Beans;
using Zenralix.Interfaces.Components.Custom.Views.Models.Beans;
using Zenralix.Interfaces.Components.Logger;
using Zenralix.Interfaces.Components.Network.Parser;
using Newtonsoft.Json.Linq;

namespace Zenralix.Implementations.Components.Custom.Views.Standard.Parser;

/// <summary>
/// Parser for custom view resources from JSON format.
/// </summary>
public class CustomViewParserStandard : IParser
{
    /// <summary>
    /// Parses JSON content into requested type.
    /// </summary>
    public T Pars<T>(byte[] jsonByteArray) where T : class, new()
    {
        try
        {
            // The root must be a JSON array; a JSON object or invalid text throws here and is
            // handled by the catch below.
            var j = JArray.Parse(Encoding.UTF8.GetString(jsonByteArray));
            // The result is a List<CustomViewStandard>, so if T is a type it cannot be cast to,
            // null is returned rather than an exception.
            return JsonToCustomViews(j) as T;
        }
        catch (Exception ex)
        {
            Logger.Error(ex.Message + " " + ex.StackTrace, ex);
            throw;
        }
    }

    private static readonly IAppLogger Logger = LoggerFactoryWrapper.GetLogger<CustomViewParserStandard>();

    private static IEnumerable<CustomView> JsonToCustomViews(JArray arrayOfObject)
    {
        var views = new List<CustomViewStandard>();
        foreach (var l in arrayOfObject)
        {
            // A missing or null "type" becomes an empty string and falls into the default branch.
            var viewType = (string)l.SelectToken("type") ?? string.Empty;
            switch (viewType)
            {
                case "client":
                case "report":
                case "grid":
                case "notification_panel":
                case "map":
                case "map_co2":
                case "calendar":
                case "chart":
                    var cst = new CustomViewStandard(l);
                    views.Add(cst);

                    break;
                default:
                    // Entries with unknown types are skipped, so the returned list can be shorter
                    // than the input array, or empty.
                    Logger.Error("Unknown view type '" + viewType + "'");
                    break;
            }
        }

        return views;
    }
}
