using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyVisitsView : ContentPage
    {
        MyVisitsViewModel _myVisitsViewModel   ;

        public MyVisitsView()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, true);

            BindingContext = _myVisitsViewModel; 

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A new view model on every appearance, so month, list and refresh state reset each
            // time the page is shown.
            BindingContext = new MyVisitsViewModel();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        void DatePickerHandle_Tapped(object sender, EventArgs e)
        {
            // Focusing the picker opens its dialog, letting a tap anywhere on the icon row choose
            // the month.
            MonthAndYearDatePicker.Focus();
        }

        protected override bool OnBackButtonPressed()
        {
            var myMasterDetail = Application.Current.MainPage as MasterDetailPage; // get main page.
            myMasterDetail.IsPresented = false; // close the menu of master detail
            // Back swaps the detail for a fresh dashboard stack instead of popping this page.
            myMasterDetail.Detail = new NavigationPage(new Dashboard()); //go to dashboard. 

            // True marks the press handled, so default back handling does not run as well.
            return true;
        }

    }
}
