/*
 * A visit-scheduling popup binds to the shared schedule view model and fades its content in. Once
 * the opening animation ends, it runs the model's client selection command. The back button closes
 * every open popup, while a background tap closes only this one.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;

namespace ZenreVo.PopUpViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddVisitPopup : PopupPage
    {
        VisitScheduleViewModel _visitScheduleViewModel;
        public AddVisitPopup(VisitScheduleViewModel visitScheduleViewModel)
        {
            InitializeComponent();
            _visitScheduleViewModel = visitScheduleViewModel;
            BindingContext = _visitScheduleViewModel;
        }
        #region -- Overrides --
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        #endregion
        #region -- Public helpers --  

        // Invoked when a page animation is finished.
        protected override void OnAppearingAnimationEnd()
        {
            Content.FadeTo(1, 250);
            // Running the command only after the opening animation finishes means it starts once
            // the popup is fully shown. The popup itself is passed as the command parameter.
            _visitScheduleViewModel.clientSelectCommand.Execute(this);
        }

        // Invoked when a page is about to start disappearing animation.
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(1, 250);
        }

        // Invoked on every press of the hardware back button.
        protected override bool OnBackButtonPressed()
        {         
                Application.Current.MainPage.Navigation.PopAllPopupAsync();
            // Returning true marks the back press as handled, so the page beneath does not also
            // react to it.
            return true;
        }

        // Invoked when the background is clicked.
        protected override bool OnBackgroundClicked()
        {
                Application.Current.MainPage.Navigation.PopPopupAsync();
                // The popup is already popped explicitly above. Returning false keeps the plugin
                // from closing it a second time.
                return false;
        }
        #endregion
    }
}
