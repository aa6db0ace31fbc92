namespace Zenralix.Interfaces.Components.JsEnvironments.Wrappers
{
	/// <summary>
	/// A script object that builds record wrappers and gets its creator from the environment once the
	/// environment is built.
	/// </summary>
	public interface IJsInstanceWrapperCreatorProvider
	{
		void SetInstanceWrapperCreator(IJsInstanceWrapperCreator instanceWrapperCreator);
	}
}
