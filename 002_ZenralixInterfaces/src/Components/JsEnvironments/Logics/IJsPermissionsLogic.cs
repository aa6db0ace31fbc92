namespace Zenralix.Interfaces.Components.JsEnvironments.Logics;

/// <summary>
/// Answers the permission questions scripts ask about a model. Permission rules are scripts too,
/// run in the environment set with SetJsEnvironment; offline, the offline permission is needed as
/// well.
/// </summary>
public interface IJsPermissionsLogic
{
	void SetJsEnvironment(IJsEnvironment js, int coId);

	bool IsAccessPermitted(int coId);
	bool IsCreatePermitted(int coId);
	bool IsUpdatePermitted(int coId);
	bool IsDeletePermitted(int coId);
	bool IsCreateAttachmentPermitted(int coId);
	bool IsCreatePhotoPermitted(int coId);
	bool IsViewAttachmentPermitted(int coId);
}
