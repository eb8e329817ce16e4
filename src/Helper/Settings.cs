using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace ZenreVo.Helper
{
    /// <summary>
    /// App-wide settings: the backend's address, the maps service's host, and the checks that the
    /// view models make before a call.
    /// </summary>
    public class Settings
    {
        public static string BaseUrl { get; set; } = "http://127.0.0.1:5080";

        /// <summary>
        /// Scheme and host of the maps web service; the three maps calls of APIManager read it.
        /// </summary>
        public static string MapsHost { get; set; } = "https://maps.googleapis.com";

        static Settings _instance;
        public static Settings Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Settings();
                }
                return _instance;
            }
        }

        public bool IsInternetAvailable()
        {
            return Connectivity.NetworkAccess == NetworkAccess.Internet;
        }

        public bool IsPopupStackContains()
        {
            return PopupNavigation.Instance.PopupStack.Count > 0;
        }
    }
}
