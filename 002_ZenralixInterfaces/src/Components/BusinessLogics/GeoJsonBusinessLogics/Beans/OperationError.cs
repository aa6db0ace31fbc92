namespace Zenralix.Interfaces.Components.BusinessLogics.GeoJsonBusinessLogics.Beans;

/// <summary>
/// Outcome of a map operation that can fail with a user-facing message. A struct, so that
/// <c>default</c> means "no error" and IsError can be read without a null check.
/// </summary>
public struct OperationError
{
	public bool IsError { get; set; }
	public string Message { get; set; }
}
