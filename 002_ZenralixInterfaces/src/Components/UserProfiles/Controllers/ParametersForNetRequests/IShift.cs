/*
 * Request shape whose ShiftStatus goes under the status wire name and is typed as object.
 */
using System.Runtime.Serialization;

namespace Zenralix.Interfaces.Components.UserProfiles.Controllers.ParametersForNetRequests {
	public interface IShift {
		[DataMember(Name = "status")]
		object ShiftStatus { get; set; }
	}
}
