namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// Usual is the zero default.
	/// </summary>
	public enum FormSections : byte
	{
		Usual,
		Related,

		// Other spellings from callers of other versions: the default section (Usual) is the
		// form header, where an RTL field opens a dialog; Related is the body, where it opens a
		// full view.
		Header = Usual,
		Body = Related
	}
}
