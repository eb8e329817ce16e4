/*
 * Drives the order screens end to end inside an in-process app run. Each test signs in, works the
 * view models and suggestion popups as a user would, then checks the view-model state and the
 * backend store's "orders" collection. Pick, ShowTab and ShownOrders are shared helpers: Pick
 * narrows the top popup to one row and taps it, and ShownOrders waits until an orders page has its
 * list and no popup is open. Platform.Phone.Alerts keeps the alerts in the order they were raised,
 * so tests wait on its count and read refusals by position. Setting Connectivity.NetworkAccess
 * switches the app into its offline path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Backend;
using static Backend.Store;

namespace ZenreVo.Tests
{
    public class OrdersTests
    {
        /// <summary>Types into the open suggestion popup's search box and taps the one row left.</summary>
        static void Pick(string text)
        {
            // The popup must be the top of the popup stack; IsType fails if another popup type is
            // on top, and Last throws if the stack is empty.
            var popup = Assert.IsType<SuggetionListPopup>(PopupNavigation.Instance.PopupStack.Last());
            // Setting the search text filters the suggestion rows, so callers pass a fragment that
            // matches exactly one row.
            popup.FindByName<Entry>("SearchEntry").Text = text;
            var list = popup.FindByName<ListView>("SuggestionList");
            // More than one match fails here rather than tapping an arbitrary row.
            Assert.Single(list.ItemsSource.Cast<object>());
            // The tap raises the list's item-tapped handling for row 0, and that selection must
            // close the popup. Pick therefore fails if a selection leaves a popup open or opens
            // another one.
            list.NotifyRowTapped(0, null);
            Assert.Empty(PopupNavigation.Instance.PopupStack);
        }

        /// <summary>Taps a tab: the tab shown before disappears and the tapped one appears.</summary>
        static Page ShowTab(TabbedPage tabs, int index)
        {
            // Changing CurrentPage fires the page-change events that load a tab, and the returned
            // page is what ShownOrders then waits on.
            tabs.CurrentPage = tabs.Children[index];
            return tabs.CurrentPage;
        }

        /// <summary>The orders view model of the page (or tab) once its list has come.</summary>
        static async Task<AllOrdersViewModel> ShownOrders(AppRun run, Page tab = null)
        {
            // When no tab is given, the run's current page is checked. An empty popup stack is
            // also required, so the wait does not end while a popup opened during loading is still
            // shown.
            await AppRun.WaitFor(() => (tab ?? run.CurrentPage).BindingContext is AllOrdersViewModel list && list.OrdersList != null
                && PopupNavigation.Instance.PopupStack.Count == 0);
            // The binding context is read again because the pattern variable inside the lambda is
            // not visible here.
            return (AllOrdersViewModel)(tab ?? run.CurrentPage).BindingContext;
        }

        [Fact]
        public async Task New_order_for_a_direct_client_takes_a_depot_line_and_is_stored_and_listed()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var order = await run.OpenNewOrder();

                // Opens the client picker.
                order.OpenPopUpCommand.Execute(null);
                Pick("Green Pastures");
                // Picking a direct client shows the depot field and fills in the company's direct
                // seller, so this path needs no seller pick.
                Assert.True(order.IsDepotVisible);
                Assert.Equal("Demo Pharma (Direct)", order.SellerNameForNewOrder);

                order.OpenPopUpCommandForItemSeletion.Execute(null);
                Pick("Dewormex 500 Tablet");
                // The depot picker is used because the client is direct. A non-direct client shows
                // seller stock instead, as a later test checks.
                order.OpenSelectDepotPopUpCommand.Execute(null);
                Pick("DEP-PUN");
                // Stock for the chosen product and depot loads asynchronously. Waiting for the
                // exact value proves the stock belongs to this product at this depot.
                await AppRun.WaitFor(() => order.DepotStockForAddItem == "800");
                // Quantity is entered as text, as from the entry field.
                order.QuantityForAddItem = "12";
                order.AddItemAddCommand.Execute(null);
                var line = Assert.Single(order.AddedItemsList);
                // The line carries product 301, quantity 12 and depot id 1, which shows that the
                // depot chosen by its code reaches the line as an id.
                Assert.Equal((301L, 12m, 1L), (line.ProductId, line.Quantity, line.DepotId.Value));

                // A successful submit navigates to the orders list page, and the wait below
                // depends on that navigation.
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage);
                var list = await ShownOrders(run);
                Assert.Contains(("Alert", "Order added successfully"), Platform.Phone.Alerts);

                // The last stored order is the new one, with user 1, client 102, seller 201 and
                // status 2.
                var stored = run.Backend.GetStore().All("orders").Last();
                Assert.Equal((1L, 102L, 201L, 2L), (Long(stored["userId"]).Value, Long(stored["clientId"]).Value, Long(stored["sellerId"]).Value, Long(stored["statusId"]).Value));
                var item = (JsonObject)Assert.Single((JsonArray)stored["items"]);
                Assert.Equal((301L, 12m, 1L), (Long(item["productId"]).Value, Dec(item["quantity"]).Value, Long(item["depotId"]).Value));
                var shown = list.OrdersList.First();
                // The newest order comes first in the list. Its SubOrderId is the stored id as a
                // string, and status 2 is shown as "Pending".
                Assert.Equal((Str(stored["id"]), "Green Pastures Dairy", "Pending"), (shown.SubOrderId, shown.ClientName, shown.StatusName));
            });
        }

        [Fact]
        public async Task New_order_for_a_direct_client_offers_each_item_the_depots_of_its_division()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var order = await run.OpenNewOrder();
                order.OpenPopUpCommand.Execute(null);
                Pick("Green Pastures");
                // Both products are taken from the same depot code, and each one shows its own
                // stock there: 800 for one and 300 for the other.
                foreach (var (item, stock) in new[] { ("Dewormex 500 Tablet", "800"), ("MilkBoost Feed Premix 1 kg", "300") })
                {
                    order.OpenPopUpCommandForItemSeletion.Execute(null);
                    Pick(item);
                    order.OpenSelectDepotPopUpCommand.Execute(null);
                    Pick("DEP-PUN");
                    await AppRun.WaitFor(() => order.DepotStockForAddItem == stock);
                    order.QuantityForAddItem = "5";
                    order.AddItemAddCommand.Execute(null);
                }
                // Both lines get depot id 1, so the same depot is offered for each item.
                Assert.Equal(new long?[] { 1, 1 }, order.AddedItemsList.Select(l => l.DepotId));
            });
        }

        [Fact]
        public async Task New_order_from_a_client_tab_shows_seller_stock_and_refuses_no_client_the_client_as_seller_no_line_zero_and_repeated_products()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var store = run.Backend.GetStore();
                // The store is changed under its Sync lock. The added seller has the same id and
                // name as client 104 and covers area 1 and divisions 1 and 2, so the client also
                // appears in the seller picker.
                lock (store.Sync)
                    store.Add("sellers", new JsonObject { ["id"] = 104, ["name"] = "Shree Medical Stores", ["isWellalor"] = false, ["areaIds"] = new JsonArray(1), ["divisionIds"] = new JsonArray(1, 2) });
                // The client row's select command is run directly and opens that client's tabbed
                // page.
                new ClientsListModel { Id = 104, Name = "Shree Medical Stores", IsDirectClient = false }.ItemSelectedCommand.Execute(null);
                var tabs = Assert.IsType<ClientsOrdersTabbedPage>(run.CurrentPage);
                // Waits until the tabbed page has closed any popups it opened while loading.
                await AppRun.PopupsClosed();
                ((ClientsOrdersTabbedPageViewModel)tabs.BindingContext).OpenAddNewOrderPageCommand.Execute(null);
                var order = (NewOrderViewModel)Assert.IsType<NewsOrderPage>(run.CurrentPage).BindingContext;
                // The item list must be loaded, and popups closed, before anything is picked.
                await AppRun.WaitFor(() => order.ListOfItemSelection != null && PopupNavigation.Instance.PopupStack.Count == 0);

                // Submitting with no client is refused with the first alert.
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1);
                Assert.Equal("Select client", Platform.Phone.Alerts[0].Message);
                // AlertAfter runs the command and returns the alert it raised. Opening the seller
                // picker before a client is chosen is refused, and no popup is opened.
                Assert.Equal("Please select Client first", (await AppRun.AlertAfter(order.OpenPopUpCommandForSellerSeletion)).Message);
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                order.OpenPopUpCommand.Execute(null);
                Pick("Shree");
                // With a client but no lines, submit raises the third alert.
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 3);
                Assert.Equal("Minimum one item need to be added", Platform.Phone.Alerts[2].Message);

                // a seller that is the client itself is refused and left unpicked
                order.OpenPopUpCommandForSellerSeletion.Execute(null);
                // Picking the client as its own seller raises the refusal. Opening items then asks
                // for a seller, which proves the refused seller was not kept.
                Pick("Shree");
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 5);
                Assert.Equal(new[] { "Client and Seller cannot be the same", "Please select Seller first" }, Platform.Phone.Alerts.Skip(3).Select(a => a.Message));
                // Clearing the alerts restarts the counts below at zero.
                Platform.Phone.Alerts.Clear();

                order.OpenPopUpCommandForSellerSeletion.Execute(null);
                Pick("Metro");
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                Pick("Dewormex 500 Tablet");
                // For a non-direct client the picked seller's stock is shown, 500 for this
                // product, instead of depot stock.
                await AppRun.WaitFor(() => order.SellerStockForAddItem == "500");
                // Zero is refused before the line is added.
                order.QuantityForAddItem = "0";
                order.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1);
                Assert.Equal("Quantity cannot be zero", Platform.Phone.Alerts[0].Message);
                order.QuantityForAddItem = "5";
                order.AddItemAddCommand.Execute(null);
                // The same product with quantity 5 is accepted.
                Assert.Single(order.AddedItemsList);

                // ADD again at once: the item was cleared with the line, so nothing is added twice
                order.QuantityForAddItem = "5";
                order.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 2);
                Assert.Equal("All fields are mandatory", Platform.Phone.Alerts[1].Message);
                // Picking the same product again is refused with "Product already added", and the
                // list keeps its single line.
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                Pick("Dewormex 500 Tablet");
                order.QuantityForAddItem = "3";
                order.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 3);
                Assert.Equal("Product already added", Platform.Phone.Alerts[2].Message);
                Assert.Single(order.AddedItemsList);

                // The count is taken before submitting, so exactly one new stored order can be
                // checked.
                var before = store.All("orders").Count();
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage);
                var stored = store.All("orders").Last();
                Assert.Equal(before + 1, store.All("orders").Count());
                // The seller is 202, the seller that was picked, not the seller that shares id 104
                // with the client.
                Assert.Equal((104L, 202L), (Long(stored["clientId"]).Value, Long(stored["sellerId"]).Value));
                // The quantity is 5 from the accepted line, not the refused 3.
                Assert.Equal(5m, Dec(((JsonArray)stored["items"]).Single()["quantity"]));
            });
        }

        [Fact]
        public async Task New_order_offline_is_queued_and_listed_as_pending_with_its_lines()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // The network is turned off before the new-order page opens, so the whole flow
                // runs offline.
                Connectivity.NetworkAccess = NetworkAccess.None;
                var order = await run.OpenNewOrder();
                order.OpenPopUpCommand.Execute(null);
                Pick("Shree");
                order.OpenPopUpCommandForSellerSeletion.Execute(null);
                Pick("Metro");
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                Pick("Calcivet");
                order.QuantityForAddItem = "4";
                order.AddItemAddCommand.Execute(null);
                // The count before submitting shows that nothing reaches the store while offline.
                var before = run.Backend.GetStore().All("orders").Count();
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage);
                var list = await ShownOrders(run);
                // The offline list shows exactly one order, the queued one, as pending with its
                // client and seller names.
                var shown = Assert.Single(list.OrdersList);
                Assert.Equal(("Shree Medical Stores", "Metro Pharma Distributors", "Pending"), (shown.ClientName, shown.SellerName, shown.StatusName));
                // The order is queued under the "NewOrdersSync" key as one AddOrderViewModel that
                // holds one request with client 104, seller 202 and quantity 4.
                var queued = Assert.Single(LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync"));
                var request = Assert.Single(queued.OrderList);
                Assert.Equal((104L, 202L, 4m), (request.ClientId, request.SellerId, request.Details.Single().Quantity.Value));
                Assert.Equal(before, run.Backend.GetStore().All("orders").Count());

                // its detail shows the stored lines
                list.OrderSelected = shown;
                var detail = (OrderDetailViewModel)Assert.IsType<OrderDetailPage>(run.CurrentPage).BindingContext;
                await AppRun.WaitFor(() => detail.OrderDetails != null);
                var row = Assert.Single(detail.OrderDetails);
                // The detail line is built from the queued request and shows the product by name.
                Assert.Equal(("Calcivet Injection 100 ml", 4m), (row.Item, row.Quantity.Value));

                // The orders tabs list it as pending too.
                run.OpenMenu(42);
                var tabs = Assert.IsType<OrderPage>(run.CurrentPage);
                Assert.Equal("Shree Medical Stores", Assert.Single((await ShownOrders(run, ShowTab(tabs, 1))).OrdersList).ClientName);
            });
        }

        [Fact]
        public async Task Orders_tabs_list_the_users_orders_by_status_and_reload_on_pull()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                ((DashboardViewModel)run.CurrentPage.BindingContext).PendingOrdersCommand.Execute(null);
                var tabs = Assert.IsType<OrderPage>(run.CurrentPage);
                Assert.Same(tabs.Children[1], tabs.CurrentPage);

                string Numbers(AllOrdersViewModel l) => string.Join(",", l.OrdersList.Select(o => o.OrderNumber));
                // Tab 1 shows the two pending orders, newest number first. Tab 0 shows all four of
                // the user's orders, and tab 2 shows one.
                Assert.Equal("ORD-2025-0502,ORD-2025-0501", Numbers(await ShownOrders(run, tabs.Children[1])));
                Assert.Equal("ORD-2025-0502,ORD-2025-0501,ORD-2025-0480,ORD-2025-0470", Numbers(await ShownOrders(run, ShowTab(tabs, 0))));
                var dispatched = await ShownOrders(run, ShowTab(tabs, 2));
                Assert.Equal("ORD-2025-0480", Numbers(dispatched));

                var store = run.Backend.GetStore();
                lock (store.Sync)
                {
                    // A clone of order 501 with a new id and number and status 10 is added. The
                    // reload below shows that status 10 is listed in the third tab.
                    var o = (JsonObject)store.All("orders").First(r => Long(r["id"]) == 501).DeepClone();
                    o["id"] = 600; o["orderNumber"] = "ORD-2025-0600"; o["statusId"] = 10;
                    store.Add("orders", o);
                }
                ((Refractored.XamForms.PullToRefresh.PullToRefreshLayout)((ContentPage)tabs.Children[2]).Content).Refresh();
                await AppRun.WaitFor(() => dispatched.OrdersList.Count == 2);
                // The added order is listed before the older one.
                Assert.Equal("ORD-2025-0600,ORD-2025-0480", Numbers(dispatched));
            });
        }

        [Fact]
        public async Task Tapping_an_order_shows_its_lines()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                run.OpenMenu(42);
                // Tab 0 holds all orders, so the wanted order is found there.
                var all = await ShownOrders(run, ((OrderPage)run.CurrentPage).Children[0]);

                // Setting OrderSelected navigates. The header fields come from the list row at
                // once, while the lines load asynchronously.
                all.OrderSelected = all.OrdersList.Single(o => o.OrderNumber == "ORD-2025-0501");
                var detail = (OrderDetailViewModel)Assert.IsType<OrderDetailPage>(run.CurrentPage).BindingContext;
                Assert.Equal(("Green Pastures Dairy", "Demo Pharma (Direct)", "Pending"), (detail.ClientName, detail.SellerName, detail.StatusName));
                await AppRun.WaitFor(() => detail.OrderDetails != null);
                // The lines come back in stored order with their quantities.
                Assert.Equal(new[] { ("Dewormex 500 Tablet", 50m), ("MilkBoost Feed Premix 1 kg", 20m) }, detail.OrderDetails.Select(d => (d.Item, d.Quantity.Value)));
            });
        }

        [Fact]
        public async Task Orders_filter_narrows_the_list_by_client_name_and_dates()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                run.OpenMenu(42);
                var tabs = Assert.IsType<OrderPage>(run.CurrentPage);
                await ShownOrders(run, tabs.Children[0]);

                // Opens the filter popup from the tab page's orders view model, applies the given
                // settings and submits. Submitting pushes a separate results page. The helper
                // reads that page's order numbers, pops back and waits for tab 0 again, so each
                // call starts from the same state.
                async Task<IEnumerable<string>> Filter(Action<OrdersFilterPopupViewModel> set)
                {
                    ((AllOrdersViewModel)tabs.BindingContext).FilterCommand.Execute(null);
                    var filter = (OrdersFilterPopupViewModel)Assert.IsType<OrdersFilterPopup>(PopupNavigation.Instance.PopupStack.Last()).BindingContext;
                    set(filter);
                    filter.SubmitOrderFilter.Execute(null);
                    await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage);
                    var numbers = (await ShownOrders(run)).OrdersList.Select(o => o.OrderNumber).ToList();
                    await run.CurrentPage.Navigation.PopAsync();
                    await ShownOrders(run, tabs.Children[0]);
                    return numbers;
                }

                // A lowercase fragment matches the client name, so the name match ignores case and
                // matches part of the name.
                Assert.Equal(new[] { "ORD-2025-0501" }, await Filter(f => f.ClientNametxt = "pastures"));
                Assert.Equal(new[] { "ORD-2025-0502", "ORD-2025-0501" }, await Filter(f => f.OrderedDate = new DateTime(2025, 6, 2)));
                // Adding the expected date narrows two matches to one.
                Assert.Equal(new[] { "ORD-2025-0502" }, await Filter(f => { f.OrderedDate = new DateTime(2025, 6, 2); f.ExpectedDate = new DateTime(2025, 6, 7); }));
                // The name and the expected date each match a different order, so the empty result
                // shows that filters are combined with AND.
                Assert.Empty(await Filter(f => { f.ClientNametxt = "pastures"; f.ExpectedDate = new DateTime(2025, 6, 7); }));
            });
        }
    }
}
