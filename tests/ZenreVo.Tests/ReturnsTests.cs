/*
 * Exercises the return-order screens through an in-process app run: the pending list, the detail
 * page, the new-return form and its checks, and offline queueing. AppRun helpers open pages and
 * make picks. PickLine fills client, seller, invoice, product and batch, and leaves any field
 * passed as null as it is. Results are checked against the view models, the backend store's
 * "returns" collection and the local sync list. Remaining quantity for a batch is what the invoice
 * dispatched minus what returns already took, and the worked cases below follow that rule.
 * Platform.Phone.Alerts is counted to wait for each refusal.
 */
using Backend;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using ZenreVo.Views;

namespace ZenreVo.Tests
{
    public class ReturnsTests
    {
        [Fact]
        public async Task Pending_returns_show_the_users_status_13_returns_refresh_reloads_and_offline_shows_no_data()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var returns = await run.OpenReturns();
                // Only the user's status-13 returns are listed, with id 3 before id 1.
                Assert.Equal(new long[] { 3, 1 }, returns.ListOfReturns.Select(r => r.Id));
                var first = returns.ListOfReturns[0];
                Assert.Equal("Green Pastures Dairy", first.ClientName);
                Assert.Equal("Demo Pharma (Direct)", first.SellerName);
                // The stored date is shown as day, short month name and year.
                Assert.Equal("04 Jun 2025", first.ReturnOrderDate);
                Assert.Equal("Pending for approval", first.StatusName);
                // The add-return button is visible while online.
                Assert.True(returns.IsAddReturnRequestVisible);

