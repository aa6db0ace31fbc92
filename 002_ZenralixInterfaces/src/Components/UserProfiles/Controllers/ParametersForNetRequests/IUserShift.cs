/*
 * Shift request shape like IShift, but with ShiftStatus typed as a string.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;

public interface IUserShift {
    [DataMember(Name = "status")]
    string ShiftStatus { get; set; }
}
