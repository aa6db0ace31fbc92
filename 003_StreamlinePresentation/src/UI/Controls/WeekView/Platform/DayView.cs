/*
 * Draws one day column of a week schedule onto a canvas: an optional tint for today, horizontal
 * grid lines, rounded event blocks with a side stripe and wrapped title, and, for today, a
 * current-time marker. SetData stores the day data and configuration and then triggers measuring
 * and drawing, so OnMeasure, OnDraw and GetEventIndexAtPoint all read that shared state and do
 * nothing useful before it is set. Event positions in EventLayoutInfo are in dp and are multiplied
 * by screen density in both drawing and hit testing, so a tap lands on the same rectangle that was
 * drawn. The grid and the time marker share one mapping, where hour h sits at (h + 0.5) *
 * HourHeight. The paints are created once and their color and width are changed on each draw.
 */
using Android.Content;
using Android.Graphics;
using View = Android.Views.View;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using RectF = Android.Graphics.RectF;
using Path = Android.Graphics.Path;

using Streamline.Presentation.UI.Controls.WeekView.Core.Models;

namespace Streamline.Presentation.UI.Controls.WeekView.Platform;

/// <summary>
/// Кастомный View для отображения одного дня расписания
/// </summary>
public class DayView : View
{
    /// <summary>
    /// Both fields stay null until SetData runs; before that, sizing uses the offered height,
    /// OnDraw returns early, and hit testing returns -1.
    /// </summary>
    private DayViewData? _dayData;
    private WeekViewConfiguration? _config;

    /// <summary>
    /// Paint для линий сетки
    /// </summary>
    private readonly Paint _gridPaint;

    /// <summary>
    /// Paint для фона событий
    /// </summary>
    private readonly Paint _eventBackgroundPaint;

    /// <summary>
    /// Paint для обводки событий
    /// </summary>
    private readonly Paint _eventBorderPaint;

    /// <summary>
    /// Paint для текста событий
    /// </summary>
    private readonly Paint _eventTextPaint;

    /// <summary>
    /// Paint для линии текущего времени
    /// </summary>
    private readonly Paint _currentTimeLinePaint;

    /// <summary>
    /// Paint для круга текущего времени
    /// </summary>
    private readonly Paint _currentTimeCirclePaint;

    /// <summary>
    /// Инициализация нового экземпляра <see cref="DayView"/>
    /// </summary>
    /// <param name="context">Контекст</param>
    public DayView(Context context) : base(context)
    {
        _gridPaint = new Paint
        {
            Color = Color.LightGray,
            AntiAlias = true
        };
        _gridPaint.SetStyle(Paint.Style.Stroke);

        _eventBackgroundPaint = new Paint
        {
            AntiAlias = true
        };

        _eventBorderPaint = new Paint
        {
            AntiAlias = true
        };
        _eventBorderPaint.SetStyle(Paint.Style.Stroke);

        // This size is unscaled; DrawEvent overwrites it with EventTextFontSize times density
        // before any text is drawn.
        _eventTextPaint = new Paint
        {
            AntiAlias = true,
            TextSize = EventTextFontSize
        };

        _currentTimeLinePaint = new Paint
        {
            Color = Color.Rgb(TodayColorRed, TodayColorGreen, TodayColorBlue),
            AntiAlias = true
        };
        _currentTimeLinePaint.SetStyle(Paint.Style.Stroke);

        _currentTimeCirclePaint = new Paint
        {
            Color = Color.Rgb(TodayColorRed, TodayColorGreen, TodayColorBlue),
            AntiAlias = true
        };
        _currentTimeCirclePaint.SetStyle(Paint.Style.Fill);

        // Clears the will-not-draw flag so Android calls OnDraw for this view.
        SetWillNotDraw(false);
    }

    /// <summary>
    /// Переопределяет OnMeasure для жесткой установки высоты в пиксели
    /// </summary>
    protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
    {
        // The width is taken as offered whatever the measure mode; only the height is replaced
        // once a configuration exists.
        int width = MeasureSpec.GetSize(widthMeasureSpec);
        int height = MeasureSpec.GetSize(heightMeasureSpec);

        // Если есть конфигурация, используем ее для расчета высоты
        if (_config != null)
        {
            // For example, a DayColumnHeight of 1500 dp at density 2 gives a fixed height of 3000
            // px.
            float density = Resources!.DisplayMetrics!.Density;
            // Устанавливаем высоту в пикселях согласно конфигурации
            height = (int)(_config.DayColumnHeight * density);
        }

        SetMeasuredDimension(width, height);
    }

