// Stand-in for CommunityToolkit.Maui.Behaviors.TouchBehavior and its LongPressCompletedEventArgs:
// while the view is pressed it takes PressedOpacity and PressedScale, a press held for half a
// second raises LongPressCompleted, and on a layout the children can be made input transparent so
// the layout takes their touches. Presses come from a MAUI pointer gesture recognizer.
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core;

namespace CommunityToolkit.Maui.Core
{
    public class LongPressCompletedEventArgs(object parameter) : EventArgs
    {
        public object Parameter { get; } = parameter;
    }
}

namespace CommunityToolkit.Maui.Behaviors
{
    public class TouchBehavior : Behavior<VisualElement>
    {
        private static readonly TimeSpan LongPressDuration = TimeSpan.FromMilliseconds(500);

        public static readonly BindableProperty PressedOpacityProperty =
            BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchBehavior), 1d);

        public static readonly BindableProperty PressedScaleProperty =
            BindableProperty.Create(nameof(PressedScale), typeof(double), typeof(TouchBehavior), 1d);

        public static readonly BindableProperty ShouldMakeChildrenInputTransparentProperty =
            BindableProperty.Create(nameof(ShouldMakeChildrenInputTransparent), typeof(bool), typeof(TouchBehavior), true);

        private readonly PointerGestureRecognizer _pointer = new();
        private VisualElement _element;
        private CancellationTokenSource _press;
        private double _restOpacity;
        private double _restScale;

        public double PressedOpacity
        {
            get => (double)GetValue(PressedOpacityProperty);
            set => SetValue(PressedOpacityProperty, value);
        }

        public double PressedScale
        {
            get => (double)GetValue(PressedScaleProperty);
            set => SetValue(PressedScaleProperty, value);
        }

        public bool ShouldMakeChildrenInputTransparent
        {
            get => (bool)GetValue(ShouldMakeChildrenInputTransparentProperty);
            set => SetValue(ShouldMakeChildrenInputTransparentProperty, value);
        }

        public event EventHandler<LongPressCompletedEventArgs> LongPressCompleted;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _element = bindable;
            _pointer.PointerPressed += OnPressed;
            _pointer.PointerReleased += OnReleased;
            _pointer.PointerExited += OnReleased;
            if (bindable is View view)
                view.GestureRecognizers.Add(_pointer);
            if (bindable is Layout layout && ShouldMakeChildrenInputTransparent)
            {
                foreach (var child in layout.Children.OfType<VisualElement>())
                    child.InputTransparent = true;
                layout.ChildAdded += OnChildAdded;
            }
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            OnReleased(null, null);
            _pointer.PointerPressed -= OnPressed;
            _pointer.PointerReleased -= OnReleased;
            _pointer.PointerExited -= OnReleased;
            if (bindable is View view)
                view.GestureRecognizers.Remove(_pointer);
            if (bindable is Layout layout)
                layout.ChildAdded -= OnChildAdded;
            _element = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnChildAdded(object sender, ElementEventArgs e)
        {
            if (e.Element is VisualElement child)
                child.InputTransparent = true;
        }

        private async void OnPressed(object sender, PointerEventArgs e)
        {
            if (_press != null || _element == null)
                return;
            var press = _press = new CancellationTokenSource();
            _restOpacity = _element.Opacity;
            _restScale = _element.Scale;
            _element.Opacity = PressedOpacity;
            _element.Scale = PressedScale;
            try
            {
                await Task.Delay(LongPressDuration, press.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }
            // In this stub the parameter is always null. The toolkit passes
            // LongPressCommandParameter.
            LongPressCompleted?.Invoke(this, new LongPressCompletedEventArgs(null));
        }

        private void OnReleased(object sender, PointerEventArgs e)
        {
            var press = _press;
            if (press == null)
                return;
            _press = null;
            press.Cancel();
            _element.Opacity = _restOpacity;
            _element.Scale = _restScale;
        }
    }
}
