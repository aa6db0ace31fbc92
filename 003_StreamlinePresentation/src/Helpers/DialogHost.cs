namespace Streamline.Presentation.Helpers;

/// <summary>
/// The page the dialog builders show their dialogs on: the page of the app's window.
/// </summary>
internal static class DialogHost
{
    public static Page? Page => Application.Current?.Windows.FirstOrDefault()?.Page;
}
