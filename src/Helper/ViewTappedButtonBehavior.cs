/*
 * Adds a tap recognizer to a view, plays the chosen animation when the view is tapped, then runs
 * the bound command if it can execute. OnAttachedTo and OnDetachingFrom pair up: the view
 * reference, the tap handler and the context mirror are set in one and undone in the other. The
 * behavior copies the view's BindingContext and follows its changes, so Command and
 * CommandParameter can bind to the view's data.
 */
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenreVo.Helper
{
    /// <summary>
    /// Runs a command when the view it is attached to is tapped, after a short animation of the
    /// chosen type.
    /// </summary>
    public class ViewTappedButtonBehavior : Behavior<View>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ViewTappedButtonBehavior));
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(ViewTappedButtonBehavior));
        /// <summary>
        /// Fade is used when AnimationType is never set.
        /// </summary>
        public static readonly BindableProperty AnimationTypeProperty = BindableProperty.Create(nameof(AnimationType), typeof(AnimationType), typeof(ViewTappedButtonBehavior), AnimationType.Fade);

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public AnimationType AnimationType
        {
            get { return (AnimationType)GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        /// <summary>
        /// Set in OnAttachedTo and cleared in OnDetachingFrom; both event handlers read it.
        /// </summary>
        View view;
        readonly TapGestureRecognizer tapGesture = new TapGestureRecognizer();

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            view = bindable;
            // The behavior takes the view's BindingContext so that its bindings resolve.
            BindingContext = bindable.BindingContext;
            // Keeps the copied context current when the view's BindingContext is replaced later.
            bindable.BindingContextChanged += OnViewBindingContextChanged;
            tapGesture.Tapped += OnViewTapped;
            bindable.GestureRecognizers.Add(tapGesture);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            // Each step of OnAttachedTo is undone here, so the view holds no handler or recognizer
            // of this behavior after detaching.
            bindable.GestureRecognizers.Remove(tapGesture);
            tapGesture.Tapped -= OnViewTapped;
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            view = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, System.EventArgs e)
        {
            BindingContext = view.BindingContext;
        }

        async void OnViewTapped(object sender, System.EventArgs e)
        {
            // Each case awaits both halves, so the view is back at rest before the command runs;
            // Fade, for example, takes 100 ms down to 0.3 opacity plus 100 ms back. A value not
            // listed skips straight to the command.
            switch (AnimationType)
            {
                case AnimationType.Fade:
                    await view.FadeTo(0.3, 100);
                    await view.FadeTo(1, 100);
                    break;
                case AnimationType.FlipHorizontal:
                    await view.RotateYTo(180, 100);
                    await view.RotateYTo(0, 100);
                    break;
                case AnimationType.FlipVertical:
                    await view.RotateXTo(180, 100);
                    await view.RotateXTo(0, 100);
                    break;
                case AnimationType.Rotate:
                    await view.RotateTo(360, 200);
                    // RotateTo leaves Rotation at 360, so resetting it to 0 lets the next tap spin
                    // a full turn again rather than animate from 360 to 360.
                    view.Rotation = 0;
                    break;
                case AnimationType.Scale:
                    await view.ScaleTo(0.9, 100);
                    await view.ScaleTo(1, 100);
                    break;
                case AnimationType.Shake:
                    // Left 10 units, right 10, then back to 0, 50 ms each: 150 ms in all.
                    await view.TranslateTo(-10, 0, 50);
                    await view.TranslateTo(10, 0, 50);
                    await view.TranslateTo(0, 0, 50);
                    break;
            }
            // Checked after the animation, so CanExecute is read as it stands once the animation
            // ends; the same CommandParameter goes to both calls.
            if (Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
