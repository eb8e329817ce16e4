using System;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    /// <summary>
    /// The colour legend of the visit list: what its lists, its bar colours and its status labels
    /// mean.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitScheduleInformationPopup : PopupPage
    {
        public VisitScheduleInformationPopup()
        {
            InitializeComponent();
        }

        private void OnClose_Tapped(object sender, EventArgs e)
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return false;
        }
    }
}
