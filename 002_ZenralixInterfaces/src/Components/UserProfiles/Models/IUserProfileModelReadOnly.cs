/*
 * Read-only view of the logged user: identity, session, server time, role, work groups, allowed
 * functions, regions, zones and two-factor data.
 */
using System;
using System.Collections.Generic;
using Zenralix.Interfaces.Components.UserProfiles.Models.Beans;

namespace Zenralix.Interfaces.Components.UserProfiles.Models;

public interface IUserProfileModelReadOnly
{
    int Id { get; }
    string Surname { get; }
    string Email { get; }
    string? UserName { get; }
    string Session { get; }
    string? Login { get; }
    DateTime ServerTime { get; }
    UserRole? UserRole { get; }
    /// <summary>
    /// A HashSet, where the other collections are ILists. It and the lists may all be null.
    /// </summary>
    HashSet<WorkGroup>? WorkGroup { get; }
    IList<AllowFunction>? AllowedFunctions { get; }
    IList<UserRegion>? Regions { get; }
    IList<UserZone>? Zones { get; }
    string OtpToken { get; }
    bool TwoFactorActivated { get; }
    string TwoFactorSecret { get; }
    bool TwoFactorOn { get; }
    string Instance { get; }
}
