/*
 * Request parameter holding a shift status as a string, whereas ShiftStandard types the same-named
 * property as object.
 */
using System;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class UserShiftStandard : IUserShift
    {
        public String ShiftStatus { get; set; }

        public UserShiftStandard()
        {
        }
    }
}
