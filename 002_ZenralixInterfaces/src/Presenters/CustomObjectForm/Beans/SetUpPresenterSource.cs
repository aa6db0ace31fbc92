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
		UpdateAndRecalculate = 8,

		// Older names for the same sources.
		/// <summary>
		/// No special source: the form is built from the record's values.
		/// </summary>
		NoSource = Recalculate,
		/// <summary>
		/// Opened after create: the user is asked to confirm whether a stored draft is used.
		/// </summary>
		AfterCreate = Confirm,
		/// <summary>
		/// Back from a related form: the form is rebuilt from the presave draft if present.
		/// </summary>
		AfterRelatedForm = Presave,
		/// <summary>
		/// The form is built and the presave draft is updated.
		/// </summary>
		AfterRelatedFormSave = SavePresave,
		/// <summary>
		/// The record is synced from the server first, then the form is recalculated.
		/// </summary>
		FormSync = UpdateAndRecalculate
	}
}
