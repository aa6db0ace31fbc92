using Zenralix.Interfaces.Components.Custom.Instances.Models.Beans;

namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// Builds record wrappers for scripts, with the record's fields loaded.
	/// </summary>
	public interface IJsInstanceWrapperCreator
	{
		/// <summary>
		/// An empty wrapper; the caller sets its ids and fields.
		/// </summary>
		IJsInstanceWrapper Create();
		/// <summary>
		/// The stored record coId/ciId; a record that does not exist gives a wrapper with no fields.
		/// </summary>
		IJsInstanceWrapper Create(int coId, int ciId, int parentCoId = 0, int parentCiId = 0);
		/// <summary>
		/// The record of a user in the "user" model; null when there is none.
		/// </summary>
		IJsInstanceWrapper Create(int userId);
		IJsInstanceWrapper Create(CustomInstance instance);
	}
}