    /// <summary>
    /// Переопределяет OnLayout для корректной обработки events
    /// </summary>
    protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
    {
        base.OnLayout(changed, left, top, right, bottom);
    }

    /// <summary>
    /// Устанавливает данные дня
    /// </summary>
    /// <param name="dayData">Данные дня</param>
    /// <param name="config">Конфигурация</param>
    public void SetData(DayViewData dayData, WeekViewConfiguration config)
    {
        _dayData = dayData;
        // Both fields are assigned before RequestLayout, so the next OnMeasure already sees the
        // new DayColumnHeight.
        _config = config;
        
        // Принудительно пересчитываем размеры
        RequestLayout();
        
        // Forces a redraw even when the measured size does not change, so new events appear.
        Invalidate();
    }

    /// <summary>
    /// Находит индекс события по указанной точке
    /// </summary>
    /// <param name="x">X-координата</param>
    /// <param name="y">Y-координата</param>
    /// <returns>Индекс события или -1</returns>
    public int GetEventIndexAtPoint(float x, float y)
    {
        if (_dayData == null || _config == null)
            return -1;

        float density = Resources!.DisplayMetrics!.Density;

        // Events are checked in list order and the first hit wins, so where rectangles overlap the
        // earlier entry is returned; the index refers to LayoutedEvents, which callers use to look
        // up the event.
        for (int i = 0; i < _dayData.LayoutedEvents.Count; i++)
        {
            var layoutInfo = _dayData.LayoutedEvents[i];
            // Same dp-to-px rectangle as DrawEvent; for example, X 10 and Width 40 at density 2
            // give left 20 and right 100.
            var rect = new RectF(
                (float)(layoutInfo.X * density),
                (float)(layoutInfo.Y * density),
                (float)((layoutInfo.X + layoutInfo.Width) * density),
                (float)((layoutInfo.Y + layoutInfo.Height) * density)
            );

            // RectF.Contains counts the left and top edges as inside and the right and bottom
            // edges as outside.
            if (rect.Contains(x, y))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Отрисовывает содержимое View
    /// </summary>
    protected override void OnDraw(Canvas? canvas)
    {
        base.OnDraw(canvas);

        if (canvas == null || _dayData == null || _config == null)
            return;

        float density = Resources!.DisplayMetrics!.Density;
        int width = Width;
        int height = Height;

        // A zero size occurs before the first layout pass; drawing is skipped until then.
        if (width <= 0 || height <= 0)
            return;

        // Фон для выделения текущего дня
        if (_dayData.IsToday)
        {
            // Fills the whole canvas first, so the grid, events and time marker drawn afterwards
            // sit on top of the tint.
            canvas.DrawColor(Color.Argb(TodayBackgroundAlpha, TodayBackgroundRed, TodayBackgroundGreen, TodayBackgroundBlue));
        }

        // Рисуем горизонтальные линии сетки по центрам часов
        DrawGridLines(canvas, density);

        // Рисуем события
        DrawEvents(canvas, density);

        // Рисуем текущее время (если сегодня)
        if (_dayData.IsToday)
        {
            DrawCurrentTimeIndicator(canvas, density);
        }
    }

    /// <summary>
    /// Отрисовывает линии сетки по центрам часов
    /// </summary>
    private void DrawGridLines(Canvas? canvas, float density)
    {
        if (canvas == null || _config == null)
            return;

        int width = Width;
        int height = Height;

        double hourHeightPixels = _config.HourHeight * density;

        // The stroke width is at least 1 px, so a very small GridThickness still shows; for
        // example, 0.3 at density 2 gives 0.6, which becomes 1.
        _gridPaint.StrokeWidth = Math.Max(1f, (float)(_config.GridThickness * density));
        _gridPaint.Color = Color.LightGray;

        // Рисуем 25 линий (от 0:30 до 24:30)
        for (int hour = 0; hour <= 24; hour++)
        {
            // Линия проходит через центр часа
            float y = (float)((hour + 0.5) * hourHeightPixels);
            // With HourHeight 60 at density 2 (120 px per hour), the line for hour 0 is at 60 px
            // and the line for hour 24 is at 2940 px.
            canvas.DrawLine(0, y, width, y, _gridPaint);
        }

        // Рисуем вертикальную разделительную линию справа
        canvas.DrawLine(width - _gridPaint.StrokeWidth / 2, 0, width - _gridPaint.StrokeWidth / 2, height, _gridPaint);
    }

    /// <summary>
    /// Отрисовывает события
    /// </summary>
    private void DrawEvents(Canvas? canvas, float density)
    {
        if (canvas == null || _dayData == null || _config == null)
            return;

        // Events are drawn in list order, so later entries paint over earlier ones where they
        // overlap.
        foreach (var layoutInfo in _dayData.LayoutedEvents)
        {
            DrawEvent(canvas, layoutInfo, density);
        }
    }

    /// <summary>
    /// Отрисовывает одно событие
    /// </summary>
    private void DrawEvent(Canvas? canvas, EventLayoutInfo layoutInfo, float density)
    {
        if (canvas == null || _config == null)
            return;

        var rect = new RectF(
            (float)(layoutInfo.X * density),
            (float)(layoutInfo.Y * density),
            (float)((layoutInfo.X + layoutInfo.Width) * density),
            (float)((layoutInfo.Y + layoutInfo.Height) * density)
        );

        // Рисуем фон события
        _eventBackgroundPaint.Color = ParseColor(layoutInfo.Event.BackgroundColor);
        // The 4 dp corner radius is reused for the border, and the stripe arcs use 8 dp squares to
        // match it.
        canvas.DrawRoundRect(rect, 4 * density, 4 * density, _eventBackgroundPaint);

        // Рисуем обводку
        if (layoutInfo.Event.BorderWidth > 0)
        {
            // The border is drawn over the fill with the same rectangle and radius, and only when
            // BorderWidth is positive.
            _eventBorderPaint.Color = ParseColor(layoutInfo.Event.BorderColor);
            _eventBorderPaint.StrokeWidth = layoutInfo.Event.BorderWidth * density;
            canvas.DrawRoundRect(rect, 4 * density, 4 * density, _eventBorderPaint);
        }

        // Рисуем цветную полоску слева
        float stripeWidth = rect.Width() * 0.20f; // 20% ширины
        
        // Путь для закругления только с левой стороны
        var leftPath = new Path();
        // The stripe path covers the left 20% of the block; the two arcs are added in 8 dp squares
        // at the top-left and bottom-left corners.
        leftPath.MoveTo(rect.Left, rect.Top + 4 * density);
        leftPath.LineTo(rect.Left + stripeWidth, rect.Top);
        leftPath.LineTo(rect.Left + stripeWidth, rect.Bottom);
        leftPath.LineTo(rect.Left, rect.Bottom - 4 * density);
        leftPath.AddArc(new RectF(rect.Left, rect.Top, rect.Left + 8 * density, rect.Top + 8 * density), 180, 90);
        leftPath.AddArc(new RectF(rect.Left, rect.Bottom - 8 * density, rect.Left + 8 * density, rect.Bottom), 180, -90);
        leftPath.Close();

        var sideColor = ParseColor(layoutInfo.Event.SideColor);
        // Only a fully transparent side color triggers the fallback; an unparsable one has already
        // become opaque gray and is kept.
        if (sideColor.A == 0)
            sideColor = ParseColor(layoutInfo.Event.BackgroundColor); // Fallback

        var stripePaint = new Paint { Color = sideColor, AntiAlias = true };
        stripePaint.SetStyle(Paint.Style.Fill);
        canvas.DrawPath(leftPath, stripePaint);

        // Рисуем текст события
        _eventTextPaint.Color = ParseColor(layoutInfo.Event.TextColor);
        // Text size is rescaled by density on every event, so it follows the current screen
        // density.
        _eventTextPaint.TextSize = EventTextFontSize * density;

        if (!string.IsNullOrEmpty(layoutInfo.Event.Title))
        {
            // Отступы для текста (с учетом полоски)
            float textLeft = rect.Left + stripeWidth + 2 * density;
            float textTop = rect.Top + 2 * density;
            float textRight = rect.Right - 2 * density;
            float textBottom = rect.Bottom - 2 * density;

            float availableWidth = textRight - textLeft;

            // A block too narrow to leave room beside the stripe gets no title.
            if (availableWidth > 0)
            {
                // Разбиваем текст на строки для переноса
                var lines = BreakTextIntoLines(layoutInfo.Event.Title, availableWidth, _eventTextPaint);
                
                var fontMetrics = _eventTextPaint.GetFontMetrics();
                float lineHeight = fontMetrics.Bottom - fontMetrics.Top;
                // FontMetrics.Top is negative, so subtracting it puts the first baseline low
                // enough for the tallest glyph to start at textTop; for example, Top -20 and
                // Bottom 6 give a 26 px line step and a first baseline 20 px below textTop.
                float currentY = textTop - fontMetrics.Top;

                foreach (var line in lines)
                {
                    // Drawing stops at the first line whose full height would cross textBottom,
                    // and the remaining lines are dropped.
                    if (currentY + lineHeight > textBottom)
                        break; // Прерываем отрисовку, если выходим за границы
                    
                    canvas.DrawText(line, textLeft, currentY, _eventTextPaint);
                    currentY += lineHeight;
                }
            }
        }
    }

    /// <summary>
    /// Wraps greedily by character rather than by word: characters are added until the measured
    /// width exceeds maxWidth, then that character starts a new line. A line is never left empty,
    /// so a single character wider than maxWidth still forms its own line. An empty title gives an
    /// empty list.
    /// </summary>
    private List<string> BreakTextIntoLines(string text, float maxWidth, Paint paint)
    {
        var lines = new List<string>();
        var currentLine = "";
        
        for (int i = 0; i < text.Length; i++)
        {
            var c = text[i];
            var testLine = currentLine + c;
            
            if (paint.MeasureText(testLine) > maxWidth && !string.IsNullOrEmpty(currentLine))
            {
                lines.Add(currentLine);
                currentLine = c.ToString();
            }
            else
            {
                currentLine = testLine;
            }
        }
        
        if (!string.IsNullOrEmpty(currentLine))
        {
            lines.Add(currentLine);
        }
        
        return lines;
    }

    /// <summary>
    /// Парсит цвет из hex строки
    /// </summary>
    private Color ParseColor(string? hexColor)
    {
        // Null, empty or whitespace-only input gives gray without trying to parse it.
        if (string.IsNullOrWhiteSpace(hexColor))
            return Color.Gray;

        try
        {
            // Android's Color.ParseColor accepts #RRGGBB, #AARRGGBB and some color names, and
            // throws for anything else, which the catch turns into gray.
            return Color.ParseColor(hexColor);
        }
        catch
        {
            return Color.Gray;
        }
    }

    /// <summary>
    /// Отрисовывает индикатор текущего времени
    /// </summary>
    private void DrawCurrentTimeIndicator(Canvas? canvas, float density)
    {
        if (canvas == null)
            return;

        var now = DateTime.Now;
        // Seconds are ignored; 14:30, for example, gives 870 / 60 = 14.5 hours.
        double hoursFromStart = (now.Hour * 60 + now.Minute) / 60.0;

        // Uses the same half-hour offset as the grid, so 14:30 with HourHeight 60 at density 2
        // gives y = 15 * 120 = 1800 px, midway between the lines at 1740 and 1860; the
        // null-forgiving operator relies on OnDraw having checked _config.
        float y = (float)((hoursFromStart + 0.5) * _config!.HourHeight * density);
        int width = Width;

        // Рисуем линию
        _currentTimeLinePaint.StrokeWidth = 2 * density;
        canvas.DrawLine(0, y, width, y, _currentTimeLinePaint);

        // Рисуем полукруг на левой линии
        float circleRadius = 4 * density;
        // The square is centered on x = 0, so half of the circle lies outside the left edge of the
        // view.
        var circleRect = new RectF(
            -circleRadius,
            y - circleRadius,
            circleRadius,
            y + circleRadius
        );
        // A sweep of 180 degrees starting at -90 (the top) covers the right half, and useCenter
        // fills it as a half-disc against the left edge.
        canvas.DrawArc(circleRect, -90, 180, true, _currentTimeCirclePaint);
    }

    /// <summary>
    /// Multiplied by density when drawing, so the value is in density-independent units.
    /// </summary>
    private const float EventTextFontSize = 12;
    private const byte TodayColorRed = 255;
    private const byte TodayColorGreen = 59;
    private const byte TodayColorBlue = 48;
    /// <summary>
    /// An alpha of 30 out of 255 keeps the today fill mostly transparent, so the grid and events
    /// stay readable through it.
    /// </summary>
    private const byte TodayBackgroundAlpha = 30;
    private const byte TodayBackgroundRed = 255;
    private const byte TodayBackgroundGreen = 255;
    private const byte TodayBackgroundBlue = 200;
}
