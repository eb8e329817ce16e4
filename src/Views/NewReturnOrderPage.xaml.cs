/*
 * Sets up a page whose binding context is a new NewReturnOrderViewModel built from the
 * pending-return view model passed in, and keeps the additemsquantity entry limited to text that
 * parses as a decimal. Leaving the page turns the master-detail swipe gesture back on.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;
using ZenreVo.Models;
using Font = Xamarin.Forms.Font;
using AutoMapper;
using Rg.Plugins.Popup.Services;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewReturnOrderPage : ContentPage
    {
        public NewReturnOrderPage(ReturnPendingViewModel returnPendingViewModel)
        {
            InitializeComponent();
            BindingContext = new NewReturnOrderViewModel(returnPendingViewModel);
        }

        void Handle_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
        {

        }

        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(additemsquantity.Text))
            {
                decimal result;
                // TryParse follows the current culture, so "12.5" passes and "1a" fails.
                bool isnumeric = decimal.TryParse(additemsquantity.Text, out result);
                if (additemsquantity.Text.Length == 0)
                {
                    additemsquantity.Text = "";
                    return;
                }
                // A lone invalid character such as "x" is cleared.
                if (additemsquantity.Text.Length == 1)
                {
                    if (isnumeric == false)
                    {
                        additemsquantity.Text = "";
                        return;
                    }
                }
                else if (isnumeric == false)
                {
                    // Longer invalid text reverts to the previous value, so typing "x" after "12"
                    // restores "12".
                    additemsquantity.Text = e.OldTextValue;
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            ((Application.Current.MainPage as MasterDetailPage)).IsGestureEnabled = true;
        }
    }
}
