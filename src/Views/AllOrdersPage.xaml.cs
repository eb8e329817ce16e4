using System.Collections.Generic;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AllOrdersPage : ContentPage
    {
        /// <summary>
        /// Orders handed in by the filter popup; null when the page lists all orders itself.
        /// </summary>
        List<OrderModel> filteredOrdersList;

        public AllOrdersPage()
        {
            InitializeComponent();
            orderListView.ItemSelected += (s, e) =>
            {
                // Clearing the selection below raises ItemSelected again with null; this guard
                // stops that second call from looping.
                if (e.SelectedItem == null)
                    return;
                ((ListView)s).SelectedItem = null;
            };
        }

        /// <summary>
        /// Shows the orders the filter popup fetched, instead of loading all orders.
        /// </summary>
        public AllOrdersPage(List<OrderModel> ordersList) : this()
        {
            Title = "Orders";
            filteredOrdersList = ordersList;
            this.BindingContext = new AllOrdersViewModel(ordersList);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Without a filtered list, a fresh view model is bound on every appearance, so the
            // list reloads each time.
            if (filteredOrdersList == null)
                this.BindingContext = new AllOrdersViewModel(0);
        }
    }
}
