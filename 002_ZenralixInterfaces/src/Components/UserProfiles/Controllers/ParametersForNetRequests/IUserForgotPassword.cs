/*
 * Forgot-password request shape carrying the device and the email under DataMember wire names.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests {

	public interface IUserForgotPassword {
		[DataMember(Name = "device")]
		string Device { get; set; }
		[DataMember(Name = "email")]
		string Email { get; set; }
	}
}
