using Xamarin.Forms;

namespace ZenreVo.Helper
{
    /// <summary>
    /// State shared between pages: the back-press count of the visit list and whether the route
    /// still needs GPS tracking.
    /// </summary>
    public static class CommonHelper
    {
        public static int BackCount { get; set; }
        public static bool RequireGPSToTrack { get; set; }

        public static void ShowWarningMessage(string message)
        {
            Application.Current.MainPage.DisplayAlert("Alert", message, "OK");
        }
    }
}
