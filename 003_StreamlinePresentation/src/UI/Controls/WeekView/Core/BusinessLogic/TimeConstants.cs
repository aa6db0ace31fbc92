/*
 * Time unit counts; one day is 24 × 60 = 1440 minutes.
 */
namespace Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic;
public static class TimeConstants
{
	public const int MinutesPerHour = 60;
	public const int HoursPerDay = 24;
}
