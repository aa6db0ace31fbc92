/*
 * Builds a JSON filter that describes a box around one geographic point. The box is made of two
 * conditions on the latitude field and two on the longitude field, each limiting the coordinate
 * from above and from below. The vertical half-size comes from ShiftLatitude and the horizontal
 * half-size from ShiftLongitude, both called with the data's shift. A point at the origin yields
 * an empty string instead of JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Presenters.Common.Helpers.PresentersLocationHelpers.Beans;

namespace Zenralix.Interfaces.Presenters.Common.Helpers.PresentersLocationHelpers;

public static class PresentersLocationHelper
{
    private const double Epsilon = 0.001;
    public static string ConstructConditionsBy(LocationConditionData conditionData)
    {
        // If all three components are within 0.001 of zero, the point counts as "no location" and
        // no filter is produced. Altitude is used only in this check.
        if (Math.Abs(conditionData.Altitude) < Epsilon && Math.Abs(conditionData.Longitude) < Epsilon &&
            Math.Abs(conditionData.Latitude) < Epsilon)
        {
            return string.Empty;
        }

        List<ConditionNearestPoi> conditions = new List<ConditionNearestPoi>();
        var latitudeShift = conditionData.Longitude.ShiftLatitude(conditionData.Latitude, conditionData.Shift);
        // The "less_than" bound is the centre plus the shift and the "greater_than" bound is the
        // centre minus the shift, which gives an open range. For example, latitude 50 with a shift
        // of 0.1 gives "50.1" and "49.9". The invariant culture keeps a dot as the decimal
        // separator whatever the current culture is.
        conditions.Add(new ConditionNearestPoi(GenerateUniqueId(), conditionData.LatitudeId.ToString(), "less_than",
            (conditionData.Latitude + latitudeShift).ToString(CultureInfo.InvariantCulture)));
        conditions.Add(new ConditionNearestPoi(GenerateUniqueId(), conditionData.LatitudeId.ToString(), "greater_than",
            (conditionData.Latitude - latitudeShift).ToString(CultureInfo.InvariantCulture)));

        var longitudeShift = conditionData.Longitude.ShiftLongitude(conditionData.Latitude, conditionData.Shift);
        conditions.Add(new ConditionNearestPoi(GenerateUniqueId(), conditionData.LongitudeId.ToString(), "less_than",
            (conditionData.Longitude + longitudeShift).ToString(CultureInfo.InvariantCulture)));
        conditions.Add(new ConditionNearestPoi(GenerateUniqueId(), conditionData.LongitudeId.ToString(), "greater_than",
            (conditionData.Longitude - longitudeShift).ToString(CultureInfo.InvariantCulture)));

        return JsonConvert.SerializeObject(conditions, Formatting.None);
    }

    private static string GenerateUniqueId()
    {
        // The id is the 32-bit hash of a fresh GUID string, formatted as hex, so it is at most 8
        // characters long. Uniqueness is likely but not guaranteed.
        return Guid.NewGuid().ToString().GetHashCode().ToString("x")!;
    }
}
