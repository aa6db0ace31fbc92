using CommunityToolkit.Maui.Views;
using Streamline.Presentation.Services;

namespace Streamline.Presentation.UI.Implementations;

/// <summary>
/// Asks for a date or a time in a popup over the app's window, as the platform's picker dialog
/// (the page under it does not disappear): the title, a date or time picker starting at the given
/// value, and OK and Cancel. Cancel, the back button or no window give null.
/// </summary>
public class DateTimePickerService : IDateTimePickerService
{
    public Task<DateTime?> ShowDatePickerAsync(string title, DateTime initialDate)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var picker = new DatePicker { Date = initialDate.Date };
            return AskAsync(title, picker, () => picker.Date is { } date ? date.Date : null);
        });
    }

    public Task<DateTime?> ShowTimePickerAsync(string title, DateTime initialDateTime)
    {
        return MainThread.InvokeOnMainThreadAsync(() =>
        {
            var picker = new TimePicker { Time = initialDateTime.TimeOfDay };
            return AskAsync(title, picker, () => picker.Time is { } time ? initialDateTime.Date + time : null);
        });
    }

    private static async Task<DateTime?> AskAsync(string title, View picker, Func<DateTime?> pickedValue)
    {
        var window = Application.Current?.Windows.FirstOrDefault();
        if (window?.Page == null) return null;

        var ok = new Button { Text = "OK" };
        var cancel = new Button { Text = "Cancel" };
        var popup = new Popup
        {
            Content = new VerticalStackLayout
            {
                Padding = 20,
                Spacing = 16,
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = title, FontAttributes = FontAttributes.Bold, FontSize = 16 },
                    picker,
                    new HorizontalStackLayout { Spacing = 12, HorizontalOptions = LayoutOptions.End, Children = { cancel, ok } }
                }
            }
        };
        ok.Clicked += (_, _) => popup.Close(pickedValue());
        cancel.Clicked += (_, _) => popup.Close();

        return (DateTime?)await window.Page.ShowPopupAsync(popup);
    }
}
