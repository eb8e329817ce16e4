/*
 * Drives the Clients screens against the backend store. Each test signs in, opens Clients from the
 * menu with OpenClients, and then reaches one of the following: a client's tabbed orders page
 * through OpenClient, an order's details page, the filter popup or the Targets page. Tests change
 * the backend store under its Sync lock and switch Connectivity.NetworkAccess to move between the
 * online and offline paths. Loads are asynchronous and show a loading popup, so tests wait on
 * view-model state together with an empty popup stack. Offline expectations depend on what an
 * earlier online step in the same test kept locally.
 */
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;

namespace ZenreVo.Tests
{
    public class ClientsTests
    {
        [Fact]
        public async Task Clients_lists_the_users_clients_with_type_and_active_orders_and_pulling_reloads_also_after_opening_offline()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var clients = await OpenClients(run);
                // The five seeded names are expected in alphabetical order. The same order is why
                // the added Aundh Pet Care is expected at index 0 after the refresh.
                Assert.Equal(new[] { "City Pet Hospital", "Deccan Agro Distributors", "Green Pastures Dairy", "Shree Medical Stores", "Sunrise Veterinary Clinic" },
                    clients.ClientsList.Select(c => c.Name));
                // Client 102 is a direct Doctor client with one active order, and 101 has none.
                // The orders tests rely on the same split: 102 gets a pending-payments tab and 101
                // an order-history tab.
                var dairy = clients.ClientsList.Single(c => c.Id == 102);
                Assert.Equal(("Doctor", 1, true), (dairy.ClientType, dairy.ActiveOrders, dairy.IsDirectClient.Value));
                Assert.Equal(0, clients.ClientsList.Single(c => c.Id == 101).ActiveOrders);

