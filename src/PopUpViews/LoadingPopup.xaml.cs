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
            // A tap around the indicator is handled here, so it does not close the popup.
            return true;
        }
    }
}
