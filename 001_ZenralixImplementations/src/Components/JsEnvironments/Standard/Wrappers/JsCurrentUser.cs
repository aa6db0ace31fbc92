using Zenralix.Interfaces.Components.Custom.Privileges.Models.Beans;
using Zenralix.Interfaces.Components.CommonComponents.LocationsProvider;
using Zenralix.Interfaces.Components.Globals.Extensions;
using Zenralix.Interfaces.Components.SlSites.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenralix.Implementations.Components.JsEnvironments.Standard.Wrappers;

/// <summary>
/// This class wrap <see cref="IUserProfileModelReadOnly"/> class for javascript.
/// </summary>
public class JsCurrentUser
{
    /// <summary>
    /// Gets or sets the user.
    /// </summary>
    public IUserProfileModelReadOnly User { get; set; }

    /// <summary>
    /// Gets or sets the host.
    /// </summary>
    public string Host { get; set; }
        
    /// <summary>
    /// Gets or sets the co identifier.
    /// </summary>
    public int CoId { get; set; }
        
    /// <summary>
    /// Gets or sets the custom privilege.
    /// </summary>
    public Func<int, PrivilegeType> CustomPrivilege { get; set; }
        
    /// <summary>
    /// Gets or sets the sl sites.
    /// </summary>
    public IList<SlSite> SlSites { get; set; }
        
    /// <summary>
    /// Gets or sets the actual location.
    /// </summary>
    public Func<LocationPoint> ActualLocation { get; set; }
        
    /// <summary>
    /// Gets or sets the actual locale.
    /// </summary>
    public Func<string> ActualLocale { get; set; }

    /// <summary>
    /// Gets the user's identifier.
    /// </summary>
    /// <returns>
    /// The identifier.
    /// </returns>
    public int getId()
            => User.Id;

    /// <summary>
    /// Gets the email.
    /// </summary>
    /// <returns>
    /// The email.
    /// </returns>
    public string getEmail()
            => User.Email;

    /// <summary>
    /// Gets the name of the role level.
    /// </summary>
    /// <returns></returns>
    public string getRoleLevelName()
            => getRoleName();

    /// <summary>
    /// Gets the name of the role.
    /// </summary>
    /// <returns></returns>
    public string getRoleName()
            => User.UserRole.Name;

    /// <summary>
    /// Gets the full name.
    /// </summary>
    /// <returns></returns>
    public string getFullName()
            => User.UserName + " " + User.Surname;

    /// <summary>
    /// Determines whether this instance can at least read.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance can at least read; otherwise, <c>false</c>.
    /// </returns>
    public bool canAtLeastRead() {
        // The privilege is looked up for CoId on each call, so a change made after this wrapper is
        // built is seen by later calls.
        switch (CustomPrivilege(CoId)) {
            case PrivilegeType.READ_ONLY:
            case PrivilegeType.USER:
            case PrivilegeType.ALL:
                return true;
        }
        return false;
    }

    /// <summary>
    /// Determines whether this instance can at least write.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance can at least write; otherwise, <c>false</c>.
    /// </returns>
    public bool canAtLeastWrite()
        => CustomPrivilege(CoId) is PrivilegeType.USER or PrivilegeType.ALL;

    /// <summary>
    /// Determines whether this instance is admin.
    /// </summary>
    /// <returns>
    ///   <c>true</c> if this instance is admin; otherwise, <c>false</c>.
    /// </returns>
    public bool isAdmin()
        => CustomPrivilege(CoId) == PrivilegeType.ALL;

    /// <summary>
    /// Gets the nearest site identifier.
    /// </summary>
    /// <returns>
    /// The nearest site identifier.
    /// </returns>
    public int getNearestSiteId()
    {
        // The location provider is optional; with no delegate or no fix, the nearest site is
        // reported as -1 rather than throwing.
        var actualLocation = ActualLocation?.Invoke();

        if (actualLocation == null)
            return -1;

        // Starts at double.MaxValue so the first site with a finite distance always replaces it;
        // -1 stays only when there are no sites.
        var dist = double.MaxValue;
        var result = -1;

        // SlSites is not null-checked here, unlike getSiteIds, so it must be set whenever a
        // location is available.
        foreach (var e in SlSites)
        {
            var d = actualLocation.Longitude.DeterminingDistances(actualLocation.Latitude, e.LocationPoint.Long, e.LocationPoint.Lat);

            // Written as "not less than" so a NaN distance is skipped, and a tie keeps the earlier
            // site in list order.
            if (!(d < dist))
            {
                continue;
            }

            dist = d;
            result = e.Id;
        }
        return result;
    }

