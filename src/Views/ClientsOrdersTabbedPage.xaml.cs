/*
 * Shows one client's orders as two tabs that share a single view model. The second tab depends on
 * whether the client is direct. Leaving the page turns the main menu's swipe gesture back on.
 */
using System;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientsOrdersTabbedPage : TabbedPage
    {
        /// <summary>
        /// Both child pages get this one instance, so they work on the same state.
        /// </summary>
        ClientsOrdersTabbedPageViewModel _clientsOrdersTabbedPageViewModel;

        public ClientsOrdersTabbedPage(ClientsListModel clientsListModel)
        {
            InitializeComponent();

            _clientsOrdersTabbedPageViewModel = new ClientsOrdersTabbedPageViewModel(clientsListModel,"ClientOrders");
            BindingContext = _clientsOrdersTabbedPageViewModel;
            Title = clientsListModel.Name;
            Children.Add(new ClientActiveOrdersPage(_clientsOrdersTabbedPageViewModel));

            // Direct clients get a pending-payments tab and all others an order-history tab, so
            // the page always has exactly two tabs.
            if (Convert.ToBoolean(clientsListModel.IsDirectClient))
                Children.Add(new ClientPendingPaymentsPage(_clientsOrdersTabbedPageViewModel));
            else
                Children.Add(new ClientOrderHistoryPage(_clientsOrdersTabbedPageViewModel));
        }

        protected override void OnDisappearing()
        {
            // Requires the app's MainPage to be a MasterDetailPage.
            base.OnDisappearing();
            (Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
        }
    }
}
