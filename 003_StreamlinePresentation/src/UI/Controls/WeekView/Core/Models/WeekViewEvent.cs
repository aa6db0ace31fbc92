/*
 * Describes one calendar event with its fixed span and colours, plus a mutable
 * IntraStartDate/IntraEndDate pair that holds the part of the span shown on a single day.
 */
using System;

namespace Streamline.Presentation.UI.Controls.WeekView.Core.Models;

public class WeekViewEvent
{
    public string Id { get; }
    public string Title { get; private set; }
    public DateTime StartDate { get; }
    public DateTime EndDate { get; }
    /// <summary>
    /// Both start equal to the full span; per-day copies narrow them to one day's bounds.
    /// </summary>
    public DateTime IntraStartDate { get; set; }
    public DateTime IntraEndDate { get; set; }
    public string BackgroundColor { get; }
    public string BorderColor { get; }
    public int BorderWidth { get; }
    public string SideColor { get; }
    public string TextColor { get; }
    public object? Source { get; }

    public WeekViewEvent(string id, string title, DateTime startDate, DateTime endDate, 
        string backgroundColor, string borderColor, int borderWidth, string sideColor, string textColor, object? source)
    {
        Id = id;
        Title = title;
        StartDate = startDate;
        EndDate = endDate;
        IntraStartDate = startDate;
        IntraEndDate = endDate;
        BackgroundColor = backgroundColor;
        BorderColor = borderColor;
        BorderWidth = borderWidth;
        SideColor = sideColor;
        TextColor = textColor;
        Source = source;
    }

    /// <summary>
    /// Shorter form that passes the fixed colour string #00000000 for border and side colour and a
    /// border width of 0.
    /// </summary>
    public WeekViewEvent(string id, string title, DateTime startDate, DateTime endDate, string backgroundColor, string textColor, object? source)
        : this(id, title, startDate, endDate, backgroundColor, "#00000000", 0, "#00000000", textColor, source)
    {
    }

    public void ClearTitle()
    {
        Title = string.Empty;
    }

    /// <summary>
    /// The constructor resets the intra dates to the full span, so the initializer copies them back
    /// afterwards; the copy shares the same Source object.
    /// </summary>
    public WeekViewEvent Clone()
    {
        return new WeekViewEvent(Id, Title, StartDate, EndDate, BackgroundColor, BorderColor, BorderWidth, SideColor, TextColor, Source)
        {
            IntraStartDate = IntraStartDate,
            IntraEndDate = IntraEndDate
        };
    }
}