                // Writes to the backend store are made under its Sync lock so they do not
                // interleave with a request the backend is serving.
                lock (global::Backend.BackendServer.Store.Sync)
                {
                    // The new client is given no id, so the test finds it by name after the
                    // reload.
                    global::Backend.BackendServer.Store.Add("clients", new JsonObject
                    {
                        ["name"] = "Aundh Pet Care", ["areaId"] = 1, ["divisionIds"] = new JsonArray(1), ["clientTypeId"] = 1, ["clientSubTypeId"] = 1, ["isDirectClient"] = false,
                    });
                }
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // Six rows alone is not enough to wait for. The refresh shows a loading popup, and
                // the steps that follow open menus, so the popup stack must also be empty.
                await AppRun.WaitFor(() => clients.ClientsList.Count == 6 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Aundh Pet Care", clients.ClientsList[0].Name);

                // Opened offline, the list shows once a pull after the connection returns loads it.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // Menu entry 25 is the one OpenClients uses. Opened with no network, the fresh
                // view model shows its no-data state at once, with no wait.
                run.OpenMenu(25);
                var offline = (ClientsViewModel)run.CurrentPage.BindingContext;
                Assert.True(offline.IsNoDataFound);
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // The null-conditional covers a list that the offline open may have left unset.
                await AppRun.WaitFor(() => offline.ClientsList?.Count == 6 && PopupNavigation.Instance.PopupStack.Count == 0);
                // After a successful pull the two flags swap: the list shows and the no-data state
                // clears.
                Assert.True(offline.IsClientvisible);
                Assert.False(offline.IsNoDataFound);
            });
        }

        [Fact]
        public async Task Filter_offers_types_and_sub_types_kept_for_offline_and_narrows_the_list_by_them_and_name()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var clients = await OpenClients(run);
                // FilterCommand pushes a ClientsFilterPopup, and its view model is taken from the
                // topmost popup.
                clients.FilterCommand.Execute(null);
                var filter = (ClientsFilterPopupViewModel)Assert.IsType<ClientsFilterPopup>(PopupNavigation.Instance.PopupStack.Last()).BindingContext;
                // The wait covers the popup's lists and also the copies kept in LocalManager under
                // ClientTypeList and ClientSubTypeList. The offline check at the end reads those
                // copies.
                await AppRun.WaitFor(() => filter.ClientTypesList.Count == 3 && filter.ClientSubTypeList.Count == 3
                    && LocalManager<DropDownListModel>.Instance.ReadListOfData("ClientTypeList").Count == 3
                    && LocalManager<DropDownListModel>.Instance.ReadListOfData("ClientSubTypeList").Count == 3);

                // Doctor with Veterinarian narrows the five clients to three.
                filter.SelectedClientType = filter.ClientTypesList.Single(t => t.Text == "Doctor");
                filter.SelectedClientSubType = filter.ClientSubTypeList.Single(t => t.Text == "Veterinarian");
                filter.SubmitClientFilter.Execute(null);
                await AppRun.WaitFor(() => clients.ClientsList.Count == 3);
                Assert.Equal(new[] { "City Pet Hospital", "Green Pastures Dairy", "Sunrise Veterinary Clinic" }, clients.ClientsList.Select(c => c.Name));
                // The second submit runs on the same view model, so the type and sub-type chosen
                // above stay set. 'pet' finds 'City Pet Hospital', so the name match ignores case.
                filter.ClientNametxt = "pet";
                filter.SubmitClientFilter.Execute(null);
                await AppRun.WaitFor(() => clients.ClientsList.Count == 1);
                Assert.Equal("City Pet Hospital", clients.ClientsList[0].Name);

                // Offline the choices come from what was kept.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // The popup is built directly rather than through FilterCommand. Its choices are
                // asserted with no wait, so they must be filled as soon as the view model is
                // created.
                var offline = (ClientsFilterPopupViewModel)new ClientsFilterPopup(clients).BindingContext;
                Assert.Equal(new[] { "Doctor", "Retailer", "Distributor" }, offline.ClientTypesList.Select(t => t.Text));
                Assert.Equal(new[] { "Veterinarian", "Pharmacy", "Stockist" }, offline.ClientSubTypeList.Select(t => t.Text));
            });
        }

        [Fact]
        public async Task A_clients_orders_show_active_orders_with_pending_payments_or_order_history_and_open_new_order_and_payment()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var clients = await OpenClients(run);
                // Client 102's second tab is a ClientPendingPaymentsPage. Client 101 further down
                // gets a ClientOrderHistoryPage in the same place, so the second tab depends on
                // the client.
                var orders = await OpenClient(run, clients, 102);
                Assert.IsType<ClientPendingPaymentsPage>(((TabbedPage)run.CurrentPage).Children[1]);
                // CurrentOutStanding is the sum of the four pending invoices: 7000 + 4000 + 3500 +
                // 2400 = 16900. The invoices are expected largest amount first.
                await AppRun.WaitFor(() => orders.ActiveOrdersList.Count == 1 && orders.PendingPaymentsList.Count == 4);
                Assert.Equal(("ORD-2025-0501-1", "02 Jun 2025", "Pending"), (orders.ActiveOrdersList[0].SubOrderNumber, orders.ActiveOrdersList[0].OrderDate, orders.ActiveOrdersList[0].StatusName));
                // Division holds the client's division names joined with a comma and a space.
                Assert.Equal(("Pune", "Animal Health, Nutrition", 16900m), (orders.HQ, orders.Division, orders.CurrentOutStanding));
                Assert.Equal(new[] { "INV-2025-0101 7000", "INV-2025-0201 4000", "INV-2025-0102 3500", "INV-2025-0202 2400" }, orders.PendingPaymentsList.Select(p => $"{p.InvoiceNo} {p.OutstandingAmount:0}"));

                // Each command pushes its page, and popping it returns to the tabbed page.
                orders.OpenAddNewOrderPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is NewsOrderPage);
                await run.CurrentPage.Navigation.PopAsync();
                orders.OpenAddNewPaymentPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is NewCollectionPage);
                await run.CurrentPage.Navigation.PopAsync();
                // The extra pop leaves the tabbed page for the clients list, so OpenClient can
                // select the next client from there.
                await run.CurrentPage.Navigation.PopAsync();
                // Loading popups from the pages returned to must be gone before the next client is
                // opened.
                await AppRun.PopupsClosed();

                var other = await OpenClient(run, clients, 101);
                Assert.IsType<ClientOrderHistoryPage>(((TabbedPage)run.CurrentPage).Children[1]);
                // IsNoDataFoundActive is set while the history holds one order. This matches the
                // zero active orders the first test expects for 101.
                await AppRun.WaitFor(() => other.OrderHistoryList.Count == 1 && other.IsNoDataFoundActive);
                Assert.Equal(("ORD-2025-0480-1", "Dispatched and delivered"), (other.OrderHistoryList[0].SubOrderNumber, other.OrderHistoryList[0].StatusName));
                Assert.Equal(("Pune", "Animal Health"), (other.HQ, other.Division));
            });
        }

        [Fact]
        public async Task An_orders_lines_show_and_offline_the_lines_kept_the_last_time_for_that_order()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var clients = await OpenClients(run);
                var orders = await OpenClient(run, clients, 102);
                await AppRun.WaitFor(() => orders.ActiveOrdersList.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                // The list view is found by name in the first tab so the test can select a row by
                // setting SelectedItem, as a tap would.
                var list = ((Page)((TabbedPage)run.CurrentPage).Children[0]).FindByName<ListView>("ActiveOrdersListView");

                // Selecting the row pushes ClientOrderDetailsPage, which loads the order's two
                // lines online. This visit is what gives the offline step below something to show.
                list.SelectedItem = orders.ActiveOrdersList[0];
                await AppRun.WaitFor(() => run.CurrentPage is ClientOrderDetailsPage);
                var details = (ClientOrderDetailsViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => details.OrderedItemsList.Count == 2);
                Assert.Equal(("Green Pastures Dairy", "Demo Pharma (Direct)", "Pending"), (details.ClientName, details.SellerName, details.CurrentStatus));
                Assert.Equal(new[] { "Dewormex 500 Tablet 50", "MilkBoost Feed Premix 1 kg 20" }, details.OrderedItemsList.Select(i => $"{i.Item} {i.Quantity:0}"));
                // The details load shows a popup that must close before the page is popped.
                await AppRun.PopupsClosed();
                await run.CurrentPage.Navigation.PopAsync();

                // Offline, selecting the same row again is expected to show the two lines from the
                // earlier online visit to this order.
                Connectivity.NetworkAccess = NetworkAccess.None;
                list.SelectedItem = orders.ActiveOrdersList[0];
                await AppRun.WaitFor(() => run.CurrentPage is ClientOrderDetailsPage);
                var offline = (ClientOrderDetailsViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => offline.OrderedItemsList.Count == 2);
                Assert.Equal(new[] { "Dewormex 500 Tablet 50", "MilkBoost Feed Premix 1 kg 20" }, offline.OrderedItemsList.Select(i => $"{i.Item} {i.Quantity:0}"));
                await AppRun.PopupsClosed();
                await run.CurrentPage.Navigation.PopAsync();
                // Two pops go from the details page back past the tabbed page to the clients list.
                await run.CurrentPage.Navigation.PopAsync();

                // Another order, listed online but never opened, keeps none of those lines offline.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                // Client 101's history is loaded online, but the network is cut before its order
                // is opened. Its lines are therefore never loaded.
                var other = await OpenClient(run, clients, 101);
                await AppRun.WaitFor(() => other.OrderHistoryList.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Connectivity.NetworkAccess = NetworkAccess.None;
                ((Page)((TabbedPage)run.CurrentPage).Children[1]).FindByName<ListView>("OrderHistoryListView").SelectedItem = other.OrderHistoryList[0];
                await AppRun.WaitFor(() => run.CurrentPage is ClientOrderDetailsPage);
                await AppRun.PopupsClosed();
                // The details page still opens offline for the unvisited order. Its line list is
                // empty rather than holding the lines kept for 102's order.
                Assert.Empty(((ClientOrderDetailsViewModel)run.CurrentPage.BindingContext).OrderedItemsList);
            });
        }

        [Fact]
        public async Task Targets_show_the_first_titles_products_with_target_and_achieved_then_the_chosen_one_or_the_no_targets_and_no_data_states_and_a_refusal_closes_the_loading_popup()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // Menu entry 20 opens the Targets page. ListOfTarget stays null until loaded,
                // hence the null check in the wait.
                run.OpenMenu(20);
                var targets = (TargetViewModel)Assert.IsType<TargetPage>(run.CurrentPage).BindingContext;
                await AppRun.WaitFor(() => targets.ListOfTarget != null && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal(new[] { "June 2025", "Q1 2025-26" }, targets.ListOfTargetTitle.Select(t => t.Text));
                // The first title is selected on open, and its products load with it.
                Assert.Equal("June 2025", targets.TargetTitleSelected.Text);
                // Achieved: the user's orders that were neither cancelled nor rejected, approved quantity first.
                Assert.Equal(new[] { "Dewormex 500 Tablet 400 80", "Calcivet Injection 100 ml 120 10", "MilkBoost Feed Premix 1 kg 200 100" },
                    targets.ListOfTarget.Select(t => $"{t.Product} {t.Target} {t.Achieved}"));

                // Setting TargetTitleSelected reloads the list for that title. Q1 2025-26 has only
                // Dewormex, with a target of 1200 but the same achieved 80 as under June 2025.
                targets.TargetTitleSelected = targets.ListOfTargetTitle[1];
                await AppRun.WaitFor(() => targets.ListOfTarget.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Dewormex 500 Tablet 1200 80", $"{targets.ListOfTarget[0].Product} {targets.ListOfTarget[0].Target} {targets.ListOfTarget[0].Achieved}");

                // Every target row of user 1 is removed so the next open finds none. ToList copies
                // the matches first, so the section is not changed while it is being enumerated.
                lock (global::Backend.BackendServer.Store.Sync)
                {
                    var section = global::Backend.BackendServer.Store.Section("targets");
                    foreach (var mine in global::Backend.BackendServer.Store.Where("targets", "userId", 1).ToList())
                        section.Remove(mine);
                }
                run.OpenMenu(20);
                var none = (TargetViewModel)run.CurrentPage.BindingContext;
                // An empty answer from the server sets IsNoTargetsFound and hides the details. The
                // offline open below sets IsNoDataFound instead.
                await AppRun.WaitFor(() => none.IsNoTargetsFound && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.False(none.IsTargateDetailVisible);

                Connectivity.NetworkAccess = NetworkAccess.None;
                run.OpenMenu(20);
                var offline = (TargetViewModel)run.CurrentPage.BindingContext;
                // Offline, the no-data state is set as soon as the page opens, with no wait.
                Assert.True(offline.IsNoDataFound);
                Assert.False(offline.IsTargateDetailVisible);

                // A refused title list closes the loading popup.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                // Revoking the stored token makes the backend refuse the next request. The test
                // then checks only that the loading popup does not stay open.
                run.Store.RevokeToken(LocalManager<UserModel>.Instance.ReadListOfData("userprofile")[0].Token);
                run.OpenMenu(20);
                await AppRun.PopupsClosed();
            });
        }

        /// <summary>Opens Clients and returns its view model once the list has loaded.</summary>
        private static async Task<ClientsViewModel> OpenClients(AppRun run)
        {
            run.OpenMenu(25);
            var clients = (ClientsViewModel)Assert.IsType<ClientsPage>(run.CurrentPage).BindingContext;
            // At least one row and no popup together mean the first load has finished. Callers
            // also rely on the seeded client ids being in the list.
            await AppRun.WaitFor(() => clients.ClientsList.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0);
            return clients;
        }

        /// <summary>Taps a client of the list and returns the view model of its orders page.</summary>
        private static async Task<ClientsOrdersTabbedPageViewModel> OpenClient(AppRun run, ClientsViewModel clients, long id)
        {
            // Runs the row's ItemSelectedCommand, which navigates to ClientsOrdersTabbedPage. The
            // view model is read only once that page is current.
            clients.ClientsList.Single(c => c.Id == id).ItemSelectedCommand.Execute(null);
            await AppRun.WaitFor(() => run.CurrentPage is ClientsOrdersTabbedPage);
            return (ClientsOrdersTabbedPageViewModel)run.CurrentPage.BindingContext;
        }
    }
}
