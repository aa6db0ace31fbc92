/*
 * Request parameter holding a shift status typed as object, whereas UserShiftStandard holds its
 * status as a string.
 */
using System;
using System.Runtime.Serialization;
using Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class ShiftStandard : IShift
    {
        public Object ShiftStatus { get; set; }

        public ShiftStandard()
        {
        }
    }
}
