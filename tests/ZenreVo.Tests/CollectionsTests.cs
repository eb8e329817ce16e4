/*
 * Exercises the collections list and the new-collection form against the backend store. OpenList
 * opens the list from the menu, and run.OpenCollectionForm opens the form from a given command.
 * Fill then picks a client through the suggestion popup before setting the other fields, because
 * choosing a client is what fills the invoice list it waits for. Tests check results on screen and
 * in the store, which they read under its Sync lock. They also cut the network to reach the
 * offline path, where the form queues the collection locally.
 */
using System;
using System.Linq;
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
using static Backend.Store;

namespace ZenreVo.Tests
{
    public class CollectionsTests
    {
        [Fact]
        public async Task Collection_list_shows_the_users_collections_and_pull_to_refresh_reloads_also_after_opening_offline()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await OpenList(run);

                // The user's two collections are expected in this order. The added one, dated June
                // 2025, is expected to come first after the refresh.
                Assert.Equal(new[] { "CHQ004512", "NEFT7781203" }, list.CollectionsList.Select(c => c.TransactionNo));
                var row = list.CollectionsList[1];
                Assert.Equal("Green Pastures Dairy", row.Name);
                Assert.Equal("INV-2025-0101", row.InvoiceNo);
                Assert.Equal(new DateTime(2025, 5, 5), row.Date);
                Assert.Equal(5000m, row.Amount);

                var store = run.Store;
                lock (store.Sync)
                {
                    // Only ids are stored for client, invoice and mode. The list is expected to
                    // show INV-2025-0102 for invoice id 102 and the client's name for id 102.
                    store.Add("collections", new System.Text.Json.Nodes.JsonObject
                    {
                        ["userId"] = 1, ["clientId"] = 102, ["invoiceId"] = 102, ["receivedDate"] = "2025-06-01T00:00:00",
                        ["modeOfPaymentId"] = 1, ["amount"] = 700, ["transactionNo"] = "CASH0601",
                    });
                }
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                await AppRun.WaitFor(() => list.CollectionsList.Count == 3);
                Assert.Equal("CASH0601", list.CollectionsList[0].TransactionNo);
                Assert.Equal("INV-2025-0102", list.CollectionsList[0].InvoiceNo);

