/*
 * Exercises the side menu and the pages it opens. Every entry is reached by finding its view by
 * menu ID and running its tap gesture, as a finger would. The backend store is edited before or
 * during tests to shape what the server answers. Connectivity, Settings.BaseUrl and Geolocation
 * are switched to reach the offline, failing and location paths. Results are read from the
 * MasterDetailPage, the popup stack, Platform.Phone.Alerts, the phone's LocalManager lists and the
 * store itself.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Backend;
using Refractored.XamForms.PullToRefresh;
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
    public class MenuTests
    {
        [Fact]
        public async Task Side_menu_shows_every_entry_and_sub_menu_and_each_tap_replaces_the_detail_and_closes_the_menu()
        {
            await AppRun.Use(async run =>
            {
                // A third sub-menu is added to the stored menu 15 before signing in. Its
                // appearance later shows the menu is built from what the server sends at login.
                var orders = run.Backend.GetStore().All("menus").Single(m => Long(m["id"]) == 15);
                ((JsonArray)orders["subMenus"]).Add(new JsonObject { ["id"] = 43, ["name"] = "Order Returns" });
                await SignIn(run);
                var master = (MasterDetailPage)run.App.MainPage;

                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single();
                Assert.Equal(user.MenuList.Select(m => m.Name), MenuViews(run).Select(v => ((MasterMenuItem)v.BindingContext).Title));
                var ordersView = MenuViews(run).Single(v => ((MasterMenuItem)v.BindingContext).ID == 15);
                var ordersItem = (MasterMenuItem)ordersView.BindingContext;
                Assert.Equal(new[] { "New Order", "Order List", "Order Returns" },
                    ((StackLayout)ordersItem.MasterSubMenuList.Content).Children.Select(v => ((MasterMenuItem)v.BindingContext).Title));

                // The menu is opened first, so the test can check that expanding a sub-menu leaves
                // it open.
                master.IsPresented = true;
                // The first tap expands the sub-menu and turns the arrow to 0. The second tap
                // collapses it and turns the arrow back to -90.
                Tap(ordersView);
                Assert.True(ordersItem.IsSubMenuShow);
                Assert.Equal(0, ordersItem.DropDownArrow);
                Assert.True(master.IsPresented);
                Tap(ordersView);
                Assert.False(ordersItem.IsSubMenuShow);
                Assert.Equal(-90, ordersItem.DropDownArrow);

                // Each leaf entry ID is paired with the page type it must put at the root of a new
                // NavigationPage detail. Entry 15 is absent because it only toggles its sub-menu.
                var pages = new (long Id, Type Page)[]
                {
                    (23, typeof(Dashboard)), (14, typeof(MyVisitsView)), (41, typeof(NewsOrderPage)), (42, typeof(OrderPage)),
                    (24, typeof(ReturnPendingPage)), (16, typeof(StocksTabbedPage)), (19, typeof(ListOfExpensesPage)),
                    (17, typeof(LeadsDetailPage)), (18, typeof(CollectionsListPage)), (20, typeof(TargetPage)),
                    (25, typeof(ClientsPage)), (21, typeof(Notifications)),
                };
                foreach (var (id, page) in pages)
                {
                    var before = master.Detail;
                    master.IsPresented = true;
                    Tap(EntryView(run, id));
                    // The detail is replaced rather than pushed onto, so a different Detail object
                    // marks the end of the tap.
                    await AppRun.WaitFor(() => master.Detail != before);
                    Assert.IsType(page, ((NavigationPage)master.Detail).RootPage);
                    Assert.False(master.IsPresented);
                }
            });
        }

        [Fact]
        public async Task Dashboard_counts_the_queued_check_ins_and_its_taps_open_pending_orders_visits_and_expenses()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                // Two empty check-in lists are saved under two queue keys, and the dashboard then
                // counts 2 pending syncs. So it counts stored entries, not the check-ins inside
                // them.
                LocalManager<ListCheckInModel>.Instance.SaveData(new ListCheckInModel { ListOfCheckInModel = new() }, "CheckInDataSync");
                LocalManager<ListCheckInModel>.Instance.SaveData(new ListCheckInModel { ListOfCheckInModel = new() }, Constants.CHECK_IN_ADDVISIT_DATA_SYC);
                // Tapping the dashboard entry reopens it, so the counts are read after the queues
                // were saved.
                Tap(EntryView(run, 23));
                var dashboard = (DashboardViewModel)run.CurrentPage.BindingContext;
                Assert.Equal(2, dashboard.PendingVisitSync);
                await AppRun.WaitFor(() => dashboard.RejectedExpenseRequestCount != null);
                // The expected counts come straight from this user's expenses in the store: status
                // 5 for rejected and status 2 for pending.
                var expenses = run.Backend.GetStore().Where("expenses", "userId", 1).ToList();
                Assert.Equal(expenses.Count(e => Long(e["statusId"]) == 5), dashboard.RejectedExpenseRequestCount);
                Assert.Equal(expenses.Count(e => Long(e["statusId"]) == 2), dashboard.PendingExpenseRequestCount);

                dashboard.PendingOrdersCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is OrderPage);
                // The pending-orders command opens the orders tabbed page with the pending tab
                // already selected.
                Assert.IsType<PendingOrdersPage>(((OrderPage)run.CurrentPage).CurrentPage);
                dashboard.PendingVisitsCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyVisitsView);
                dashboard.PendingExpenseRequestCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage);
                var pendingExpenses = run.CurrentPage;
                dashboard.RejectedExpenseRequestCommand.Execute(null);
                // Both expense commands open a ListOfExpensesPage, so the rejected one is told
                // apart by being a new page instance.
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage && run.CurrentPage != pendingExpenses);
            });
        }

        [Fact]
        public async Task Profile_from_the_menu_and_the_header_shows_the_servers_profile_of_the_user()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var master = (MasterDetailPage)run.App.MainPage;

                // Entry 22 opens the profile page, whose fields must match the user record in the
                // store.
                Tap(EntryView(run, 22));
                await AppRun.WaitFor(() => run.CurrentPage is MyProfileView);
                var profile = (MyProfileModel)run.CurrentPage.BindingContext;
                var stored = run.Backend.GetStore().User(1);
                Assert.Equal(Str(stored["fullName"]), profile.Name);
                Assert.Equal(Str(stored["email"]), profile.Email);
                Assert.Equal(Long(stored["mobile"]), profile.Mobile);
                // The reporting name is not read from the user record, so it is compared against a
                // fixed seed value.
                Assert.Equal("Sneha Kulkarni", profile.ReportingTo);

                var shown = run.CurrentPage;
                var menu = run.Menu;
                master.IsPresented = true;
                // The header's profile command must open a fresh profile page, show the stored
                // full name as the menu's UserName and close the menu.
                menu.MyProfileCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is MyProfileView && run.CurrentPage != shown);
                Assert.Equal(Str(stored["fullName"]), menu.UserName);
                Assert.False(master.IsPresented);
            });
        }

        [Fact]
        public async Task Profile_offline_says_no_internet_and_stays_on_the_page()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var menu = run.Menu;
                var shown = run.CurrentPage;
                Connectivity.NetworkAccess = NetworkAccess.None;

                Tap(EntryView(run, 22));
                menu.MyProfileCommand.Execute(null);
                // Both ways to the profile, the menu entry and the header, raise the same alert,
                // so the test waits for two. Neither one navigates.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count(a => a.Message == "No Internet connection") == 2);
                Assert.Same(shown, run.CurrentPage);
            });
        }

        [Fact]
        public async Task Logout_ends_the_session_deletes_the_stored_user_and_shows_the_login_page_also_on_the_next_start()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single().Token;

                // Entry 26 is logout.
                Tap(EntryView(run, 26));
                await AppRun.WaitFor(() => run.CurrentPage is LoginView);
                Assert.Empty(LocalManager<UserModel>.Instance.ReadListOfData("userprofile"));
                // The token is also gone from the backend, so logout ended the server session as
                // well as the local one.
                Assert.False(run.Backend.GetStore().Tokens.ContainsKey(token));
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                // Restarting with no stored user must land on the login page.
                run.Start();
                Assert.IsType<LoginView>(run.CurrentPage);
            });
        }

        [Fact]
        public async Task A_refused_or_unanswered_logout_keeps_the_user_and_says_unable_to_logout_and_a_refused_profile_keeps_the_page()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single().Token;
                // Revoking the token on the backend makes the profile request and the logout fail
                // at the server while the phone still holds the user.
                run.Backend.GetStore().RevokeToken(token);
                var shown = run.CurrentPage;
                run.Menu.MyProfileCommand.Execute(null);

                Tap(EntryView(run, 26));
                // A refused logout keeps the signed-in app: the main page, the current page and
                // the stored profile all stay.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Contains(("Error", "Unable to logout")));
                Assert.IsType<MasterDetailPage>(run.App.MainPage);
                Assert.Same(shown, run.CurrentPage);
                Assert.Single(LocalManager<UserModel>.Instance.ReadListOfData("userprofile"));
                // The loading popup must close after the failure before the next attempt.
                await AppRun.PopupsClosed();

                // The base URL is changed so the request gets no answer instead of a refusal. The
                // alert count reaching 2 marks the second failure.
                Settings.BaseUrl = "http://127.0.0.1:9";
                Tap(EntryView(run, 26));
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count(a => a.Message == "Unable to logout") == 2);
                Assert.Single(LocalManager<UserModel>.Instance.ReadListOfData("userprofile"));
                await AppRun.PopupsClosed();
            });
        }

        [Fact]
        public async Task Refresh_offline_data_replaces_each_local_list_with_the_servers_current_one()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var store = run.Backend.GetStore();
                // Deletes one record by id from a store section.
                void Drop(string section, long id) => store.Section(section).Remove(store.Find(section, id));
                Drop("specializations", 3);
                store.Add("specializations", new JsonObject { ["id"] = 4, ["name"] = "Dermatology" });
                Drop("transportModes", 4);
                Drop("cancellationReasons", 4);
                Drop("alongWithUsers", 2);
                // The route plan added here for user 1 must show up as visit 15 after the refresh.
                store.Add("routePlans", new JsonObject { ["id"] = 15, ["userId"] = 1, ["routeId"] = 1, ["fromDate"] = "2025-06-09T00:00:00", ["toDate"] = "2025-06-09T00:00:00", ["statusId"] = 2 });

                // Entry 28 refreshes the offline data, and the refresh is done once its loading
                // popup closes.
                Tap(EntryView(run, 28));
                await AppRun.PopupsClosed();

                // Both sides are sorted by id, so the comparisons ignore order.
                long[] Ids(string section) => store.All(section).Select(r => Long(r["id"]).Value).OrderBy(i => i).ToArray();
                Assert.Equal(Ids("specializations"), LocalManager<ClientListModel>.Instance.ReadListOfData("SpecializationList").Select(c => c.Value).OrderBy(i => i));
                Assert.Equal(Ids("transportModes"), LocalManager<DropDownListModel>.Instance.ReadListOfData("ModeOfTransportList").Select(c => (long)c.Value).OrderBy(i => i));
                Assert.Equal(Ids("cancellationReasons"), LocalManager<DropDownListModel>.Instance.ReadListOfData("CancellationReasonsList").Select(c => (long)c.Value).OrderBy(i => i));
                Assert.Equal(new[] { 2 }, LocalManager<AlongWithUserList>.Instance.ReadListOfData("AlongWithUserList").Select(a => a.Value));
                var visits = LocalManager<LocalMyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST).Single();
                // The ids 11 to 15 show the visit list now includes the route plan added after
                // sign-in.
                Assert.Equal(new long[] { 11, 12, 13, 14, 15 }, visits.MyVisitsList.Select(p => p.Id).OrderBy(i => i));
            });
        }

        [Fact]
        public async Task Notifications_list_by_date_reads_refreshes_and_answers_a_joint_visit_invite_and_show_after_opening_offline()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var store = run.Backend.GetStore();
                Tap(EntryView(run, 21));
                await AppRun.WaitFor(() => run.CurrentPage is Notifications);
                var page = (Notifications)run.CurrentPage;
                var vm = (NotificationsViewModel)page.BindingContext;
                // The list loads after the page opens.
                await AppRun.WaitFor(() => vm.NotificationGroupingList?.Count > 0);
                // Groups are keyed by date, newest first, and the first group lists ids 4 then 2.
                Assert.Equal(new[] { "02 Jun 2025", "01 Jun 2025", "28 May 2025" }, vm.NotificationGroupingList.Select(g => g.Key.NotificationDate));
                Assert.Equal(new long[] { 4, 2 }, vm.NotificationGroupingList[0].Select(n => n.Id));

                var unread = vm.NotificationGroupingList[1].Single();
                unread.ItemSelectedCommand.Execute(null);
                // The background turning #e6e6e6 marks the item as read on screen, and the store's
                // isRead for notification 1 must be set too.
                await AppRun.WaitFor(() => unread.SelectedItemBgColor == Color.FromHex("#e6e6e6"));
                Assert.True(Bool(store.Find("notifications", 1)["isRead"]));

                var before = vm.NotificationGroupingList;
                ((PullToRefreshLayout)page.Content).Refresh();
                // The pull builds a new list, and the reloaded item carries IsRead from the
                // server.
                await AppRun.WaitFor(() => vm.NotificationGroupingList != before);
                Assert.True(vm.NotificationGroupingList[1].Single().IsRead);

                // Accepting sends the device position, so a fixed position is set first and 18.52
                // comes back as confirmLat.
                Geolocation.Current = new Xamarin.Essentials.Location(18.52, 73.85);
                var invite = vm.NotificationGroupingList[0].First();
                invite.ItemSelectedCommand.Execute(null);
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AlongWithConfirmationPopup);
                var popup = (AlongWithConfirmationPopup)PopupNavigation.Instance.PopupStack.Last();
                Assert.Equal(invite.Description, popup.Description);
                popup.AcceptCommand.Execute(null);
                await AppRun.PopupsClosed();
                var answered = store.Find("notifications", 4);
                Assert.True(Bool(answered["isConfirm"]));
                Assert.Equal(18.52m, Dec(answered["confirmLat"]));

                // Opened offline, the list shows once a pull after the connection returns loads it.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // Opened with no connection, the page shows its no-data state instead of a list.
                Tap(EntryView(run, 21));
                var offline = (NotificationsViewModel)run.CurrentPage.BindingContext;
                Assert.True(offline.IsNoDataFound);
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                ((PullToRefreshLayout)((ContentPage)run.CurrentPage).Content).Refresh();
                // The same view model fills its list once a pull runs after reconnecting.
                await AppRun.WaitFor(() => offline.NotificationGroupingList?.Count > 0);
                Assert.True(offline.IsNotificationsvisible);
                Assert.False(offline.IsNoDataFound);
            });
        }

        [Fact]
        public async Task Started_from_an_invite_the_app_asks_at_once_records_a_decline_and_refuses_a_second_answer()
        {
            await AppRun.Use(async run =>
            {
                await SignIn(run);
                var store = run.Backend.GetStore();
                // Builds the payload of a pushed invite: notification 4, type 4.
                var info = new NotificationInfo { Id = 4, Type = 4, VisitAlongWithId = 2, Description = Str(store.Find("notifications", 4)["description"]) };

                // Starting from the invite puts Notifications at the root of the detail and shows
                // the confirmation popup right away.
                var popup = StartFrom(info);
                Assert.IsType<Notifications>(((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).RootPage);
                popup.DeclineCommand.Execute(null);
                await AppRun.PopupsClosed();
                Assert.False(Bool(store.Find("notifications", 4)["isConfirm"]));
                // Declining stores false, not null, so the invite counts as answered.
                Assert.NotNull(store.Find("notifications", 4)["isConfirm"]);

                popup = StartFrom(info);
                popup.AcceptCommand.Execute(null);
                // A second answer is refused with an alert. The popup stays the only one open, and
                // the stored decline is kept.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "The invite is already answered"));
                Assert.Same(popup, PopupNavigation.Instance.PopupStack.Single());
                Assert.False(Bool(store.Find("notifications", 4)["isConfirm"]));
            });
        }

        /// <summary>Signs the seed user in and waits for the dashboard's loading popup to close.</summary>
        static async Task SignIn(AppRun run)
        {
            await run.SignIn();
            // The dashboard opened by sign-in shows a loading popup, which must close before the
            // test goes on.
            await AppRun.PopupsClosed();
        }

        /// <summary>Starts the app as a tap on a pushed notification does; returns the confirmation popup it shows.</summary>
        static AlongWithConfirmationPopup StartFrom(NotificationInfo info)
        {
            // The flag, the type as text and the info are passed as for a start from a
            // notification. Attach gives the app the fake phone before SendStart runs its start
            // logic.
            var app = new App(true, info.Type.ToString(), info);
            Platform.Phone.Attach(app);
            app.SendStart();
            // Single fails the test unless exactly one popup is open.
            return (AlongWithConfirmationPopup)PopupNavigation.Instance.PopupStack.Single();
        }

        /// <summary>
        /// The top-level menu rows in display order, used by EntryView and for the title
        /// comparisons.
        /// </summary>
        static System.Collections.Generic.IEnumerable<View> MenuViews(AppRun run) => ((StackLayout)run.Menu.MasterMenuList.Content).Children;

        /// <summary>The view of a menu entry or sub-menu entry, found by its ID.</summary>
        static View EntryView(AppRun run, long id) =>
            MenuViews(run).Concat(MenuViews(run).Select(v => ((MasterMenuItem)v.BindingContext).MasterSubMenuList)
                    .Where(s => s != null).SelectMany(s => ((StackLayout)s.Content).Children))
                .Single(v => ((MasterMenuItem)v.BindingContext).ID == id);

        /// <summary>Taps a view as the user does: runs its tap gesture's command.</summary>
        static void Tap(View view) =>
            view.GestureRecognizers.OfType<TapGestureRecognizer>().First().Command.Execute(null);
    }
}
