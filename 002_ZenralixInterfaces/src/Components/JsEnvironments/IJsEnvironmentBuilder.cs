using System;
using Zenralix.Interfaces.Components.Custom.Common.Beans.EventsArgs;

namespace Zenralix.Interfaces.Components.JsEnvironments;

/// <summary>
/// Builds script environments: take an empty configuration, set what the caller needs on it, and
/// pass it to Build.
/// </summary>
public interface IJsEnvironmentBuilder
{
	/// <summary>
	/// Raised when a script saves a record, with the model and record ids.
	/// </summary>
	event EventHandler<IdsPairArgs> OnInstanceChanged;

	IJsEnvironmentBuilderConfiguration GetEmptyConfiguration();
	IJsEnvironment Build(IJsEnvironmentBuilderConfiguration config);
}
