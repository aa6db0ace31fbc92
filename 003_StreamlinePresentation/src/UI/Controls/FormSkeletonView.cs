using System.Runtime.CompilerServices;

namespace Streamline.Presentation.UI.Controls;

/// <summary>
/// Loading placeholder shaped like a form with card backgrounds, each card containing four
/// label/value bone rows. Slow opacity pulse, no shimmer sweep, no per-frame layout changes.
/// </summary>
public sealed class FormSkeletonView : ContentView
{
    private const uint HalfPeriodMs = 600;
    private const double MinOpacity = 0.4;

    private bool _running;
    /// <summary>
    /// Incremented on every start and stop so a pulse loop from an earlier start sees a mismatch
    /// and exits instead of running alongside a newer one.
    /// </summary>
    private int _generation;

    public FormSkeletonView()
    {
        BackgroundColor = Color.FromArgb("#EFEFEF");

        Content = new GraphicsView { Drawable = new SkeletonDrawable() };

        HandlerChanged += (_, _) => Evaluate();

        Loaded += (_, _) => Evaluate();
        Unloaded += (_, _) => Stop();
    }

    protected override void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == IsVisibleProperty.PropertyName)
            Evaluate();
    }

    /// <summary>
    /// Pulses only while the view is visible and attached to a handler; otherwise stops.
    /// </summary>
    private void Evaluate()
    {
        if (IsVisible && Handler is not null)
            Start();
        else
            Stop();
    }

    private void Start()
    {
        // Guards against a second loop when Loaded, HandlerChanged and visibility changes all
        // trigger Evaluate.
        if (_running)
            return;

        _running = true;
        _ = PulseAsync(++_generation);
    }

    private async Task PulseAsync(int generation)
    {
        try
        {
            while (_running && generation == _generation)
            {
                await this.FadeTo(MinOpacity, HalfPeriodMs, Easing.SinInOut);

                // Re-checked between the two fades so a stop during the dim half exits without
                // fading back up over the reset opacity.
                if (!_running || generation != _generation)
                    break;

                await this.FadeTo(1.0, HalfPeriodMs, Easing.SinInOut);
            }
        }
        catch
        {
            // View detached mid-animation — nothing to clean up.
        }
        finally
        {
            // Only the current generation resets opacity; a stale loop finishing late must not
            // cancel the animation a newer loop just began.
            if (generation == _generation)
            {
                this.CancelAnimations();
                Opacity = 1.0;
            }
        }
    }

    private void Stop()
    {
        if (!_running)
            return;

        _running = false;
        // Bumping here invalidates the running loop even if it is awaiting a fade that
        // CancelAnimations ends early.
        _generation++;

        this.CancelAnimations();
        Opacity = 1.0;
    }
}
