namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// The values are not contiguous, since SavePresave is 4 and UpdateAndRecalculate is 8.
	/// Recalculate is the default for SetUpPresenter.
	/// </summary>
	public enum SetUpPresenterSource : byte
	{
		Recalculate,
		Confirm,
		Presave,
		SavePresave = 4,
		UpdateAndRecalculate = 8
	}
}
