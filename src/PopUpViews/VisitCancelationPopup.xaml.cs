/*
 * A popup page that takes one of three objects as its BindingContext, so its XAML bindings resolve
 * against whichever one is passed. The cancel tap, the hardware back button and a tap outside the
 * content each pop it from the main page's popup stack. Another tapped element hands focus to the
 * picker.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using ZenreVo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitCancelationPopup : PopupPage
    {
        MyVisitsViewModel myVisitsViewModel;
        Models.VisitScheduleListModel visitScheduleListModel;
        public VisitCancelationPopup( MyVisitsViewModel myVisitsViewModel)
        {
            InitializeComponent();

            BindingContext = myVisitsViewModel;
        }
        public VisitCancelationPopup(Models.VisitScheduleListModel visitScheduleListModel)
        {
            InitializeComponent();

            BindingContext = visitScheduleListModel;
        }
        public VisitCancelationPopup(VisitScheduleViewModel visitScheduleViewModel)
        {
            InitializeComponent();

            BindingContext = visitScheduleViewModel;
        }
        private void OnCancel_Tapped(object sender, EventArgs e)
        {
            // PopPopupAsync is not awaited, so the handler returns before the popup's closing
            // animation finishes.
            Application.Current.MainPage.Navigation.PopPopupAsync();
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
            // Once the appearing animation ends, the content is faded to full opacity.
            Content.FadeTo(1);
        }
        protected override void OnDisappearingAnimationBegin()
        {
            Content.FadeTo(1);
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            // Returning true marks the back press as handled, so the page under the popup is not
            // navigated back as well.
            return true;
        }

        /// <summary>
        /// Returning false after popping here keeps the outside tap from closing the popup a second
        /// time.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return false;
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
            // Focusing the picker opens its selection list, so a tap on this element opens the
            // picker.
            picker.Focus();
        }
    }
}
