namespace Zenralix.Interfaces.Presenters.CustomObjectForm.Beans
{
	/// <summary>
	/// Usual is the zero default.
	/// </summary>
	public enum FormSections : byte
	{
		Usual,
		Related
	}
}
