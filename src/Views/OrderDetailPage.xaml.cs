/*
 * Displays one order by binding the page to a view model built from it, and turns the main page's
 * swipe gesture back on whenever this page leaves.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailPage : ContentPage
    {
        public OrderDetailPage(OrderModel orderdetail)
        {
            InitializeComponent();
            BindingContext = new OrderDetailViewModel(orderdetail);
        }
        /// <summary>
        /// Runs on every disappearance, including when another page is pushed on top, so the
        /// gesture is re-enabled then too.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (Xamarin.Forms.Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
        }
    }
}