                var store = run.Backend.GetStore();
                lock (store.Sync)
                {
                    // A status-13 return with no items is added for the same user under the
                    // store's lock.
                    store.Add("returns", new JsonObject
                    {
                        ["userId"] = 1, ["clientId"] = 104, ["sellerId"] = 202, ["statusId"] = 13, ["returnOrderDate"] = "2025-06-05T09:00:00",
                        ["createdBy"] = 1, ["items"] = new JsonArray(),
                    });
                }
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // The refreshed list grows to three, with the new return first.
                await AppRun.WaitFor(() => returns.ListOfReturns.Count == 3 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Shree Medical Stores", returns.ListOfReturns[0].ClientName);

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                // Menu entry 24 opens a new pending-returns view model. Offline it shows the
                // no-data state, hides the list and the add button, and leaves the list null.
                run.OpenMenu(24);
                var offline = (ReturnPendingViewModel)run.CurrentPage.BindingContext;
                Assert.NotSame(returns, offline);
                Assert.True(offline.IsNoDataFound);
                Assert.False(offline.IsReturnVisible);
                Assert.False(offline.IsAddReturnRequestVisible);
                Assert.Null(offline.ListOfReturns);
            });
        }

        [Fact]
        public async Task Tapping_a_return_shows_its_header_and_lines()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var returns = await run.OpenReturns();
                // Setting ReturnDetails navigates to the detail page.
                returns.ReturnDetails = returns.ListOfReturns.Single(r => r.Id == 3);
                var page = Assert.IsType<ReturnDetailsPage>(run.CurrentPage);
                var detail = (ReturnDetailsViewModel)page.BindingContext;
                // The header is filled at once, while the lines load asynchronously.
                await AppRun.WaitFor(() => detail.ListOfReturns != null);

                Assert.Equal("Green Pastures Dairy", detail.ClientName);
                Assert.Equal("Demo Pharma (Direct)", detail.SellerName);
                // The sales executive and the creator are the same seeded user.
                Assert.Equal("Rahul Deshmukh", detail.SalesExecutiveName);
                Assert.Equal("Rahul Deshmukh", detail.CreatedBy);
                Assert.Equal("04 Jun 2025", detail.ReturneOrderDate);
                Assert.Equal("Pending for approval", detail.Status);
                // Each line shows its item name and its quantity.
                Assert.Equal(new[] { ("Dewormex 500 Tablet", 10m), ("MilkBoost Feed Premix 1 kg", 2m) },
                    detail.ListOfReturns.Select(i => (i.ItemName, i.Quantity.Value)));
            });
        }

        [Fact]
        public async Task New_return_picks_invoice_product_and_batch_submits_closes_and_shows_in_the_pending_list()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var returns = await run.OpenReturns();
                var vm = await run.OpenNewReturn(returns);

                // Invoice INV-2025-0480 of client 101 and seller 202 dispatched 30 of batch DW2501; 8 came back already.
                await AppRun.PickLine(vm, "Sunrise Veterinary Clinic", "Metro Pharma Distributors", "INV-2025-0480", "Dewormex 500 Tablet", "DW2501");
                // The invoice list holds the two invoices of this client and seller pair, newest
                // first.
                Assert.Equal(new[] { "INV-2025-0492", "INV-2025-0480" }, vm.InvoiceList.Select(i => i.Text));
                // 30 dispatched minus 8 already returned leaves 22.
                Assert.Equal(22m, vm.ReturnOrderRemaningItems);
                vm.SelectedReturnReason = vm.ReturnReasonList.Single(r => r.Text == "Damaged in transit");
                vm.QuantityForAddItem = "5";
                vm.AddItemAddCommand.Execute(null);
                // An amount within the remaining 22 is accepted.
                Assert.Equal(5m, vm.AddedItemsList.Single().Quantity);

                // Switching to a direct client drops the invoice chosen for the other one, offline too.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                vm.OpenClientPopUpCommand.Execute(null);
                await AppRun.Pick("Green Pastures Dairy");
                // The invoice is cleared as soon as the direct client is picked, even with no
                // network.
                Assert.Null(vm.SelectedInvoice);
                await AppRun.PopupsClosed();
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
                // Back online, the first client and seller pair is picked again and its two
                // invoices reload.
                vm.OpenClientPopUpCommand.Execute(null);
                await AppRun.Pick("Sunrise Veterinary Clinic");
                vm.OpenPopUpForSellerNameCommand.Execute(null);
                await AppRun.Pick("Metro Pharma Distributors");
                await AppRun.WaitFor(() => vm.InvoiceList.Count == 2 && PopupNavigation.Instance.PopupStack.Count == 0);
                // The invoice must be chosen again because the client switch cleared it. The added
                // line survives the switch, as the stored items show.
                vm.SelectedInvoice = vm.InvoiceList.Single(i => i.Text == "INV-2025-0480");

                vm.SubmitCommand.Execute(null);
                // A successful submit returns to the pending list, which reloads to three entries
                // with the new return first.
                await AppRun.WaitFor(() => run.CurrentPage is ReturnPendingPage && returns.ListOfReturns.Count == 3 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Return order added successfully", Platform.Phone.Alerts.Last().Message);
                Assert.Equal("Sunrise Veterinary Clinic", returns.ListOfReturns[0].ClientName);

                var store = run.Backend.GetStore();
                var stored = store.All("returns").Last();
                Assert.Equal(13, Store.Long(stored["statusId"]));
                Assert.Equal(1, Store.Long(stored["invoiceId"]));
                // The items are stored as product 301, batch 401, quantity 5 and reason 2, the id
                // of the reason chosen by its text.
                Assert.Equal("[{\"productId\":301,\"batchId\":401,\"quantity\":5,\"reasonId\":2}]", stored["items"].ToJsonString());
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile")[0];
                var batches = await APIManager.Instance.GetProductBatchesByProductIdAndInvoiceId(user.Token, 301, 1, false);
                // The batch query now reports 17: the 22 that remained minus the 5 just returned.
                Assert.Equal(17, batches.Data.Single().Quantity);
            });
        }

        [Fact]
        public async Task New_return_refuses_missing_fields_a_quantity_above_what_remains_and_a_repeated_product()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var vm = await run.OpenNewReturn(await run.OpenReturns());
                var alerts = Platform.Phone.Alerts;

                // Submitting an empty form is refused first for the missing client.
                vm.SubmitCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 1);
                Assert.Equal("Select client", alerts[0].Message);

                // A direct client gets the company seller and its invoices without the seller picker.
                vm.OpenClientPopUpCommand.Execute(null);
                await AppRun.Pick("Green Pastures Dairy");
                // The direct client's single invoice loads without a seller pick.
                await AppRun.WaitFor(() => vm.InvoiceList?.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Demo Pharma (Direct)", vm.SellerName);
                vm.SubmitCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 2);
                Assert.Equal("Minimum one item need to be added", alerts[1].Message);

                // Batch DW2502: 60 dispatched on INV-2025-0455, 10 returned.
                await AppRun.PickLine(vm, null, null, "INV-2025-0455", "Dewormex 500 Tablet", "DW2502");
                // 60 dispatched minus 10 returned leaves 50.
                Assert.Equal(50m, vm.ReturnOrderRemaningItems);
                vm.QuantityForAddItem = "4";
                // No reason has been chosen yet, so the line is refused.
                vm.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 3);
                Assert.Equal("All fields are mandatory", alerts[2].Message);

                vm.SelectedReturnReason = vm.ReturnReasonList[0];
                // 51 is above the 50 that remain. The message includes the remaining amount.
                vm.QuantityForAddItem = "51";
                vm.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 4);
                Assert.Equal("Return quantity can't be greater than remaining quantity ( 50 ) ", alerts[3].Message);

                vm.QuantityForAddItem = "48";
                vm.AddItemAddCommand.Execute(null);
                Assert.Single(vm.AddedItemsList);

                // The nulls keep the client, seller and invoice, and the same product and batch
                // are picked again.
                await AppRun.PickLine(vm, null, null, null, "Dewormex 500 Tablet", "DW2502");
                vm.SelectedReturnReason = vm.ReturnReasonList[0];
                vm.QuantityForAddItem = "3";
                // 3 alone is below 50, but 48 already on the form plus 3 makes 51. The refusal
                // shows that lines on the form count against the remainder, while the message
                // still reports 50.
                vm.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 5);
                Assert.Equal("Return quantity can't be greater than remaining quantity ( 50 ) ", alerts[4].Message);
                vm.QuantityForAddItem = "2";
                // 48 plus 2 is exactly 50, so the quantity check passes, and the line is then
                // refused as a repeated product.
                vm.AddItemAddCommand.Execute(null);
                await AppRun.WaitFor(() => alerts.Count == 6);
                Assert.Equal("Product already added", alerts[5].Message);
                Assert.Single(vm.AddedItemsList);
            });
        }

        [Fact]
        public async Task Offline_submit_stores_the_return_in_ReturnOrderSyncList_and_a_refused_submit_keeps_the_page()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var vm = await run.OpenNewReturn(await run.OpenReturns());
                await AppRun.PickLine(vm, "Sunrise Veterinary Clinic", "Metro Pharma Distributors", "INV-2025-0492", "Calcivet Injection 100 ml", "CV2507");
                vm.SelectedReturnReason = vm.ReturnReasonList[0];
                vm.QuantityForAddItem = "12";
                vm.AddItemAddCommand.Execute(null);
                var store = run.Backend.GetStore();
                // The count is taken before submitting, to show that the offline submit stores
                // nothing.
                var stored = store.All("returns").Count();

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                vm.SubmitCommand.Execute(null);
                // Offline, the submit is queued under "ReturnOrderSyncList" instead of reaching
                // the store.
                await AppRun.WaitFor(() => LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList").Count == 1);
                var queued = LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList").Single();
                Assert.Equal((101L, 202L, 2L), (queued.ClientId, queued.SellerId, queued.InvoiceId));
                // The batch is stored in BatchNo as its id, 403.
                Assert.Equal((302L, 403L, 12m), (queued.ProductList.Single().ProductId, queued.ProductList.Single().BatchNo.Value, queued.ProductList.Single().Quantity.Value));
                // The form stays open after queueing.
                Assert.IsType<NewReturnOrderPage>(run.CurrentPage);
                Assert.Equal(stored, store.All("returns").Count());

                // Another return took 1 of the 12 meanwhile: the server refuses and the lines stay.
                lock (store.Sync)
                {
                    // Another return of 1 from the same batch and invoice is added directly under
                    // the store's lock.
                    store.Add("returns", JsonNode.Parse("{\"userId\":1,\"clientId\":101,\"sellerId\":202,\"invoiceId\":2,\"statusId\":13,\"returnOrderDate\":\"2025-06-05T09:00:00\",\"createdBy\":1,\"items\":[{\"productId\":302,\"batchId\":403,\"quantity\":1,\"reasonId\":1}]}").AsObject());
                }
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.Internet;
                // Back online, the server refuses the 12 that no longer fit. The alert is shown,
                // the page and its line stay, and the store grows only by the return added
                // directly.
                vm.SubmitCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Issue while submitting return order", Platform.Phone.Alerts[0].Message);
                Assert.IsType<NewReturnOrderPage>(run.CurrentPage);
                Assert.Single(vm.AddedItemsList);
                Assert.Equal(stored + 1, store.All("returns").Count());
            });
        }

        [Fact]
        public async Task Offline_a_direct_client_gets_the_company_seller_kept_from_the_last_sign_in()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var returns = await run.OpenReturns();
                await run.OpenNewReturn(returns);
                // The form is opened and closed once while online, before the network is turned
                // off.
                await run.CurrentPage.Navigation.PopAsync();

                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                var vm = await run.OpenNewReturn(returns);
                vm.OpenClientPopUpCommand.Execute(null);
                await AppRun.Pick("Green Pastures Dairy");
                // Offline, the direct client still gets the company seller.
                Assert.Equal("Demo Pharma (Direct)", vm.SellerName);
            });
        }
    }
}