                // Opened offline, the list shows once a pull after the connection returns loads it.
                Connectivity.NetworkAccess = NetworkAccess.None;
                run.OpenMenu(18);
                var offline = (CollectionsListViewModel)run.CurrentPage.BindingContext;
                Assert.True(offline.IsNoDataFound);
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // As with the clients list, the null-conditional covers a list the offline open
                // may have left unset.
                await AppRun.WaitFor(() => offline.CollectionsList?.Count == 3 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True(offline.IsCollectionVisible);
                Assert.False(offline.IsNoDataFound);
            });
        }

        [Fact]
        public async Task New_collection_from_the_list_is_sent_closes_the_page_and_shows_in_the_list()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await OpenList(run);
                var form = await run.OpenCollectionForm(list.OpenNewCollectionPageCommand);
                // The form offers clients 102 and 105, both direct clients in these tests.
                Assert.Equal(new long[] { 102, 105 }, form.ClientsList.Select(c => c.Value));

                await Fill(form, clientId: 102, invoiceId: 102, modeId: 2, transaction: "CHQ778899", amount: "1500");
                // Mode 2 sets IsCheque. Client 102's invoice list holds four ids, matching its
                // four pending invoices on the orders page.
                Assert.True(form.IsCheque);
                Assert.Equal(new[] { 101, 102, 201, 202 }, form.InvoiceNumberList.Select(i => i.Value));
                form.UpdateCommand.Execute(null);

                // Waiting for the list page with three rows covers both the form closing and the
                // list reloading.
                await AppRun.WaitFor(() => run.CurrentPage is CollectionsListPage && list.CollectionsList.Count == 3);
                Assert.Contains(("Alert", "Collection added Successfully"), Platform.Phone.Alerts);
                var shown = list.CollectionsList[0];
                Assert.Equal(("CHQ778899", "Green Pastures Dairy", "INV-2025-0102", 1500m, DateTime.Today),
                    (shown.TransactionNo, shown.Name, shown.InvoiceNo, shown.Amount, shown.Date));
                var store = run.Store;
                lock (store.Sync)
                {
                    var stored = store.All("collections").Last();
                    // The stored row records user 1, invoice 102 and mode 2, with a clearance date
                    // filled in.
                    Assert.Equal((1L, 102L, 2L), (Long(stored["userId"]).Value, Long(stored["invoiceId"]).Value, Long(stored["modeOfPaymentId"]).Value));
                    Assert.NotNull(Date(stored["clearanceDate"]));
                    // Invoice 102 owed 3500 on the pending-payments tab, so paying 1500 leaves
                    // 3500 − 1500 = 2000.
                    Assert.Equal(2000m, Dec(store.Find("invoices", 102)["outstandingAmount"]));
                }
            });
        }

        [Fact]
        public async Task New_collection_refuses_each_missing_or_wrong_field_and_the_server_refuses_more_than_is_owed()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await OpenList(run);
                var form = await run.OpenCollectionForm(list.OpenNewCollectionPageCommand);

                // Submits, then takes the message of the alert the command raises. It also checks
                // that the form is still the current page and that no popup is left, so the next
                // step can keep using the form.
                async Task Refused(string message)
                {
                    Assert.Equal(message, (await AppRun.AlertAfter(form.UpdateCommand)).Message);
                    Assert.Same(form, run.CurrentPage.BindingContext);
                    Assert.Empty(PopupNavigation.Instance.PopupStack);
                }

                // Each step fills one more field to reach the next refusal. The order is client,
                // invoice, received date, mode, transaction number and its characters, amount, and
                // last the server's own check.
                await Refused("Select client");
                await Fill(form, clientId: 105);
                await Refused("Select Invoice number");
                // only the invoices still owed are offered
                Assert.Equal(new[] { 103 }, form.InvoiceNumberList.Select(i => i.Value));
                form.InvoiceNumber = form.InvoiceNumberList[0];
                await Refused("Select received date");
                form.ReceivedDate = DateTime.Today;
                // a cheque picked, then the picker cleared of its choice
                var modes = AppRun.Descendants(run.CurrentPage).OfType<Picker>().Single(p => p.ItemsSource == form.ListOfModeOfPayment);
                modes.SelectedItem = form.ListOfModeOfPayment.Single(m => m.Value == 2);
                Assert.True(form.IsCheque);
                // SelectedIndex -1 clears the picker. The bound mode must clear with it, or the
                // mode check below would pass.
                modes.SelectedIndex = -1;
                Assert.False(form.IsCheque);
                await Refused("Select mode of payment");
                form.ModeOfPaymentSelected = form.ListOfModeOfPayment.Single(m => m.Value == 1);
                await Refused("Select transaction number");
                form.TransactionNumber = "CA/0612";
                // The slash in CA/0612 is refused, while CA0612 passes.
                await Refused("Special characters are not allowed in transaction number");
                form.TransactionNumber = "CA0612";
                form.Amount = "0";
                await Refused("Amount should be greater than 0");
                // Invoice 103 owes 6000, so 6000.01 passes the form's checks but exceeds the
                // amount owed by 0.01. The server refuses that.
                form.Amount = "6000.01";
                await Refused("Error while adding new collection");

                var store = run.Store;
                lock (store.Sync)
                {
                    Assert.Equal(3, store.All("collections").Count());
                    Assert.Equal(6000m, Dec(store.Find("invoices", 103)["outstandingAmount"]));
                }
            });
        }

        [Fact]
        public async Task New_collection_from_a_direct_clients_pending_payments_tab_is_queued_offline_and_closes()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // The row is built in the test with id 105 and IsDirectClient set. Its
                // ItemSelectedCommand opens that client's tabbed page without going through the
                // list.
                new ClientsListModel { Id = 105, Name = "Deccan Agro Distributors", IsDirectClient = true }.ItemSelectedCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ClientsOrdersTabbedPage && PopupNavigation.Instance.PopupStack.Count == 0);
                var tabs = (ClientsOrdersTabbedPage)run.CurrentPage;
                var payments = tabs.Children.OfType<ClientPendingPaymentsPage>().Single();
                // The form is opened from the payments tab's command, so on close it returns to
                // the tabbed page.
                var form = await run.OpenCollectionForm(((ClientsOrdersTabbedPageViewModel)payments.BindingContext).OpenAddNewPaymentPageCommand);

                await Fill(form, clientId: 105, invoiceId: 103, modeId: 3, transaction: "NEFT120612", amount: "2500");
                // The network is cut only after filling, so the client and invoice choices were
                // loaded online.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // The alert count is taken before submitting. After a short delay it is expected
                // unchanged, so saving offline raises no alert.
                var alerts = Platform.Phone.Alerts.Count;
                form.UpdateCommand.Execute(null);

                await AppRun.WaitFor(() => run.CurrentPage == tabs && PopupNavigation.Instance.PopupStack.Count == 0);
                await Task.Delay(200);
                Assert.Equal(alerts, Platform.Phone.Alerts.Count);
                // The queue under ListOfCollectionList holds the form's values. The store's count
                // of three, the same count the refusal test ends with, shows nothing was sent.
                var queued = LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList").Single();
                Assert.Equal((105L, 103L, 3L, 2500m, "NEFT120612"), (queued.ClientId.Value, queued.InvoiceNo, queued.ModeofPaymentId.Value, queued.Amount.Value, queued.TransactionNo));
                var store = run.Store;
                lock (store.Sync)
                {
                    Assert.Equal(3, store.All("collections").Count());
                }
            });
        }

        /// <summary>Opens the collections list from the menu and waits for its rows.</summary>
        private static async Task<CollectionsListViewModel> OpenList(AppRun run)
        {
            run.OpenMenu(18);
            // CollectionsList is null until first loaded. Waiting for non-null rather than
            // non-empty lets OpenList return an empty list too.
            await AppRun.WaitFor(() => run.CurrentPage is CollectionsListPage page
                && ((CollectionsListViewModel)page.BindingContext).CollectionsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return (CollectionsListViewModel)run.CurrentPage.BindingContext;
        }

        /// <summary>
        /// Picks the client in the suggestion popup, then sets the other fields as the pickers and
        /// entries would (a field left null stays unset).
        /// </summary>
        private static async Task Fill(NewCollectionViewModel form, long clientId, int? invoiceId = null, int? modeId = null, string transaction = null, string amount = null)
        {
            // OpenPopUpCommand pushes the suggestion popup. NotifyRowTapped goes through the
            // list's own tap handling instead of setting the chosen client directly.
            form.OpenPopUpCommand.Execute(null);
            var popup = (SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last();
            var suggestions = popup.FindByName<ListView>("SuggestionList");
            // FindIndex gives -1 if the client is not among the popup's items.
            var index = suggestions.ItemsSource.Cast<ClientListModel>().ToList().FindIndex(c => c.Value == clientId);
            suggestions.NotifyRowTapped(index, null);
            // Choosing a client loads its invoices, so the wait keeps the invoice pick from
            // reading a null list.
            await AppRun.WaitFor(() => form.ClientSelectedModel?.Value == clientId && form.InvoiceNumberList != null);
            if (invoiceId != null) form.InvoiceNumber = form.InvoiceNumberList.Single(i => i.Value == invoiceId);
            if (modeId != null)
            {
                // The received date is set only together with a mode, so a call without modeId
                // leaves the date unset for the refusal checks.
                form.ReceivedDate = DateTime.Today;
                form.ModeOfPaymentSelected = form.ListOfModeOfPayment.Single(m => m.Value == modeId);
            }
            if (transaction != null) form.TransactionNumber = transaction;
            if (amount != null) form.Amount = amount;
        }
    }
}
