// Stand-in for the Refractored.XamForms.PullToRefresh package (not served here): only the members this app calls.
using System.Windows.Input;
using Xamarin.Forms;

namespace Refractored.XamForms.PullToRefresh
{
    /// <summary>
    /// A ContentView the user can pull down to refresh. Nothing is drawn here: Refresh() is the
    /// pull gesture.
    /// </summary>
    public class PullToRefreshLayout : ContentView
    {
        public static readonly BindableProperty IsPullToRefreshEnabledProperty =
            BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(PullToRefreshLayout), true);

        public static readonly BindableProperty IsRefreshingProperty =
            BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(PullToRefreshLayout), false,
                BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty =
            BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(PullToRefreshLayout), null);

        public static readonly BindableProperty RefreshColorProperty =
            BindableProperty.Create(nameof(RefreshColor), typeof(Color), typeof(PullToRefreshLayout), Color.Default);

        public bool IsPullToRefreshEnabled
        {
            get { return (bool)GetValue(IsPullToRefreshEnabledProperty); }
            set { SetValue(IsPullToRefreshEnabledProperty, value); }
        }

        /// <summary>True while the refresh spinner shows. Two-way by default, so the pull reaches the view model.</summary>
        public bool IsRefreshing
        {
            get { return (bool)GetValue(IsRefreshingProperty); }
            set { SetValue(IsRefreshingProperty, value); }
        }

        public ICommand RefreshCommand
        {
            get { return (ICommand)GetValue(RefreshCommandProperty); }
            set { SetValue(RefreshCommandProperty, value); }
        }

        public Color RefreshColor
        {
            get { return (Color)GetValue(RefreshColorProperty); }
            set { SetValue(RefreshColorProperty, value); }
        }

        /// <summary>
        /// The user's pull-down. It starts a refresh only when pulling is enabled, no refresh is
        /// already running, and RefreshCommand is set and can execute: then IsRefreshing becomes
        /// true and RefreshCommand runs. Returns whether a refresh was started.
        /// </summary>
        public bool Refresh()
        {
            ICommand command = RefreshCommand;
            if (!IsPullToRefreshEnabled || IsRefreshing || command == null || !command.CanExecute(null))
                return false;
            IsRefreshing = true;
            command.Execute(null);
            return true;
        }
    }
}
