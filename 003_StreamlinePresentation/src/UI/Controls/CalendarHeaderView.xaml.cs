/*
 * A calendar header control that shows two bindable one-way text labels and a bindable legend-icon
 * visibility flag that defaults to false. Tapping the legend icon or the mode host plays a short
 * press animation, then raises LegendRequested or ModeRequested so the parent page can respond.
 */
using CommunityToolkit.Maui.Behaviors;

namespace Streamline.Presentation.UI.Controls;

public partial class CalendarHeaderView : ContentView
{
    /// <summary>
    /// Defaults to an empty string, and values flow one way from the binding source into the
    /// control.
    /// </summary>
    public static readonly BindableProperty MonthYearTextProperty =
        BindableProperty.Create(nameof(MonthYearText),
                                typeof(string),
                                typeof(CalendarHeaderView),
                                defaultValue: string.Empty,
                                defaultBindingMode: BindingMode.OneWay);

    public static readonly BindableProperty CurrentModeTextProperty =
        BindableProperty.Create(nameof(CurrentModeText),
                                typeof(string),
                                typeof(CalendarHeaderView),
                                defaultValue: string.Empty,
                                defaultBindingMode: BindingMode.OneWay);
    // icon 可见性
    public static readonly BindableProperty IsLegendIconVisibleProperty =
        BindableProperty.Create(nameof(IsLegendIconVisible),
                                typeof(bool),
                                typeof(CalendarHeaderView),
                                defaultValue: false,
                                defaultBindingMode: BindingMode.OneWay);

    public string MonthYearText
    {
        get => (string)GetValue(MonthYearTextProperty);
        set => SetValue(MonthYearTextProperty, value);
    }

    public string CurrentModeText
    {
        get => (string)GetValue(CurrentModeTextProperty);
        set => SetValue(CurrentModeTextProperty, value);
    }

    public bool IsLegendIconVisible
    {
        get => (bool)GetValue(IsLegendIconVisibleProperty);
        set => SetValue(IsLegendIconVisibleProperty, value);
    }

    // 暴露给父页面的事件
    public event EventHandler? LegendRequested;
    public event EventHandler? ModeRequested;

    public CalendarHeaderView()
    {
        // This must run first, because LegendIcon and ModeHost are set up by it, and the
        // recognizers below are attached to them.
        InitializeComponent();

        // 绑定点击事件
        var legendTap = new TapGestureRecognizer();
        // The event is raised only after the animation's awaits finish, so subscribers are
        // notified about 200 ms after the tap.
        legendTap.Tapped += async (_, _) =>
        {
            await AnimateTapAsync(LegendIcon);
            LegendRequested?.Invoke(this, EventArgs.Empty);
        };
        LegendIcon.GestureRecognizers.Add(legendTap);

        var modeTap = new TapGestureRecognizer();
        modeTap.Tapped += async (_, _) =>
        {
            await AnimateTapAsync(ModeHost);
            ModeRequested?.Invoke(this, EventArgs.Empty);
        };
        ModeHost.GestureRecognizers.Add(modeTap);

    }

    /// <summary>
    /// The shrink and the dim run one after the other at 50 ms each, and the restore takes 100 ms,
    /// for 50 + 50 + 100 = 200 ms in total.
    /// </summary>
    private async Task AnimateTapAsync(View view)
    {
        // 缩 0.95 + 轻微变暗
        await view.ScaleTo(0.95, 50, Easing.CubicOut);
        await view.FadeTo(0.6, 50, Easing.CubicOut);

        // 回弹
        await Task.WhenAll(
            view.ScaleTo(1.0, 100, Easing.CubicOut),
            view.FadeTo(1.0, 100, Easing.CubicOut)
        );
    }
}
