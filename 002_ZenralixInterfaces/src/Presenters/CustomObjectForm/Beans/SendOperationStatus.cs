namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// NotDefine is the zero default, so an unset status never reads as Success.
	/// </summary>
	public enum SendOperationStatus : byte
	{
		NotDefine,
		Success,
		Fail,

		/// <summary>
		/// Another spelling of Fail.
		/// </summary>
		Error = Fail
	}
}
