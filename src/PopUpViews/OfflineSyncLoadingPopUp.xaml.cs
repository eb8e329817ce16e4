using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    /// <summary>
    /// Busy indicator with a "syncing" text, shown while offline data is uploaded or refreshed.
    /// The caller that pushed it pops it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineSyncLoadingPopUp : PopupPage
    {
        public OfflineSyncLoadingPopUp()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is swallowed, so the popup stays until the sync is done.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }
    }
}
