using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.ContentViews;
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
        static readonly DateTime June2025 = new DateTime(2025, 6, 10);

        [Fact]
        public async Task Route_changes_and_cancellations_made_offline_are_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                var vm = await OpenMyVisits(run, June2025);
                Connectivity.NetworkAccess = NetworkAccess.None;
                Platform.Phone.ActionSheetAnswers.Enqueue("Pune East");
                vm.RouteEditCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 12));
                await AppRun.WaitFor(() => LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync").Count == 1);
                vm.RouteCancelCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 13));
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[0];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync").Count == 1);
                var store = Server(run);
                lock (store.Sync) Assert.Equal(2, Long(store.Find("routePlans", 12)["routeId"]));

                await Reconnect();
                Assert.Empty(LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync"));
                Assert.Empty(LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync"));
                lock (store.Sync)
                {
                    Assert.Equal(1, Long(store.Find("routePlans", 12)["routeId"]));
                    Assert.Equal((2L, 1L), (Long(store.Find("routePlans", 13)["cancelledStatus"]).Value, Long(store.Find("routePlans", 13)["cancelReasonId"]).Value));
                }
            }
        }

        [Fact]
        public async Task A_trip_started_visited_and_closed_offline_is_sent_in_order_on_reconnect()
        {
            using (var run = new AppRun())
            {
                var plan = AddTodayPlan(run, false, 101, 102);
                await StartSignedIn(run);
                var (tabs, vm) = await OpenRoute(run, plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.StartTripCommand.Execute(null);
                await AppRun.WaitFor(() => vm.IsListEnable);
                var cancelled = vm.AssignedVisits[1].VisitId;
                vm.CancelClientVisit.Execute(vm.AssignedVisits[1]);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[1];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => vm.CancelledVisits.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                var visited = vm.AssignedVisits[0].VisitId;
                await CheckInAndOut(run, tabs, 0, 0);
                vm.CheckOutForTheDayOrTrip.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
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
                Assert.DoesNotContain(Platform.Phone.Alerts, a => a.Title == "Error to Sync");
                var store = Server(run);
                lock (store.Sync)
                {
                    Assert.True(Bool(store.Find("routePlans", plan)["isRouteStarted"]));
                    Assert.Equal((6L, 2L), (Long(store.Find("visits", cancelled)["visitTypeId"]).Value, Long(store.Find("visits", cancelled)["cancelReasonId"]).Value));
                    Assert.Equal(6, Long(store.Find("visits", visited)["statusId"]));
                    Assert.True(Bool(store.Find("visits", visited)["isOfflineEntry"]));
                    Assert.Equal("Met the owner", Str(store.All("visitCheckOuts").Single()["mom"]));
                    Assert.Equal(plan, Long(store.All("dayCheckOuts").Single()["routePlanId"]));
                }
            }
        }

        [Fact]
        public async Task Visits_added_offline_are_sent_each_with_its_own_check_in_and_check_out()
        {
            using (var run = new AppRun())
            {
                var plan = AddTodayPlan(run, true, 101);
                await StartSignedIn(run);
                var (tabs, vm) = await OpenRoute(run, plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                await AddVisit(vm, 104);
                await AddVisit(vm, 102);
                await CheckInAndOut(run, tabs, 1, 0);
                await CheckInAndOut(run, tabs, 1, 1, checkOut: false);
                Assert.Equal(2, LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync").Count);
                Assert.Equal(2, LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC).Count);
                Assert.Single(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync"));

                await Reconnect();
                Assert.Empty(LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync"));
                Assert.Empty(LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC));
                Assert.Empty(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync"));
                var store = Server(run);
                lock (store.Sync)
                {
                    var added = store.Where("visits", "routePlanId", plan).Where(v => Bool(v["isAddedVisit"])).ToList();
                    Assert.Equal(new[] { (104L, 6L), (102L, 7L) }, added.Select(v => (Long(v["clientId"]).Value, Long(v["statusId"]).Value)));
                    Assert.Equal(2, store.All("visitCheckIns").Count(c => added.Any(v => Long(v["id"]) == Long(c["visitId"]))));
                    var checkOut = store.All("visitCheckOuts").Single();
                    Assert.Equal(Long(added[0]["id"]), Long(checkOut["visitId"]));
                    Assert.Equal(DateTime.Today, Date(checkOut["date"])?.Date);
                }
            }
        }

        [Fact]
        public async Task An_order_placed_offline_is_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                Connectivity.NetworkAccess = NetworkAccess.None;
                OpenMenu(run, 41);
                var order = (NewOrderViewModel)Assert.IsType<NewsOrderPage>(run.CurrentPage).BindingContext;
                await AppRun.WaitFor(() => order.ListOfItemSelection != null && PopupNavigation.Instance.PopupStack.Count == 0);
                order.OpenPopUpCommand.Execute(null);
                await Pick("Shree");
                order.OpenPopUpCommandForSellerSeletion.Execute(null);
                await Pick("Metro");
                order.OpenPopUpCommandForItemSeletion.Execute(null);
                await Pick("Calcivet");
                order.QuantityForAddItem = "4";
                order.AddItemAddCommand.Execute(null);
                var store = Server(run);
                var before = store.All("orders").Count();
                order.NewOrderSubmitCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is AllOrdersPage);
                Assert.Single(LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync"));

                await Reconnect();
                Assert.Empty(LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync"));
                lock (store.Sync)
                {
                    Assert.Equal(before + 1, store.All("orders").Count());
                    var sent = store.All("orders").Last();
                    Assert.Equal((104L, 202L, 4m), (Long(sent["clientId"]).Value, Long(sent["sellerId"]).Value, Dec(sent["items"][0]["quantity"]).Value));
                }
            }
        }

        [Fact]
        public async Task An_expense_added_offline_is_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                Connectivity.NetworkAccess = NetworkAccess.None;
                new MasterMenuItem { ID = 19 }.NavigationCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage);
                var list = (ListOfExpensesPageViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => list.ListOfExpenses != null);
                list.OpenExpensesPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ExpensesPage);
                var form = (ExpenseViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => form.ModeOfTransportList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                form.Date = new DateTime(2025, 6, 9);
                form.ReasonTitle = "Satara depot trip";
                form.ModeOfTransportSelectedModel = form.ModeOfTransportList.Single(m => m.Text == "Train");
                form.ModeOfTransportDistance = "90";
                form.ModeOfTransportFare = "65";
                form.AddModeOfTransportCommand.Execute(null);
                form.SubmitExpensesCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage);
                Assert.Single(LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync"));

                await Reconnect();
                Assert.Empty(LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync"));
                var store = Server(run);
                lock (store.Sync)
                {
                    Assert.Equal(6, store.All("expenses").Count());
                    Assert.Single(store.All("expenses"), e => Str(e["reasonTitle"]) == "Satara depot trip");
                }
            }
        }

        [Fact]
        public async Task A_lead_added_offline_is_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                var menu = (MasterViewModel)((MasterDetailPage)run.App.MainPage).Master.BindingContext;
                ((StackLayout)menu.MasterMenuList.Content).Children.Select(v => v.BindingContext).OfType<MasterMenuItem>().Single(m => m.ID == 17)
                    .NavigationCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is LeadsDetailPage page && ((LeadViewModel)page.BindingContext).LeadsList != null
                    && PopupNavigation.Instance.PopupStack.Count == 0);
                ((LeadViewModel)run.CurrentPage.BindingContext).OpenNewLeadPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is NewLeadPage page && page.BindingContext is NewLeadViewModel form
                    && form.ListOfSubType != null && form.ListOfDoctorSpecialization != null);
                var form = (NewLeadViewModel)run.CurrentPage.BindingContext;
                // The address search needs the network: the address is picked before going offline.
                form.OpenAddressPopUpCommand.Execute(null);
                ((SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last()).FindByName<Entry>("SearchEntry").Text = "market";
                await AppRun.WaitFor(() => Rows().Any(r => Text(r) == "Market Yard, Gultekdi, Pune, Maharashtra, India"));
                TapRow("Market Yard, Gultekdi, Pune, Maharashtra, India");
                var lead = (LeadsModel)typeof(NewLeadViewModel).GetField("leadsModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                await AppRun.WaitFor(() => lead.Latitude != 0);

                Connectivity.NetworkAccess = NetworkAccess.None;
                form.Name = "Gultekdi Agro Store";
                form.OpenPopUpCommand.Execute(null);
                TapRow("Retailer");
                form.MobileNumber1 = "9876509999";
                form.EmailAddress = "gultekdi.agro@example.com";
                form.AddCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is LeadsDetailPage);
                Assert.Single(LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync));

                await Reconnect();
                Assert.Empty(LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync));
                var store = Server(run);
                lock (store.Sync)
                {
                    var sent = store.All("leads").Single(l => Str(l["name"]) == "Gultekdi Agro Store");
                    Assert.Equal(("9876509999", 2L), (Str(sent["mobile1"]), Long(sent["leadTypeId"]).Value));
                }
            }
        }

        [Fact]
        public async Task A_collection_taken_offline_is_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                new ClientsListModel { Id = 105, Name = "Deccan Agro Distributors", IsDirectClient = true }.ItemSelectedCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ClientsOrdersTabbedPage && PopupNavigation.Instance.PopupStack.Count == 0);
                var tabs = (ClientsOrdersTabbedPage)run.CurrentPage;
                var payments = tabs.Children.OfType<ClientPendingPaymentsPage>().Single();
                ((ClientsOrdersTabbedPageViewModel)payments.BindingContext).OpenAddNewPaymentPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is NewCollectionPage page
                    && ((NewCollectionViewModel)page.BindingContext).ClientsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                var form = (NewCollectionViewModel)run.CurrentPage.BindingContext;
                form.OpenPopUpCommand.Execute(null);
                TapRow("Deccan Agro Distributors");
                await AppRun.WaitFor(() => form.ClientSelectedModel?.Value == 105 && form.InvoiceNumberList != null);
                form.InvoiceNumber = form.InvoiceNumberList.Single(i => i.Value == 103);
                form.ReceivedDate = DateTime.Today;
                form.ModeOfPaymentSelected = form.ListOfModeOfPayment.Single(m => m.Value == 3);
                form.TransactionNumber = "NEFT120612";
                form.Amount = "2500";
                Connectivity.NetworkAccess = NetworkAccess.None;
                form.UpdateCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage == tabs && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Single(LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList"));

                await Reconnect();
                Assert.Empty(LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList"));
                var store = Server(run);
                lock (store.Sync)
                {
                    var sent = store.All("collections").Single(c => Str(c["transactionNo"]) == "NEFT120612");
                    Assert.Equal((105L, 103L, 2500m), (Long(sent["clientId"]).Value, Long(sent["invoiceId"]).Value, Dec(sent["amount"]).Value));
                    Assert.Equal(3500m, Dec(store.Find("invoices", 103)["outstandingAmount"]));
                }
            }
        }

        [Fact]
        public async Task A_return_submitted_offline_is_sent_on_reconnect()
        {
            using (var run = new AppRun())
            {
                await StartSignedIn(run);
                var menu = (MasterViewModel)((MasterDetailPage)run.App.MainPage).Master.BindingContext;
                ((StackLayout)menu.MasterMenuList.Content).Children.OfType<MasterMenuItemView>().Select(v => (MasterMenuItem)v.BindingContext)
                    .Single(m => m.ID == 24).NavigationCommand.Execute(null);
                var returns = (ReturnPendingViewModel)Assert.IsType<ReturnPendingPage>(run.CurrentPage).BindingContext;
                await AppRun.WaitFor(() => returns.ListOfReturns != null && PopupNavigation.Instance.PopupStack.Count == 0);
                returns.OpenNewReturnsPageCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is NewReturnOrderPage);
                var vm = (NewReturnOrderViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => vm.ListOfClientDemo != null && vm.ListOfSellerName != null && vm.ReturnReasonList != null
                    && PopupNavigation.Instance.PopupStack.Count == 0);
                vm.OpenClientPopUpCommand.Execute(null);
                await Pick("Sunrise Veterinary Clinic");
                vm.OpenPopUpForSellerNameCommand.Execute(null);
                await Pick("Metro Pharma Distributors");
                await AppRun.WaitFor(() => vm.InvoiceList?.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0);
                vm.SelectedInvoice = vm.InvoiceList.Single(i => i.Text == "INV-2025-0492");
                await AppRun.WaitFor(() => vm.ListOfItemName != null && PopupNavigation.Instance.PopupStack.Count == 0);
                vm.OpenPopUpForItemNameCommand.Execute(null);
                await Pick("Calcivet Injection 100 ml");
                await AppRun.WaitFor(() => vm.BatchList?.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0);
                vm.OpenPopUpForBatchCommand.Execute(null);
                await Pick("CV2507");
                vm.SelectedReturnReason = vm.ReturnReasonList[0];
                vm.QuantityForAddItem = "12";
                vm.AddItemAddCommand.Execute(null);
                var store = Server(run);
                var before = store.All("returns").Count();
                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.SubmitCommand.Execute(null);
                Assert.Single(LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList"));

                await Reconnect();
                Assert.Empty(LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList"));
                lock (store.Sync)
                {
                    Assert.Equal(before + 1, store.All("returns").Count());
                    var sent = store.All("returns").Last();
                    Assert.Equal((101L, 202L, 12m), (Long(sent["clientId"]).Value, Long(sent["sellerId"]).Value, Dec(sent["items"][0]["quantity"]).Value));
                }
            }
        }

        [Fact]
        public async Task A_check_in_and_check_out_of_a_visit_the_server_no_longer_holds_stay_queued_and_the_check_out_shows_error_to_sync()
        {
            using (var run = new AppRun())
            {
                var plan = AddTodayPlan(run, true, 101);
                await StartSignedIn(run);
                var (tabs, vm) = await OpenRoute(run, plan);
                Connectivity.NetworkAccess = NetworkAccess.None;
                var visit = vm.AssignedVisits[0].VisitId;
                await CheckInAndOut(run, tabs, 0, 0);
                var store = Server(run);
                lock (store.Sync) store.Section("visits").Remove(store.Find("visits", visit));

                await Reconnect();
                Assert.Contains(("Error to Sync", "Something went wrong"), Platform.Phone.Alerts);
                Assert.Single(LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync"));
                Assert.Single(LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync"));
                lock (store.Sync)
                {
                    Assert.Empty(store.All("visitCheckIns"));
                    Assert.Empty(store.All("visitCheckOuts"));
                }
            }
        }

        /// <summary>
        /// Signs the seed user in, then starts the app again as the phone does with the user stored:
        /// only an app started for a stored user listens for the network coming back.
        /// </summary>
        static async Task StartSignedIn(AppRun run)
        {
            await run.SignIn();
            run.Start();
            await AppRun.WaitFor(() => run.App.MainPage is MasterDetailPage && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>The network comes back: the upload runs under the sync popup, which closes when it is done.</summary>
        static async Task Reconnect()
        {
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            Assert.IsType<OfflineSyncLoadingPopUp>(PopupNavigation.Instance.PopupStack.LastOrDefault());
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);
        }

        static Backend.Store Server(AppRun run) => Backend.BackendServer.GetStore(run.Backend);

        /// <summary>Taps a menu entry (or a sub-menu entry) of the side menu by its id.</summary>
        static void OpenMenu(AppRun run, long id)
        {
            var menu = (MasterViewModel)((MasterDetailPage)run.App.MainPage).Master.BindingContext;
            var items = ((StackLayout)menu.MasterMenuList.Content).Children.Select(v => (MasterMenuItem)v.BindingContext);
            items.SelectMany(i => new[] { i }.Concat(i.SubMenuItemList ?? new List<MasterMenuItem>())).Single(i => i.ID == id)
                .NavigationCommand.Execute(null);
        }

        static List<object> Rows() =>
            ((IEnumerable)((SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last()).FindByName<ListView>("SuggestionList").ItemsSource)
                .Cast<object>().ToList();

        static string Text(object row) => (row.GetType().GetProperty("Text") ?? row.GetType().GetProperty("description")).GetValue(row) as string;

        /// <summary>Taps the row of the open suggestion popup whose text is the given one.</summary>
        static void TapRow(string text)
        {
            var popup = (SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last();
            var index = Rows().FindIndex(r => Text(r) == text);
            Assert.True(index >= 0, $"no row {text}");
            ((IListViewController)popup.FindByName<ListView>("SuggestionList")).NotifyRowTapped(index, null);
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
        }

        /// <summary>Types the text in the open suggestion popup's search box and taps the one row it leaves.</summary>
        static async Task Pick(string text)
        {
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var popup = PopupNavigation.Instance.PopupStack.Last();
            popup.FindByName<Entry>("SearchEntry").Text = text;
            var list = popup.FindByName<ListView>("SuggestionList");
            Assert.Single(list.ItemsSource.Cast<object>());
            list.NotifyRowTapped(0, null);
            await AppRun.WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        /// <summary>Adds a visit to the open route for the client picked in the add-visit popup.</summary>
        static async Task AddVisit(VisitScheduleViewModel vm, long clientId)
        {
            var count = vm.UnAssignedVisits.Count;
            vm.OpenAddVisitPopupCommand.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddVisitPopup);
            vm.OpenClientListPopUpCommand.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var clients = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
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
            TapVisit(tabs, list, row);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCheckInPopup);
            Geolocation.Current = new Xamarin.Essentials.Location(18.5204, 73.8567);
            try
            {
                ((VisitScheduleViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext).OnTimeCheckInCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is CheckInPage && ((CheckInPageViewModel)run.CurrentPage.BindingContext).ViewForMap != null);
            }
            finally
            {
                Geolocation.Current = null;
            }
            var checkIn = (CheckInPageViewModel)run.CurrentPage.BindingContext;
            checkIn.OnNextClicked.Execute(null);
            await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage && PopupNavigation.Instance.PopupStack.Count == 0);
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
            await AppRun.WaitFor(() => run.CurrentPage == tabs && PopupNavigation.Instance.PopupStack.Count == 0);
        }

        /// <summary>Taps a row of one of the visit lists of the route's visit page (0 assigned ... 3 cancelled).</summary>
        static void TapVisit(VisitScheduleTabbedPage tabs, int list, int row)
        {
            var lists = Descendants(tabs.Children[0]).OfType<ListView>().ToList();
            var cell = (ViewCell)lists[list].TemplatedItems[row];
            var tap = Descendants(cell.View).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>()).First();
            tap.Command.Execute(tap.CommandParameter);
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>
        /// Plans route 1 for the seed user from today to tomorrow, approved, with assigned visits to
        /// the clients (the seed's plans lie in the past, and only a route in its dates can start).
        /// </summary>
        static long AddTodayPlan(AppRun run, bool started, params long[] clientIds)
        {
            var store = Server(run);
            lock (store.Sync)
            {
                var plan = store.Add("routePlans", new JsonObject
                {
                    ["userId"] = 1,
                    ["routeId"] = 1,
                    ["fromDate"] = DateTime.Today.ToString("s"),
                    ["toDate"] = DateTime.Today.AddDays(1).ToString("s"),
                    ["statusId"] = 1,
                    ["cancelledStatus"] = null,
                    ["cancelReasonId"] = null,
                    ["isRouteStarted"] = started,
                    ["routeCheckInDateTime"] = started ? DateTime.Today.ToString("s") : null,
                });
                var id = Long(plan["id"]).Value;
                foreach (var clientId in clientIds)
                    store.Add("visits", new JsonObject
                    {
                        ["routePlanId"] = id, ["clientId"] = clientId, ["visitTypeId"] = 1, ["statusId"] = 2,
                        ["isTechnicalVisit"] = false, ["isAddedVisit"] = false,
                    });
                return id;
            }
        }

        /// <summary>Opens My visits from the menu and returns its view model once loaded (on the month given).</summary>
        static async Task<MyVisitsViewModel> OpenMyVisits(AppRun run, DateTime? month = null)
        {
            OpenMenu(run, 14);
            await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
            ((IPageController)run.CurrentPage).SendAppearing();
            var vm = (MyVisitsViewModel)run.CurrentPage.BindingContext;
            await AppRun.WaitFor(() => vm.MyVisitsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
            if (month != null)
            {
                var list = vm.MyVisitsList;
                vm.MonthAndYear = month.Value;
                await AppRun.WaitFor(() => vm.MyVisitsList != list && PopupNavigation.Instance.PopupStack.Count == 0);
            }
            return vm;
        }

        /// <summary>Taps the planned route in My visits and returns its visit tabs and the visit list's view model once loaded.</summary>
        static async Task<(VisitScheduleTabbedPage, VisitScheduleViewModel)> OpenRoute(AppRun run, long planId)
        {
            var myVisits = await OpenMyVisits(run);
            myVisits.MyVisitsList.Single(r => r.Id == planId).ItemSelectedCommand.Execute(null);
            await AppRun.WaitFor(() => run.CurrentPage is VisitScheduleTabbedPage);
            var tabs = (VisitScheduleTabbedPage)run.CurrentPage;
            ((IPageController)tabs).SendAppearing();
            var vm = (VisitScheduleViewModel)tabs.Children[0].BindingContext;
            await AppRun.WaitFor(() => vm.AssignedVisits != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return (tabs, vm);
        }
    }
}
