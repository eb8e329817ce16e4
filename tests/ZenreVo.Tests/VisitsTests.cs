/*
 * Drives the visits screens end to end through the AppRun harness and checks each outcome twice:
 * once on the view models and pages, and once in the shared backend store. Every test runs its
 * body inside AppRun.Use and signs in first. It then opens either the month list of route plans or
 * one route's tabs and fires the view-model commands. Each command runs asynchronously, so every
 * step waits on a visible condition through AppRun.WaitFor before asserting. Most tests then set
 * Connectivity.NetworkAccess to None and repeat the action. They expect the change to land in a
 * named LocalManager queue, while the backend store keeps its earlier rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.LocalModel;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Store = Backend.Store;

namespace ZenreVo.Tests
{
    public class VisitsTests
    {
        /// <summary>
        /// Tests the month list of route plans: today's plan at first, four June 2025 plans once
        /// the month changes, and a reload after a store edit.
        /// </summary>
        [Fact]
        public async Task Month_routes_show_dates_status_and_counts_and_reload_on_month_change_and_pull_to_refresh()
        {
            await AppRun.Use(async run =>
            {
                // The id returned for today's plan is the only entry expected before any month is
                // picked.
                var today = run.AddTodayPlan(false, 101);
                await run.SignIn();
                var vm = await run.OpenMyVisits();
                Assert.Equal(new[] { today }, vm.MyVisitsList.Select(r => r.Id));

                // Setting MonthAndYear starts the reload, so the count of four is awaited rather
                // than asserted at once.
                vm.MonthAndYear = AppRun.June2025;
                await AppRun.WaitFor(() => vm.MyVisitsList.Count == 4);
                // The expected ids are in ascending order, so the test depends on the order of the
                // list as well as its contents.
                Assert.Equal(new long[] { 11, 12, 13, 14 }, vm.MyVisitsList.Select(r => r.Id));
                var west = vm.MyVisitsList[1];
                Assert.Equal("Pune West", west.RouteName);
                // A plan that spans two days shows both dates as "dd MMM yyyy", joined by " - ".
                Assert.Equal("03 Jun 2025 - 04 Jun 2025", west.VisitDate);
                Assert.Equal("Approved", west.StatusName);
                Assert.Equal("Total Visits : 3", west.TotalVisitsString);
                Assert.Equal("Pending", vm.MyVisitsList[2].StatusName);
                Assert.Equal("Cancellation pending", vm.MyVisitsList[3].StatusName);

                // The backend store is read and written under its Sync lock here and in every
                // later test, since the app's requests reach the same store.
                var store = global::Backend.BackendServer.Store;
                // This changes plan 13 straight in the store, so only a real refetch can make its
                // row show "Approved".
                lock (store.Sync) store.Find("routePlans", 13)["statusId"] = 1;
                // Keeping the current collection lets the wait tell a replaced list apart from the
                // old one, which could still hold the stale status.
                var list = vm.MyVisitsList;
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // The wait also needs IsRefreshing to drop back to false, so the assertion runs
                // only after the pull-to-refresh has finished.
                await AppRun.WaitFor(() => vm.MyVisitsList != list && !vm.IsRefreshing);
                Assert.Equal("Approved", vm.MyVisitsList.Single(r => r.Id == 13).StatusName);

                // Back goes to the dashboard and is handled there, so the app is not closed too.
                Assert.True(run.App.MainPage.SendBackButtonPressed());
                // After the back press is handled, the dashboard must be the current page.
                Assert.IsType<Dashboard>(run.CurrentPage);
            });
        }

        /// <summary>
        /// Tests editing a plan's route: online it saves to the store, offline it is queued and the
        /// store keeps its old value.
        /// </summary>
        [Fact]
        public async Task Editing_a_route_saves_the_picked_route_and_offline_queues_the_change()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var vm = await run.OpenMyVisits(AppRun.June2025);
                // The answer is queued before the command runs, so the action sheet the command
                // shows can take "Pune West" from the queue.
                Platform.Phone.ActionSheetAnswers.Enqueue("Pune West");
                vm.RouteEditCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 13));
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Route updated successfully"));
                // Only the two route names are offered as action-sheet buttons.
                Assert.Equal(new[] { "Pune East", "Pune West" }, Platform.Phone.ActionSheets.Last().Buttons);
                await AppRun.WaitFor(() => vm.MyVisitsList.Single(r => r.Id == 13).RouteName == "Pune West");
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    // With the Sync lock held, the test expects plan 13 to carry routeId 2 after
                    // "Pune West" is picked.
                    Assert.Equal(2, Store.Long(store.Find("routePlans", 13)["routeId"]));
                    // The store's visits for plan 13 are expected for clients 103 and 105, in that
                    // order.
                    Assert.Equal(new long[] { 103, 105 }, store.Where("visits", "routePlanId", 13).Select(v => Store.Long(v["clientId"]).Value));
                }

                // With no network, the same edit still shows the success alert but must not reach
                // the store.
                Connectivity.NetworkAccess = NetworkAccess.None;
                Platform.Phone.ActionSheetAnswers.Enqueue("Pune East");
                vm.RouteEditCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 12));
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count(a => a.Message == "Route updated successfully") == 2);
                // The queue named "EditMyVisitSync" must hold exactly one record: plan 12 with
                // route 1, the id for "Pune East" in this run.
                var queued = LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync").Single();
                Assert.Equal(12, queued.Id);
                Assert.Equal(1, queued.RouteId);
                await AppRun.WaitFor(() => vm.MyVisitsList.Single(r => r.Id == 12).RouteName == "Pune East");
                // The store still shows routeId 2 for plan 12, which proves the offline edit
                // stayed in the local queue.
                lock (store.Sync) Assert.Equal(2, Store.Long(store.Find("routePlans", 12)["routeId"]));
            });
        }

        /// <summary>
        /// Tests cancelling a whole plan: a reason is required, the status becomes "Cancellation
        /// pending", and offline it is queued.
        /// </summary>
        [Fact]
        public async Task Cancelling_a_route_needs_a_reason_shows_cancellation_pending_and_offline_queues_it()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var vm = await run.OpenMyVisits(AppRun.June2025);
                vm.RouteCancelCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 12));
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                // The cancel popup is awaited first, so the four reasons are checked only after
                // they have loaded.
                Assert.Equal(4, vm.CancellationReasonsList.Count);

                // Submitting with no reason selected must set WarningMessage and leave the popup
                // as the only one on the stack.
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => !string.IsNullOrEmpty(vm.WarningMessage));
                Assert.Equal("Please select a cancellation reason before cancelling the visit.", vm.WarningMessage);
                Assert.IsType<VisitCancelationPopup>(PopupNavigation.Instance.PopupStack.Single());

                // Reason index 2 is expected to be stored as cancelReasonId 3; later, index 0 is
                // queued as 1, so in this data each reason id is its index plus one.
                vm.SelectedCancellationReason = vm.CancellationReasonsList[2];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => vm.MyVisitsList.Single(r => r.Id == 12).StatusName == "Cancellation pending");
                Assert.Empty(PopupNavigation.Instance.PopupStack);
                // Once cancellation is pending, the row can no longer be cancelled.
                Assert.False(vm.MyVisitsList.Single(r => r.Id == 12).IsCancelable);
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    // The route plan row keeps the cancellation in two fields: cancelledStatus and
                    // the chosen reason's id.
                    Assert.Equal(2, Store.Long(store.Find("routePlans", 12)["cancelledStatus"]));
                    Assert.Equal(3, Store.Long(store.Find("routePlans", 12)["cancelReasonId"]));
                }

                // Offline, the second cancellation is checked only through the row status and the
                // queue named "CancelMyVisitSync".
                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.RouteCancelCommand.Execute(vm.MyVisitsList.Single(r => r.Id == 13));
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                // The reasons list is checked again after the popup reopens, expecting the same
                // four entries offline.
                Assert.Equal(4, vm.CancellationReasonsList.Count);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[0];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => vm.MyVisitsList.Single(r => r.Id == 13).StatusName == "Cancellation pending");
                var queued = LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync").Single();
                Assert.Equal(13, queued.Id);
                Assert.Equal(1, queued.CancelReasonId);
            });
        }

        /// <summary>
        /// Tests opening plan 12: the tab title, the expenses tab, the visits split into lists, and
        /// the legend popup.
        /// </summary>
        [Fact]
        public async Task Tapping_a_route_shows_its_visits_by_list_its_expenses_tab_and_the_colour_legend()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // OpenRoute hands back both the tabbed page and the route's view model, so pages
                // and data can be checked together.
                var (tabs, vm) = await run.OpenRoute(12, AppRun.June2025);
                Assert.Equal("Pune West", tabs.Title);
                // The second tab is expected to be the expenses page.
                Assert.IsType<ExpensesPage>(tabs.Children[1]);
                Assert.Equal(new[] { "City Pet Hospital", "Deccan Agro Distributors" }, vm.AssignedVisits.Select(v => v.ClientName));
                Assert.Empty(vm.UnAssignedVisits);
                // Follow-up and cancelled visits sit in their own lists, apart from the assigned
                // ones.
                Assert.Equal(new long[] { 1007 }, vm.FollowUpVisits.Select(v => v.VisitId));
                Assert.Equal(new long[] { 1008 }, vm.CancelledVisits.Select(v => v.VisitId));
                Assert.True(vm.CancelledVisits[0].IsCancelledVisible);

                // The legend command takes no parameter and is confirmed only by its popup coming
                // to the top of the stack.
                vm.OnVisitScheduleInformation_Tapped.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitScheduleInformationPopup);
            });
        }

        /// <summary>
        /// Tests starting a trip: the store records the route check-in and the visit list is
        /// enabled; offline, the start is queued.
        /// </summary>
        [Fact]
        public async Task Starting_the_trip_records_the_route_check_in_and_enables_the_visits_and_offline_queues_it()
        {
            await AppRun.Use(async run =>
            {
                // Two of today's plans are added so the online and offline starts act on different
                // plans.
                var online = run.AddTodayPlan(false, 101, 102);
                var offline = run.AddTodayPlan(false, 104);
                await run.SignIn();
                var (tabs, vm) = await run.OpenRoute(online);
                // Before the trip starts, only the start button is enabled and the visit list is
                // not.
                Assert.True(vm.IsStartTripEnable);
                Assert.False(vm.IsListEnable);
                vm.StartTripCommand.Execute(null);
                // The wait also needs an empty popup stack, so the asserts that follow see the
                // state after any popup has closed.
                await AppRun.WaitFor(() => vm.IsListEnable && vm.IsAddVisitEnable && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("TRIP STARTED", vm.StartTripText);
                Assert.True(vm.IsAddVisitEnable);
                Assert.False(vm.IsStartTripEnable);
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    Assert.True(Store.Bool(store.Find("routePlans", online)["isRouteStarted"]));
                    // Exactly one routeCheckIns row exists, and it belongs to the online plan.
                    Assert.Equal(online, Store.Long(store.All("routeCheckIns").Single()["routePlanId"]));
                }

                Connectivity.NetworkAccess = NetworkAccess.None;
                (tabs, vm) = await run.OpenRoute(offline);
                // The offline plan's route is opened with no network before the trip is started,
                // so the start cannot reach the store.
                vm.StartTripCommand.Execute(null);
                await AppRun.WaitFor(() => vm.IsListEnable);
                // The queued record carries IsStartRoute and a single inner check-in whose Id is
                // the plan id.
                var queued = LocalManager<ListCheckInModel>.Instance.ReadListOfData("StartTripSync").Single();
                Assert.True(queued.IsStartRoute);
                Assert.Equal(offline, queued.ListOfCheckInModel.Single().Id);
                // The store still has only the online check-in.
                lock (store.Sync) Assert.Single(store.All("routeCheckIns"));
            });
        }

        /// <summary>
        /// Tests adding visits: from the route's clients, as a technical visit by typed name, and
        /// offline.
        /// </summary>
        [Fact]
        public async Task Adding_a_visit_for_a_route_client_or_a_technical_visit_shows_it_unassigned_and_offline_queues_it()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101);
                await run.SignIn();
                var (tabs, vm) = await run.OpenRoute(plan);
                vm.OpenAddVisitPopupCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddVisitPopup);
                // The client picker offers these three names, in this order.
                Assert.Equal(new[] { "Sunrise Veterinary Clinic", "Green Pastures Dairy", "Shree Medical Stores" }, vm.ClientsList.Select(c => c.Text));
                // Adding with no client selected must raise the "Please select client" alert.
                vm.ADDVisitCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Please select client"));

                vm.OpenClientListPopUpCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
                // Tapping row 1 of the suggestion list picks "Green Pastures Dairy", whose client
                // id is 102.
                PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList").NotifyRowTapped(1);
                await AppRun.WaitFor(() => vm.ClientSelectedModel != null);
                Assert.Equal("Green Pastures Dairy", vm.ClientNameText);
                vm.ADDVisitCommand.Execute(null);
                await AppRun.WaitFor(() => vm.UnAssignedVisits.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal(102, vm.UnAssignedVisits[0].ClientId);
                // A visit added on the device is marked as added and shown as unassigned.
                Assert.True(vm.UnAssignedVisits[0].IsAddedVisit);

                vm.OpenAddVisitPopupCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddVisitPopup);
                // The technical option takes a typed name in place of a picked client.
                vm.TechnicalClientSelectCommand.Execute(null);
                vm.TechnicalClientName = "Patil goat farm";
                vm.ADDVisitCommand.Execute(null);
                await AppRun.WaitFor(() => vm.UnAssignedVisits.Count == 2 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Patil goat farm", vm.UnAssignedVisits[1].ClientName);
                Assert.True(vm.UnAssignedVisits[1].IsTechnicalVisit);
                var store = global::Backend.BackendServer.Store;
                // The plan now has three stored visits: the one for client 101 made by
                // AddTodayPlan, plus the two added here.
                lock (store.Sync) Assert.Equal(3, store.Where("visits", "routePlanId", plan).Count());

                Connectivity.NetworkAccess = NetworkAccess.None;
                vm.OpenAddVisitPopupCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AddVisitPopup);
                vm.OpenClientListPopUpCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
                var clients = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
                // The row is found by the client's Value of 104, so the test still works if the
                // list order changes.
                clients.NotifyRowTapped(((IEnumerable<object>)clients.ItemsSource).Cast<ClientListModel>().ToList().FindIndex(c => c.Value == 104));
                vm.ADDVisitCommand.Execute(null);
                await AppRun.WaitFor(() => vm.UnAssignedVisits.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                var queued = LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync").Single();
                Assert.Equal(104, queued.ClientId);
                Assert.Equal(plan, queued.RouteId);
                // The visit shown in the list and the queued record share the same VisitId.
                Assert.Equal(queued.VisitId, vm.UnAssignedVisits[0].VisitId);
                // The store still counts three visits for the plan, so the offline add never
                // reached it.
                lock (store.Sync) Assert.Equal(3, store.Where("visits", "routePlanId", plan).Count());
            });
        }

        /// <summary>
        /// Tests cancelling a single visit: a reason is required, the visit moves to the cancelled
        /// list, and offline it is queued.
        /// </summary>
        [Fact]
        public async Task Cancelling_a_visit_needs_a_reason_moves_it_to_the_cancelled_list_and_offline_queues_it()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101, 102);
                await run.SignIn();
                var (tabs, vm) = await run.OpenRoute(plan);
                var visit = vm.AssignedVisits[0];
                // The visit is tapped through its cancel control, at group 0 and row 0 of the
                // route tab.
                AppRun.TapVisit(tabs, 0, 0, cancel: true);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => !string.IsNullOrEmpty(vm.WarningMessage));
                Assert.IsType<VisitCancelationPopup>(PopupNavigation.Instance.PopupStack.Single());
                // Reason index 3 is expected to be stored as cancelReasonId 4.
                vm.SelectedCancellationReason = vm.CancellationReasonsList[3];
                vm.SubmitCancellationReason.Execute(null);
                await AppRun.WaitFor(() => vm.CancelledVisits.Count == 1 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal(visit.VisitId, vm.CancelledVisits[0].VisitId);
                // One of the two assigned visits is left after the first one moves to the
                // cancelled list.
                Assert.Single(vm.AssignedVisits);
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    var stored = store.Find("visits", visit.VisitId);
                    // The stored visit is checked for visitTypeId 6, the same value the offline
                    // queue carries below.
                    Assert.Equal(6, Store.Long(stored["visitTypeId"]));
                    Assert.Equal(4, Store.Long(stored["cancelReasonId"]));
                }

                Connectivity.NetworkAccess = NetworkAccess.None;
                visit = vm.AssignedVisits[0];
                // This time the cancel command is run with the visit as its parameter, not through
                // a tap.
                vm.CancelClientVisit.Execute(visit);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCancelationPopup);
                vm.SelectedCancellationReason = vm.CancellationReasonsList[0];
                vm.SubmitCancellationReason.Execute(null);
                // The wait matches on VisitId, because the cancelled list already holds the first
                // visit.
                await AppRun.WaitFor(() => vm.CancelledVisits.Any(v => v.VisitId == visit.VisitId) && PopupNavigation.Instance.PopupStack.Count == 0);
                var queued = LocalManager<AddVisitModel>.Instance.ReadListOfData("CancelSingleVisitSync").Single();
                Assert.Equal(visit.VisitId, queued.VisitId);
                Assert.Equal(1, queued.CancelReasonId);
                Assert.Equal(6, queued.VisiteTypeId);
            });
        }

        /// <summary>
        /// Tests checking out for the day: online it is stored and the app returns to the visits
        /// list; offline it is queued.
        /// </summary>
        [Fact]
        public async Task Checking_out_for_the_day_is_recorded_and_goes_back_and_offline_is_queued()
        {
            await AppRun.Use(async run =>
            {
                var online = run.AddTodayPlan(true, 101);
                var offline = run.AddTodayPlan(true, 102);
                await run.SignIn();
                var (tabs, vm) = await run.OpenRoute(online);
                // With this plan the bottom button reads as a day check-out.
                Assert.Equal("CHECK OUT FOR THE DAY", vm.ButtonText);
                vm.CheckOutForTheDayOrTrip.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
                // The success alert is checked after the app has gone back to the visits list.
                Assert.Contains(Platform.Phone.Alerts, a => a.Message == "Checked out successfully");
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync) Assert.Equal(online, Store.Long(store.All("dayCheckOuts").Single()["routePlanId"]));

                Connectivity.NetworkAccess = NetworkAccess.None;
                (tabs, vm) = await run.OpenRoute(offline);
                vm.CheckOutForTheDayOrTrip.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
                // The queued check-out carries the plan id in MTPDetailId.
                Assert.Equal(offline, LocalManager<CheckOutDayModel>.Instance.ReadListOfData("CheckOutForTheDaySync").Single().MTPDetailId);
                // The store still holds only the online check-out.
                lock (store.Sync) Assert.Single(store.All("dayCheckOuts"));
            });
        }

        /// <summary>
        /// Tests the check-in popup of a visit that has no check-in yet, using both its on-time and
        /// its late button.
        /// </summary>
        [Fact]
        public async Task Tapping_a_visit_not_checked_in_opens_the_check_in_popup_and_its_check_ins_open_the_check_in_page()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 103);
                await run.SignIn();
                var (tabs, vm) = await run.OpenRoute(plan);
                // The loop runs the on-time path first and the late path second.
                foreach (var late in new[] { false, true })
                {
                    AppRun.TapVisit(tabs, 0, 0);
                    await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCheckInPopup);
                    // The popup's fields are read from its BindingContext, expected to be a
                    // VisitScheduleViewModel.
                    var popup = (VisitScheduleViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext;
                    Assert.Equal("City Pet Hospital", popup.ClientName);
                    Assert.Equal("7 Baner Road, Baner, Pune", popup.ClientAddress);
                    // The date is compared with today's date formatted as "dd MMM yyyy".
                    Assert.Equal(DateTime.Now.ToString("dd MMM yyyy"), popup.CheckInDate);
                    (late ? popup.LateCheckInCommand : popup.OnTimeCheckInCommand).Execute(null);
                    await AppRun.WaitFor(() => run.CurrentPage is CheckInPage);
                    // Waiting for the popups to close first means the page that is read next is
                    // the check-in page and not a leftover popup.
                    await AppRun.PopupsClosed();
                    var checkIn = (CheckInPageViewModel)run.CurrentPage.BindingContext;
                    // LateCheckIn on the check-in page must match the button that was pressed.
                    Assert.Equal(late, checkIn.LateCheckIn);
                    // Popping back to the route page lets the next loop pass tap the same visit
                    // again.
                    await run.CurrentPage.Navigation.PopAsync();
                }
            });
        }

        /// <summary>
        /// Calls APIManager straight with the signed-in user's token to check status codes: 409 for
        /// forbidden state changes, 400 for missing fields, 404 for another user's route.
        /// </summary>
        [Fact]
        public async Task The_backend_refuses_what_the_rules_forbid_and_stores_a_visit_check_in()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101, 102);
                await run.SignIn();
                // The token comes from the stored user profile named "userprofile".
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single().Token;
                var api = APIManager.Instance;

                // A started route can't be changed or cancelled; a cancellation needs a reason.
                Assert.Equal(409, (await api.UpdateMyVisitRoute(token, new MyVisitsListModel { Id = 11, RouteId = 2 })).StatusCode);
                // Plan 11 is used here for both the route change and the cancel that are refused
                // with 409.
                Assert.Equal(409, (await api.CancelMyVisit(token, new MyVisitsListModel { Id = 11, CancelReasonId = 1 })).StatusCode);
                // A cancel request with no CancelReasonId gets 400.
                Assert.Equal(400, (await api.CancelMyVisit(token, new MyVisitsListModel { Id = 12 })).StatusCode);
                // Another user's route is not found.
                Assert.Equal(404, (await api.GetVisitsByRouteId(token, 21)).StatusCode);
                // A trip starts once, on an approved route; the check-out needs a started trip.
                Assert.Equal(409, (await api.VisitCheckIn(token, StartTrip(plan))).StatusCode);
                // A trip start on plan 13 is refused with 409.
                Assert.Equal(409, (await api.VisitCheckIn(token, StartTrip(13))).StatusCode);
                // A day check-out on plan 12 is refused with 409.
                Assert.Equal(409, (await api.CheckOutForTheDay(token, new CheckOutDayModel { MTPDetailId = 12 })).StatusCode);
                // An added visit needs a client or a technical visit's name.
                Assert.Equal(400, (await api.AddOrUpdateMyVisit(token, new AddVisitModel { RouteId = plan, VisiteTypeId = 2 })).StatusCode);

                // The check-in targets the first assigned visit, which the API returns for the
                // plan.
                var visitId = (await api.GetVisitsByRouteId(token, plan)).Data.AssignedVisits[0].VisitId;
                var checkIn = new ListCheckInModel
                {
                    IsStartRoute = false,
                    ListOfCheckInModel = new List<CheckInModel>
                    {
                        new CheckInModel
                        {
                            // The check-in is sent for 10:00 today with IsCheckInOnTime set to
                            // false; the store later shows isLateEntry as true.
                            Id = visitId, Date = DateTime.Today.AddHours(10), Time = TimeSpan.FromHours(10), Lat = 18.5m, Lng = 73.8m,
                            IsCheckInOnTime = false, IsSynchOnTime = true, ModifiedBy = 1,
                            AlongWithUserList = new List<AlongWithUserList> { new AlongWithUserList { Value = 7, Text = "Ravi" } },
                        },
                    },
                };
                var answer = await api.VisitCheckIn(token, checkIn);
                Assert.Equal(200, answer.StatusCode);
                Assert.Equal(visitId, answer.Data.VisitId);
                // Sending the same check-in a second time gets 409.
                Assert.Equal(409, (await api.VisitCheckIn(token, checkIn)).StatusCode);
                // A checked-in visit can't be cancelled.
                Assert.Equal(409, (await api.AddOrUpdateMyVisit(token, new AddVisitModel { RouteId = plan, VisitId = visitId, VisiteTypeId = 6, CancelReasonId = 1 })).StatusCode);
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    // Only one visitCheckIns row is expected; it keeps the coordinates and the
                    // list of people the user went with.
                    var stored = store.All("visitCheckIns").Single();
                    Assert.Equal(visitId, Store.Long(stored["visitId"]));
                    Assert.Equal(18.5m, Store.Dec(stored["lat"]));
                    Assert.Equal("Ravi", Store.Str(stored["alongWithUserList"][0]["text"]));
                    var visit = store.Find("visits", visitId);
                    // Once checked in, the visit's statusId is expected to be 7.
                    Assert.Equal(7, Store.Long(visit["statusId"]));
                    Assert.True(Store.Bool(visit["isLateEntry"]));
                }
            });
        }

        /// <summary>
        /// Builds a start-trip request for one plan with both start flags set and the current date
        /// and time.
        /// </summary>
        static ListCheckInModel StartTrip(long planId) => new ListCheckInModel
        {
            IsStartRoute = true,
            IsStartTrip = true,
            ListOfCheckInModel = new List<CheckInModel> { new CheckInModel { Id = planId, Date = DateTime.Now, Time = DateTime.Now.TimeOfDay } },
        };
    }
}
