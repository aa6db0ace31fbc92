/*
 * Parameters for a forgotten-password request: the device and the email address, both plain
 * settable strings with no checks.
 */
using System.Runtime.Serialization;

using Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests;

namespace Zenralix.Implementations.Components.UserProfiles.Standard.Controllers.ParametersForNetRequests
{
    [DataContract]
    public class UserForgotPasswordStandard : IUserForgotPassword
    {
        public string Device { get; set; }

        public string Email { get; set; }

        public UserForgotPasswordStandard()
        {
        }
    }
}
