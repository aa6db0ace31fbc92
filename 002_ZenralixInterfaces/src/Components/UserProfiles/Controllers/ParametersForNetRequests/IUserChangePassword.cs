/*
 * Password change request shape: the new password and its confirmation, with wire names set by
 * DataMember.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests {
	public interface IUserChangePassword {
		[DataMember(Name = "new_passwd")]
		string NewPassword { get; set; }
		[DataMember(Name = "new_passwd_confirm")]
		string NewPasswordConfirm { get; set; }
	}
}
