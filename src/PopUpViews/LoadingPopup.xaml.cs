using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    /// <summary>
    /// Busy indicator shown over the page while a call runs. The caller that pushed it pops it.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPopup : PopupPage
    {
        public LoadingPopup()
        {
            InitializeComponent();
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is swallowed, so the popup stays until the call it covers is done.
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            // False keeps the popup open on a tap around the indicator.
            return false;
        }
    }
}
