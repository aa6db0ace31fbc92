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
		Fail = 4,

		// Other spellings of the states above used by callers from other versions.

		Ok = Success,
		/// <summary>
		/// Not delivered because of the connection, but queued to be sent later.
		/// </summary>
		ConnectionError = SuccessOffline,
		Error = Fail
	}
}
