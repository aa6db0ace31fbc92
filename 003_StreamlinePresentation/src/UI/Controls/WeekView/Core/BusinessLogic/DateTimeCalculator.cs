/*
 * Gives the bounds of a calendar day: its midnight, and one tick before the next midnight.
 */
using System;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.BusinessLogic;

public class DateTimeCalculator
{
    public DateTime StartOfDay(DateTime date)
    {
        return date.Date;
    }

    public DateTime EndOfDay(DateTime date)
    {
        return date.Date.AddDays(1).AddTicks(-1);
    }
}
