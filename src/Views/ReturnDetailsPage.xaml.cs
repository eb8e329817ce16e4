/*
 * Displays one return order by binding the page to a ReturnDetailsViewModel built from the given
 * list item.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnDetailsPage : ContentPage
    {
        public ReturnDetailsPage(ReturnOrderListViewModel value)
        {
            InitializeComponent();
            BindingContext = new ReturnDetailsViewModel(value);
        }

        /// <summary>
        /// On leaving, turns on the swipe gesture of the app's MasterDetailPage main page, so its
        /// side menu can be swiped open.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
        }
    }
}
