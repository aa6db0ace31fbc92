namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// Byte-backed enum. Fail is explicitly 4, so 3 is not a defined value.
	/// </summary>
	public enum DeleteOperationStatus : byte
	{
		NotDefine,
		Success,
		SuccessOffline,
		Fail = 4
	}
}
