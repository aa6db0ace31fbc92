namespace Streamline.Presentation.Services;

/// <summary>
/// Asks the user for a date or a time; a null result means the dialog was cancelled.
/// </summary>
public interface IDateTimePickerService
{
    /// <summary>
    /// Shows a date picker dialog
    /// </summary>
    /// <param name="title">Dialog title</param>
    /// <param name="initialDate">Starting point for the dialog</param>
    /// <returns>Selected date or null if cancelled</returns>
    Task<DateTime?> ShowDatePickerAsync(string title, DateTime initialDate);

    /// <summary>
    /// Shows a time picker dialog
    /// </summary>
    /// <param name="title">Dialog title</param>
    /// <param name="initialDateTime">Starting point for the dialog</param>
    /// <returns>Selected DateTime or null if cancelled</returns>
    Task<DateTime?> ShowTimePickerAsync(string title, DateTime initialDateTime);
}
