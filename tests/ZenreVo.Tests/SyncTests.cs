/*
 * Covers offline work being queued and later uploaded. Each test brings the app up signed in and
 * turns Connectivity.NetworkAccess off. It then acts through the view models so the work lands in
 * a LocalManager list under its own key, and turns the network back on through Reconnect.
 * Afterwards the queue keys must be empty and the backend Store, read under its Sync lock, must
 * hold the sent records. The last test checks that records the server refuses stay queued.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using static Backend.Store;

namespace ZenreVo.Tests
{
    /// <summary>
    /// Work done offline is uploaded when the network comes back: the app is started again with the
    /// signed-in user stored (only then does it listen for the network), the work is done offline
    /// through the pages, and the network comes back.
    /// </summary>
    public class SyncTests
    {
        [Fact]
        public async Task Route_changes_and_cancellations_made_offline_are_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                var vm = await run.OpenMyVisits(AppRun.June2025);
                Connectivity.NetworkAccess = NetworkAccess.None;
                // The route edit asks through an action sheet, and the queued answer is what the
                // phone returns to it.
                Platform.Phone.ActionSheetAnswers.Enqueue("Pune East");
                // The row is passed as the command's parameter, found by its plan id.
                vm.RouteEditCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 12));
                // Offline, the edit is kept under "EditMyVisitSync" instead of being sent.
                await AppRun.WaitFor(() => LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync").Count == 1);
                vm.RouteCancelCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 13));
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[0];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync").Count == 1);
                var store = run.Store;
                // Before reconnecting, the server still holds the old route for this plan, so
                // nothing was sent while offline.
                lock (store.Sync) Assert.Equal(2, Long(store.Find("routePlans", 12)["routeId"]));

                await Reconnect();
                Assert.Empty(LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync"));
                Assert.Empty(LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync"));
                lock (store.Sync)
                {
                    Assert.Equal(1, Long(store.Find("routePlans", 12)["routeId"]));
                    // The cancellation reaches the server with both its cancelled status and the
                    // id of the reason picked above.
                    Assert.Equal((2L, 1L), (Long(store.Find("routePlans", 13)["cancelledStatus"]).Value, Long(store.Find("routePlans", 13)["cancelReasonId"]).Value));
                }
            });
        }

        [Fact]
        public async Task A_trip_started_visited_and_closed_offline_is_sent_in_order_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                // The plan is seeded before the app starts, so the route opened below can find it.
                var plan = run.AddTodayPlan(false, 101, 102);
                await StartSignedIn(run);
                var (tabs, vm) = await run.OpenRoute(plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.StartTripCommand.Execute(null);
                // The test waits until the started trip enables the list before touching the
                // visits.
                await AppRun.WaitFor(() => vm.IsListEnable);
                // Ids are taken before acting, because the cancelled visit moves to
                // CancelledVisits.
                var cancelled = vm.AssignedVisits[1].VisitId;
                vm.CancelClientVisit.Execute(vm.AssignedVisits[1]);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[1];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => vm.CancelledVisits.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                var visited = vm.AssignedVisits[0].VisitId;
                // Checks in and out of the remaining assigned visit, row 0 of list 0.
                await CheckInAndOut(run, tabs, 0, 0);
                vm.CheckOutForTheDayOrTrip.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
                // Each action sits in its own queue with one entry, so the upload must take the
                // queues in an order the server accepts.
                Assert.Single(LocalManager<ListCheckInModel>.Instance.ReadListOfData("StartTripSync"));
                Assert.Single(LocalManager<AddVisitModel>.Instance.ReadListOfData("CancelSingleVisitSync"));
                Assert.Single(LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync"));
                Assert.Single(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync"));
                Assert.Single(LocalManager<CheckOutDayModel>.Instance.ReadListOfData("CheckOutForTheDaySync"));

                // The server refuses a check-in before the trip start, a check-out before the
                // check-in and a day's check-out before the trip start: all pass only in the
                // code's order.
                await Reconnect();
                Assert.Empty(LocalManager<ListCheckInModel>.Instance.ReadListOfData("StartTripSync"));
                Assert.Empty(LocalManager<AddVisitModel>.Instance.ReadListOfData("CancelSingleVisitSync"));
                Assert.Empty(LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync"));
                Assert.Empty(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync"));
                Assert.Empty(LocalManager<CheckOutDayModel>.Instance.ReadListOfData("CheckOutForTheDaySync"));
                // An "Error to Sync" alert would mean the server refused a queued record, so its
                // absence shows that the order held.
                Assert.DoesNotContain(Platform.Phone.Alerts, a => a.Title == "Error to Sync");
                var store = run.Store;
                lock (store.Sync)
                {
                    Assert.True(Bool(store.Find("routePlans", plan)["isRouteStarted"]));
                    Assert.Equal((6L, 2L), (Long(store.Find("visits", cancelled)["visitTypeId"]).Value, Long(store.Find("visits", cancelled)["cancelReasonId"]).Value));
                    Assert.Equal(6, Long(store.Find("visits", visited)["statusId"]));
                    // The checked-in visit is marked on the server as an offline entry.
                    Assert.True(Bool(store.Find("visits", visited)["isOfflineEntry"]));
                    Assert.Equal("Met the owner", Str(store.All("visitCheckOuts").Single()["mom"]));
                    Assert.Equal(plan, Long(store.All("dayCheckOuts").Single()["routePlanId"]));
                }
            });
        }

        [Fact]
        public async Task Visits_added_offline_are_sent_each_with_its_own_check_in_and_check_out()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101);
                await StartSignedIn(run);
                var (tabs, vm) = await run.OpenRoute(plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                // Visits added offline join UnAssignedVisits and are queued under "AddVisitSync";
                // each one needs its own check-in.
                await AddVisit(vm, 104);
                await AddVisit(vm, 102);
                // The first added visit is checked in and out, the second only checked in, so the
                // check-in queue holds two entries and the check-out queue one.
                await CheckInAndOut(run, tabs, 1, 0);
                await CheckInAndOut(run, tabs, 1, 1, checkOut: false);
                Assert.Equal(2, LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync").Count);
                Assert.Equal(2, LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC).Count);
                Assert.Single(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync"));

                await Reconnect();
                Assert.Empty(LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync"));
                Assert.Empty(LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC));
                Assert.Empty(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync"));
                var store = run.Store;
                lock (store.Sync)
                {
                    var added = store.Where("visits", "routePlanId", plan).Where(v => Bool(v["isAddedVisit"])).ToList();
                    // The added visits arrive in the order they were added, and the visit that was
                    // checked out has a different status from the one only checked in.
                    Assert.Equal(new[] { (104L, 6L), (102L, 7L) }, added.Select(v => (Long(v["clientId"]).Value, Long(v["statusId"]).Value)));
                    // Both check-ins must point at the added visits' ids on the server.
                    Assert.Equal(2, store.All("visitCheckIns").Count(c => added.Any(v => Long(v["id"]) == Long(c["visitId"]))));
                    var checkOut = store.All("visitCheckOuts").Single();
                    Assert.Equal(Long(added[0]["id"]), Long(checkOut["visitId"]));
                    // The check-out date is compared by day only, since the stored value carries a
                    // time.
                    Assert.Equal(DateTime.Today, Date(checkOut["date"])?.Date);
                }
            });
        }

        [Fact]
        public async Task A_visit_added_online_then_checked_in_and_out_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                // The visit is on the plan before the app starts, so only its check-in and
                // check-out are queued.
                var plan = run.AddTodayPlan(true, new long[] { 101 }, new long[] { 104 });
                await StartSignedIn(run);
                var (tabs, vm) = await run.OpenRoute(plan);
                // Read while online, because the visit's id is needed later to find its records on
                // the server.
                var visit = vm.UnAssignedVisits[0].VisitId;
                Connectivity.NetworkAccess = NetworkAccess.None;
                await CheckInAndOut(run, tabs, 1, 0);

                await Reconnect();
                Assert.Empty(LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC));
                Assert.Empty(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync"));
                var store = run.Store;
                lock (store.Sync)
                {
                    Assert.Single(store.Where("visitCheckIns", "visitId", visit));
                    Assert.Equal("Met the owner", Str(store.Where("visitCheckOuts", "visitId", visit).Single()["mom"]));
                }
            });
        }

        [Fact]
        public async Task An_order_placed_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                // The app is created again, as the phone may do: the order is still sent once.
                run.Start();
                Connectivity.NetworkAccess = NetworkAccess.None;
                var order = await run.OpenNewOrder();
                order.OpenPopUpCommand.Execute(null);
                await AppRun.Pick("Shree");
                order.OpenPopUpCommandForSellerSeletion.Execute(null);
                await AppRun.Pick("Metro");
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                await AppRun.Pick("Calcivet");
                order.QuantityForAddItem = "4";
                order.AddItemAddCommand.Execute(null);
                var store = run.Store;
                // Counted before the submit, so the check after reconnecting shows exactly one
                // order more even though the app was started twice.
                var before = store.All("orders").Count();
                order.NewOrderSubmitCommand.Execute(null);
                // Waits until the orders page has its list, which means the submit has finished
                // and the order is queued.
                await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage page && ((AllOrdersViewModel)page.BindingContext).OrdersList != null);
                Assert.Single(LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync"));

                await Reconnect();
                Assert.Empty(LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync"));
                lock (store.Sync)
                {
                    Assert.Equal(before + 1, store.All("orders").Count());
                    var sent = store.All("orders").Last();
                    // The quantity typed as "4" reaches the server as a decimal on the first item.
                    Assert.Equal((104L, 202L, 4m), (Long(sent["clientId"]).Value, Long(sent["sellerId"]).Value, Dec(sent["items"][0]["quantity"]).Value));
                }
            });
        }

        [Fact]
        public async Task An_expense_added_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                Connectivity.NetworkAccess = NetworkAccess.None;
                var list = await run.OpenExpenses();
                list.OpenExpensesPageCommand.Execute(null);
                var form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);
                form.Date = new DateTime(2025, 6, 9);
                form.ReasonTitle = "Satara depot trip";
                AppRun.AddLeg(form, "Train", "90", "65");
                // The list object is kept so the wait below can see the reload: it compares
                // references, so any newly assigned list counts.
                var shown = list.ListOfExpenses;
                form.SubmitExpensesCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage && list.ListOfExpenses != shown);
                Assert.Single(LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync"));

                await Reconnect();
                Assert.Empty(LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync"));
                var store = run.Store;
                lock (store.Sync)
                {
                    Assert.Equal(6, store.All("expenses").Count());
                    // Single with a predicate fails on duplicates, so the queued expense was sent
                    // only once.
                    Assert.Single(store.All("expenses"), e => Str(e["reasonTitle"]) == "Satara depot trip");
                }
            });
        }

        [Fact]
        public async Task A_lead_added_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                var leads = await run.OpenLeads();
                var form = await run.OpenNewLead(leads);
                // The address search needs the network: the address is picked before going offline.
                await AppRun.PickAddress(form, "market", "Market Yard, Gultekdi, Pune, Maharashtra, India");

                Connectivity.NetworkAccess = NetworkAccess.None;
                form.Name = "Gultekdi Agro Store";
                form.OpenPopUpCommand.Execute(null);
                // Picks the lead type in the popup opened by the command above.
                AppRun.TapRow("Retailer");
                form.MobileNumber1 = "9876509999";
                form.EmailAddress = "gultekdi.agro@example.com";
                var shown = leads.LeadsList;
                form.AddCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is LeadsDetailPage && leads.LeadsList != shown);
                Assert.Single(LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync));

                await Reconnect();
                Assert.Empty(LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync));
                var store = run.Store;
                lock (store.Sync)
                {
                    var sent = store.All("leads").Single(l => Str(l["name"]) == "Gultekdi Agro Store");
                    // The lead type chosen by its row text reaches the server as its id.
                    Assert.Equal(("9876509999", 2L), (Str(sent["mobile1"]), Long(sent["leadTypeId"]).Value));
                }
            });
        }

        [Fact]
        public async Task A_collection_taken_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                // The client's pages are opened through the item's own command, as a tap on the
                // clients list would.
                new ClientsListModel { Id = 105, Name = "Deccan Agro Distributors", IsDirectClient = true }.ItemSelectedCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ClientsOrdersTabbedPage && PopupNavigation.Instance.PopupStack.Count == 0);
                var tabs = (ClientsOrdersTabbedPage)run.CurrentPage;
                var payments = tabs.Children.OfType<ClientPendingPaymentsPage>().Single();
                var form = await run.OpenCollectionForm(((ClientsOrdersTabbedPageViewModel)payments.BindingContext).OpenAddNewPaymentPageCommand);
                form.OpenPopUpCommand.Execute(null);
                AppRun.TapRow("Deccan Agro Distributors");
                await AppRun.WaitFor(() => form.ClientSelectedModel?.Value == 105 && form.InvoiceNumberList != null);
                form.InvoiceNumber = form.InvoiceNumberList.Single(i => i.Value == 103);
                form.ReceivedDate = DateTime.Today;
                form.ModeOfPaymentSelected = form.ListOfModeOfPayment.Single(m => m.Value == 3);
                form.TransactionNumber = "NEFT120612";
                form.Amount = "2500";
                // The network goes off only now, because the client pick loads the invoice list
                // from the server.
                Connectivity.NetworkAccess = NetworkAccess.None;
                form.UpdateCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage == tabs && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Single(LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList"));

                await Reconnect();
                Assert.Empty(LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList"));
                var store = run.Store;
                lock (store.Sync)
                {
                    var sent = store.All("collections").Single(c => Str(c["transactionNo"]) == "NEFT120612");
                    Assert.Equal((105L, 103L, 2500m), (Long(sent["clientId"]).Value, Long(sent["invoiceId"]).Value, Dec(sent["amount"]).Value));
                    // The server applies the collection to the invoice's outstanding amount.
                    Assert.Equal(3500m, Dec(store.Find("invoices", 103)["outstandingAmount"]));
                }
            });
        }

        [Fact]
        public async Task A_return_submitted_offline_is_sent_on_reconnect()
        {
            await AppRun.Use(async run =>
            {
                await StartSignedIn(run);
                var vm = await run.OpenNewReturn(await run.OpenReturns());
                await AppRun.PickLine(vm, "Sunrise Veterinary Clinic", "Metro Pharma Distributors", "INV-2025-0492", "Calcivet Injection 100 ml", "CV2507");
                vm.SelectedReturnReason = vm.ReturnReasonList[0];
                vm.QuantityForAddItem = "12";
                vm.AddItemAddCommand.Execute(null);
                var store = run.Store;
                var before = store.All("returns").Count();
                // The network goes off only at the submit, after the pickers have loaded their
                // lists.
                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.SubmitCommand.Execute(null);
                await AppRun.WaitFor(() => LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList").Count == 1);

                await Reconnect();
                Assert.Empty(LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList"));
                lock (store.Sync)
                {
                    Assert.Equal(before + 1, store.All("returns").Count());
                    var sent = store.All("returns").Last();
                    Assert.Equal((101L, 202L, 12m), (Long(sent["clientId"]).Value, Long(sent["sellerId"]).Value, Dec(sent["items"][0]["quantity"]).Value));
                }
            });
        }

        [Fact]
        public async Task A_check_in_and_check_out_of_a_visit_the_server_no_longer_holds_stay_queued_and_the_check_out_shows_error_to_sync()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101);
                await StartSignedIn(run);
                var (tabs, vm) = await run.OpenRoute(plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                var visit = vm.AssignedVisits[0].VisitId;
                await CheckInAndOut(run, tabs, 0, 0);
                var store = run.Store;
                // The visit is deleted on the server while the app still queues its records, so
                // their upload must fail.
                lock (store.Sync) store.Section("visits").Remove(store.Find("visits", visit));

                await Reconnect();
                // The failure is reported by an alert, and both queued records stay for a later
                // attempt.
                Assert.Contains(("Error to Sync", "Something went wrong"), Platform.Phone.Alerts);
                Assert.Single(LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync"));
                Assert.Single(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync"));
                lock (store.Sync)
                {
                    // The server keeps no part of the refused check-in or check-out.
                    Assert.Empty(store.All("visitCheckIns"));
                    Assert.Empty(store.All("visitCheckOuts"));
                }
            });
        }

        /// <summary>
        /// Signs the seed user in, then starts the app again as the phone does with the user stored:
        /// only an app started for a stored user listens for the network coming back.
        /// </summary>
        static async Task StartSignedIn(AppRun run)
        {
            // SignIn stores the user; the second Start is what makes the app see a stored user.
            await run.SignIn();
            run.Start();
            // Waits for the menu page and for any start-up popup to close, so the next step does
            // not race them.
            await AppRun.WaitFor(() => run.App.MainPage is MasterDetailPage && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>Once the page has settled the network comes back: the upload runs under the sync popup, which closes when it is done.</summary>
        static async Task Reconnect()
        {
            // Open popups must close first, so that the popup asserted next is the one the
            // reconnect opened.
            await AppRun.PopupsClosed();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            // Asserted right after the change, so the sync popup must already be pushed when
            // setting NetworkAccess returns.
            Assert.IsType<OfflineSyncLoadingPopUp>(PopupNavigation.Instance.PopupStack.LastOrDefault());
            // The upload is done once that popup closes, and the callers' assertions rely on this.
            await AppRun.PopupsClosed();
        }

        /// <summary>Adds a visit to the open route for the client picked in the add-visit popup.</summary>
        static async Task AddVisit(VisitScheduleViewModel vm, long clientId)
        {
            // The count is taken first so the wait below can tell when the new visit has arrived.
            var count = vm.UnAssignedVisits.Count;
            vm.OpenAddVisitPopupCommand.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddVisitPopup);
            vm.OpenClientListPopUpCommand.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var clients = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
            // The row is found by client id among the popup's items, which ListView exposes
            // untyped.
            clients.NotifyRowTapped(((IEnumerable<object>)clients.ItemsSource).Cast<ClientListModel>().ToList().FindIndex(c => c.Value == clientId));
            vm.ADDVisitCommand.Execute(null);
            await AppRun.WaitFor(() => vm.UnAssignedVisits.Count == count + 1 && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>
        /// Taps a visit of the route's list (0 assigned, 1 unassigned), checks in on time and, when
        /// asked, checks out with the minutes of the meeting; returns on the route's page.
        /// </summary>
        static async Task CheckInAndOut(AppRun run, VisitScheduleTabbedPage tabs, int list, int row, bool checkOut = true)
        {
            AppRun.TapVisit(tabs, list, row);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCheckInPopup);
            // A fixed location is set only for the check-in and cleared in finally, so later steps
            // never see it, even when the wait fails.
            Geolocation.Current = new Xamarin.Essentials.Location(18.5204, 73.8567);
            try
            {
                ((VisitScheduleViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext).OnTimeCheckInCommand.Execute(null);
                // Waiting for ViewForMap makes sure the location is read before it is cleared.
                await AppRun.WaitFor(() => run.CurrentPage is CheckInPage && ((CheckInPageViewModel)run.CurrentPage.BindingContext).ViewForMap != null);
            }
            finally
            {
                Geolocation.Current = null;
            }
            var checkIn = (CheckInPageViewModel)run.CurrentPage.BindingContext;
            checkIn.OnNextClicked.Execute(null);
            // A loaded stock list and no open popup mean the visit page is ready for the
            // check-out.
            await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage page && ((VisitDetailViewModel)page.BindingContext).AddStockDetailsList != null
                && PopupNavigation.Instance.PopupStack.Count == 0);
            if (checkOut)
            {
                var detail = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                detail.MinutesOfMeetingsText = "Met the owner";
                detail.CheckOutCommand.Execute(null);
            }
            else
            {
                // Back from the visit's page and from the check-in page.
                await run.CurrentPage.Navigation.PopAsync();
                await run.CurrentPage.Navigation.PopAsync();
            }
            // Both branches end on the route's tabs with no popup, so the next call can tap
            // another visit.
            await AppRun.WaitFor(() => run.CurrentPage == tabs && PopupNavigation.Instance.PopupStack.Count == 0);
        }
    }
}
