/*
 * Shows a visit check-in popup bound to a VisitScheduleViewModel in "CheckIn" mode, closed by the
 * back button or a background tap.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitCheckInPopup : PopupPage
    {
        public VisitCheckInPopup(Models.VisitScheduleListModel visitScheduleListModel)
        {
            InitializeComponent();
            BindingContext = new VisitScheduleViewModel(visitScheduleListModel, "CheckIn");
        }
        /// <summary>
        /// Leaves BindingContext unset, so XAML bindings have no source.
        /// </summary>
        public VisitCheckInPopup()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override void OnAppearingAnimationEnd()
        {
            // Fades content to full opacity over 250 ms.
            Content.FadeTo(1, 250);

        }
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(1, 250);
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press handled, so no page navigation follows.
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return true;
        }
        protected override bool OnBackgroundClicked()
        {
            // Returning false stops the library's own background-click close after this pop.
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return false;
        }
    }
}