    public string getStatus()
        => "live";

    public int getManagerId()
        => 123;

    public string getLogin()
        => User.Login;

    public string getPhone()
        => "1234567890";

    /// <summary>
    /// A trailing slash is always appended, so a Host that already ends in one yields a double
    /// slash.
    /// </summary>
    public string getHostUrl()
        => Host + '/';

    /// <summary>
    /// Host must be an absolute URI; a relative or empty host makes the Uri constructor throw.
    /// </summary>
    public string getHostName()
        => new Uri(Host).Authority;

    public bool isBelongsToWorkgroup(int? id)
    {
        if (id == null)
        {
            return false;
        }

        if (User.WorkGroup != null && User.WorkGroup.Count > 0)
        {
            foreach (var wg in User.WorkGroup)
            {
                try
                {
                    // Convert.ToInt32 on a value that cannot convert throws, and the catch turns
                    // that into false for the whole check rather than trying the next group.
                    if (wg.Id == Convert.ToInt32(id))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Script engines pass numbers as double or string, so this overload accepts any object and
    /// converts it; a value such as 2.6 rounds to 3 before comparing.
    /// </summary>
    public bool isBelongsToWorkgroup(object id)
    {
        if (id == null)
        {
            return false;
        }

        if (User.WorkGroup != null && User.WorkGroup.Count > 0)
        {
            foreach (var wg in User.WorkGroup)
            {
                try
                {
                    if (wg.Id == Convert.ToInt32(id))
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Equals compares names exactly and with case, so "Sales" does not match "sales".
    /// </summary>
    public bool isBelongsToWorkgroupByName(string name)
        => !string.IsNullOrEmpty(name) &&
               (User.WorkGroup is { Count: > 0 } &&
               User.WorkGroup.Any(item => Equals(item.Name, name)));

    public bool isBelongsToWorkgroupByAlias(string alias)
        => !string.IsNullOrEmpty(alias) &&
               (User.WorkGroup is { Count: > 0 } &&
               User.WorkGroup.Any(item => Equals(item.Alias, alias)));

    public string[] getWorkgroupNames()
    {
        if (User.WorkGroup == null || User.WorkGroup.Count == 0)
        {
            return [];
        }

        // The array is sized to the full workgroup count, so workgroups with empty names leave
        // trailing null entries; for 3 groups with one unnamed, the result is [a, b, null].
        var nameArray = new string[User.WorkGroup.Count];
        var i = 0;

        foreach (var wg in User.WorkGroup)
        {
            if (!string.IsNullOrEmpty(wg.Name))
            {
                nameArray[i++] = wg.Name;
            }
        }
        return nameArray;
    }

    /// <summary>
    /// Returns 0.0 when no location is known, which scripts cannot tell apart from a real zero
    /// coordinate.
    /// </summary>
    public double getActualLatitude()
        => ActualLocation?.Invoke()?.Latitude ?? 0.0;

    public double getActualLongitude()
        => ActualLocation?.Invoke()?.Longitude ?? 0.0;

    public double getActualAltitude()
        => ActualLocation?.Invoke()?.Altitude ?? 0.0;

    public int[] getSiteIds()
        => SlSites?.Select(x => x.Id).ToArray() ?? [];

    /// <summary>
    /// Falls back to "en" when no locale provider is set or it returns null.
    /// </summary>
    public string getLocale()
        => ActualLocale?.Invoke() ?? "en";

    public int[] getRegionIds()
        => User.Regions?.Select(x => x.Id).ToArray() ?? [];

    public int[] getZoneIds()
        => User.Zones?.Select(x => x.Id).ToArray() ?? [];

    /// <summary>
    /// Each workgroup is converted to a script value so scripts can read its members directly.
    /// </summary>
    public Jint.Native.JsValue[] getWorkgroups()
        => User?.WorkGroup?.Select(x => Helpers.JsEngineHelper.JsValueFromObject(x)).ToArray() ?? [];
}
