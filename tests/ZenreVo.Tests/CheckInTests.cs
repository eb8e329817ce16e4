/*
 * Drives the app end to end through its view models to test visit check-in and check-out. Each
 * test runs inside AppRun.Use: it adds a plan for today, sets the device position, signs in, opens
 * the route's tabbed list and then executes the commands a user would trigger. Pickers are reached
 * through PopupNavigation's stack and answered by tapping rows of the SuggestionList list view,
 * mostly through the helpers at the end of the class. Results are checked in three places: view
 * model properties, the backend store read under its Sync lock, and the queues LocalManager keeps
 * on the phone when NetworkAccess is None.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Media;
using Refractored.XamForms.PullToRefresh;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Store = Backend.Store;

namespace ZenreVo.Tests
{
    /// <summary>
    /// Every test builds its own plan inside AppRun.Use, so ids such as
    /// list.AssignedVisits[0].VisitId are read from that run rather than fixed, while product,
    /// seller and batch ids (301 to 306, 201, 202, 209, 601) are fixed values the assertions rely
    /// on.
    /// </summary>
    public class CheckInTests
    {
        /// <summary>
        /// Covers both check-in buttons on one route: row 0 on time, row 1 late, each followed by
        /// the stored record in the backend.
        /// </summary>
        [Fact]
        public async Task Checking_in_on_time_and_late_shows_time_position_and_along_with_users_and_Next_sends_it_and_opens_the_visit()
        {
            await AppRun.Use(async run =>
            {
                // The returned plan id is what OpenRoute opens; the two numbers become the route's
                // two assigned visits, rows 0 and 1 below.
                var plan = run.AddTodayPlan(true, 101, 103);
                // Set before sign-in so the check-in page starts from this point; the pin's
                // latitude 18.5236 and the first address below come from it.
                Geolocation.Current = new Xamarin.Essentials.Location(18.5236, 73.8413);
                await run.SignIn();
                // tabs is the page whose rows are tapped, list the view model whose AssignedVisits
                // supply the visit ids checked in the store.
                var (tabs, list) = await run.OpenRoute(plan);

                var checkIn = await OpenCheckIn(run, tabs, 0, onTime: true);
                // The map view and the along-with list arrive asynchronously, so both are awaited
                // before any assertion reads them.
                await AppRun.WaitFor(() => checkIn.ViewForMap != null && checkIn.AlongWithUserList != null);
                Assert.Equal(DateTime.Today, checkIn.Date);
                // An on-time check-in keeps today's date and locks the date picker; the late case
                // below asserts the opposite.
                Assert.False(checkIn.IsDateEnable);
                Assert.Equal("FC Road, Shivajinagar, Pune, Maharashtra 411004, India", checkIn.Address);
                // Single() on both the map and its pins makes the test fail if the view holds a
                // second map or a second marker.
                var pin = AppRun.Descendants(checkIn.ViewForMap).OfType<Xamarin.Forms.Maps.Map>().Single().Pins.Single();
                Assert.Equal(18.5236, pin.Position.Latitude);
                Assert.Equal(new[] { "Sneha Kulkarni (Area Manager)", "Amit Joshi (Product Specialist)" }, checkIn.AlongWithUserList.Select(u => u.Text));

                // The address search: the maps service's places for the text, then the picked place's position.
                checkIn.OpenAddressPopUpCommand.Execute(null);
                // The search picker is the same SuggetionListPopup type used by the other pickers,
                // so the wait checks the top of the stack rather than its count.
                await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
                var places = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
                // Setting the entry's text is what starts the place search; the wait below then
                // requires exactly one suggestion for "Baner".
                PopupNavigation.Instance.PopupStack.Last().FindByName<Entry>("SearchEntry").Text = "Baner";
                await AppRun.WaitFor(() => ((IEnumerable<object>)places.ItemsSource).Count() == 1);
                // NotifyRowTapped raises the list view's tap for row 0 as a user tap would; the
                // new position is applied later, hence the wait on the latitude 18.559.
                places.NotifyRowTapped(0);
                await AppRun.WaitFor(() => checkIn.MyPosition.Latitude == 18.559);
                Assert.Equal("Baner Road, Baner, Pune, Maharashtra, India", checkIn.Address);

                // Along-with users: added once each, removed by a tap.
                await PickAlongWith(checkIn, 0);
                // Rows 0, 1 and then 0 again: the third pick repeats the first, so the alert must
                // appear and the selected list must stay at two entries.
                await PickAlongWith(checkIn, 1);
                await PickAlongWith(checkIn, 0);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Member already added"));
                Assert.Equal(2, checkIn.AlongWithUserSelectedList.Count);
                checkIn.ONuserTapped.Execute(checkIn.AlongWithUserSelectedList[0]);
                // Removing the first selected user (row 0) leaves only the row-1 user, whose Value
                // is 5; the stored check-in below carries that same 5.
                Assert.Equal(new[] { 5 }, checkIn.AlongWithUserSelectedList.Select(u => u.Value));

                // Next both sends the check-in and navigates, so the detail page appearing is the
                // signal that the backend already holds the record.
                checkIn.OnNextClicked.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var visitId = list.AssignedVisits[0].VisitId;
                var store = global::Backend.BackendServer.Store;
                // The store is shared with the backend running in the same process, so it is read
                // only while holding its Sync lock.
                lock (store.Sync)
                {
                    var stored = store.Where("visitCheckIns", "visitId", visitId).Single();
                    // The stored latitude is the picked place's 18.559, not the device's 18.5236,
                    // showing that the address search replaced the position that is sent.
                    Assert.Equal(18.559m, Store.Dec(stored["lat"]));
                    Assert.Equal(5, Store.Long(stored["alongWithUserList"][0]["value"]));
                    Assert.Equal(DateTime.Today, Store.Date(stored["date"]).Value.Date);
                    // After check-in the backend visit carries status 7 and, for the on-time
                    // button, no late-entry flag.
                    Assert.Equal(7, Store.Long(store.Find("visits", visitId)["statusId"]));
                    Assert.False(Store.Bool(store.Find("visits", visitId)["isLateEntry"]));
                }
                // The detail page must be bound to the visit just checked in, not to another row
                // of the route.
                Assert.Equal(visitId, ((VisitDetailViewModel)run.CurrentPage.BindingContext)._visitScheduleListModel.VisitId);

                // Late: the route's first day, then the date and time the user picks.
                await run.CurrentPage.Navigation.PopAsync();
                // Two pops step back from the visit page before row 1 is tapped on the tabs.
                await run.CurrentPage.Navigation.PopAsync();
                checkIn = await OpenCheckIn(run, tabs, 1, onTime: false);
                await AppRun.WaitFor(() => checkIn.AlongWithUserList != null && checkIn.ViewForMap != null);
                // The late button unlocks the date, which still starts at today for a plan added
                // for today.
                Assert.True(checkIn.IsDateEnable);
                Assert.Equal(DateTime.Today, checkIn.Date);
                // Tomorrow plus 9:30 gives the expected stored value
                // DateTime.Today.AddDays(1).AddHours(9.5), since 9.5 hours is 9 h 30 min.
                checkIn.Date = DateTime.Today.AddDays(1);
                checkIn.Time = new TimeSpan(9, 30, 0);
                checkIn.OnNextClicked.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                visitId = list.AssignedVisits[1].VisitId;
                lock (store.Sync)
                {
                    var stored = store.Where("visitCheckIns", "visitId", visitId).Single();
                    Assert.Equal(DateTime.Today.AddDays(1).AddHours(9.5), Store.Date(stored["date"]));
                    // The late button is what sets isLateEntry on the backend visit, unlike the
                    // false seen for row 0.
                    Assert.True(Store.Bool(store.Find("visits", visitId)["isLateEntry"]));
                }
            });
        }

        /// <summary>
        /// Checks that the address lookup still succeeds when the thread culture writes decimals
        /// with a comma.
        /// </summary>
        [Fact]
        public async Task Checking_in_under_a_locale_with_decimal_commas_shows_the_address_of_the_position()
        {
            // The process-wide default culture is kept so the finally block can put it back for
            // the tests that follow.
            var culture = CultureInfo.DefaultThreadCurrentCulture;
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101);
                Geolocation.Current = new Xamarin.Essentials.Location(18.5236, 73.8413);
                await run.SignIn();
                var (tabs, _) = await run.OpenRoute(plan);
                // Set only after the route is open, so sign-in and loading run as usual and only
                // the check-in page sees de-DE, where 18.5236 formats as "18,5236".
                CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
                try
                {
                    var checkIn = await OpenCheckIn(run, tabs, 0, onTime: true);
                    await AppRun.WaitFor(() => checkIn.ViewForMap != null);
                    // The expected text equals the one from the first test, so the coordinates
                    // must reach the lookup in a form it understands despite the comma culture.
                    Assert.Equal("FC Road, Shivajinagar, Pune, Maharashtra 411004, India", checkIn.Address);
                }
                finally
                {
                    // Restored in finally so that a failed assertion does not leave de-DE in place
                    // for other tests.
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                }
            });
        }

        /// <summary>
        /// Offline path: with the network cut after the route is loaded, check-ins go to local
        /// queues and the stored route copy instead of the backend.
        /// </summary>
        [Fact]
        public async Task Checking_in_offline_shows_no_map_queues_the_check_in_marks_the_stored_visit_and_opens_the_visit()
        {
            await AppRun.Use(async run =>
            {
                // One assigned visit (first array) and one added visit (second array), read below
                // from AssignedVisits and UnAssignedVisits.
                var plan = run.AddTodayPlan(true, new long[] { 101 }, new long[] { 104 });
                Geolocation.Current = new Xamarin.Essentials.Location(18.5236, 73.8413);
                await run.SignIn();
                var (tabs, list) = await run.OpenRoute(plan);
                // Cut after OpenRoute so the route and its data were fetched online; only the
                // check-in itself runs offline.
                Connectivity.NetworkAccess = NetworkAccess.None;

                var checkIn = await OpenCheckIn(run, tabs, 0, onTime: true);
                await AppRun.WaitFor(() => checkIn.ViewForMap != null && checkIn.AlongWithUserList != null);
                Assert.Empty(AppRun.Descendants(checkIn.ViewForMap).OfType<Xamarin.Forms.Maps.Map>());
                // Offline the map area holds no Map and exactly one Label with this text.
                Assert.Equal("No internet connection", AppRun.Descendants(checkIn.ViewForMap).OfType<Label>().Single().Text);
                Assert.Equal(2, checkIn.AlongWithUserList.Count);
                checkIn.OnNextClicked.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var detail = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => detail.AddStockDetailsList != null);
                // The visit page still fills its three stock lines without a connection.
                Assert.Equal(3, detail.AddStockDetailsList.Count);

                // "CheckInDataSync" must hold one batch with one check-in, the assigned visit's.
                var queued = LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync").Single().ListOfCheckInModel.Single();
                Assert.Equal(list.AssignedVisits[0].VisitId, queued.Id);
                // The queued entry carries IsSynchOnTime false even though the on-time command was
                // used.
                Assert.False(queued.IsSynchOnTime);
                Assert.Equal(18.5236m, queued.Lat);
                Assert.Equal(DateTime.Today, queued.Date.Date);
                // Date and Time are compared within one second, so both must come from the same
                // moment of the check-in.
                Assert.True(Math.Abs((queued.Date.TimeOfDay - queued.Time).TotalSeconds) < 1);
                // The phone's stored copy of the route gets status 7, the same value the backend
                // sets online.
                Assert.Equal(7, StoredRoute(plan).AssignedVisits[0].StatusId);

                // An added visit is queued apart.
                await run.CurrentPage.Navigation.PopAsync();
                // Two pops step back before the added visit is opened from the second list (list:
                // 1).
                await run.CurrentPage.Navigation.PopAsync();
                checkIn = await OpenCheckIn(run, tabs, 0, onTime: true, list: 1);
                await AppRun.WaitFor(() => checkIn.ViewForMap != null);
                checkIn.OnNextClicked.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                // Added visits go to a queue of their own, keyed by
                // Constants.CHECK_IN_ADDVISIT_DATA_SYC, not to "CheckInDataSync".
                queued = LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC).Single().ListOfCheckInModel.Single();
                Assert.Equal(list.UnAssignedVisits[0].VisitId, queued.Id);
                Assert.Equal(7, StoredRoute(plan).UnAssignedVisits[0].StatusId);
                var store = global::Backend.BackendServer.Store;
                // Neither check-in may have reached the backend while offline.
                lock (store.Sync) Assert.Empty(store.All("visitCheckIns"));
            });
        }

        /// <summary>
        /// Runs one full check-out and checks each section's validation plus the exact payload the
        /// backend stores.
        /// </summary>
        [Fact]
        public async Task Checking_out_after_check_in_sends_every_line_entered_and_the_late_time_and_the_list_shows_it_completed()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, 101);
                var store = run.Store;
                lock (store.Sync)
                    store.Add("sellers", new JsonObject { ["id"] = 209, ["name"] = "Baner Agro Traders", ["isWellalor"] = false, ["areaIds"] = new JsonArray(1), ["divisionIds"] = new JsonArray(1, 2) });
                Geolocation.Current = new Xamarin.Essentials.Location(18.5236, 73.8413);
                await run.SignIn();
                var (tabs, list) = await run.OpenRoute(plan);
                var checkIn = await OpenCheckIn(run, tabs, 0, onTime: true);
                await AppRun.WaitFor(() => checkIn.ViewForMap != null && checkIn.AlongWithUserList != null);
                checkIn.OnNextClicked.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var vm = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                // Waiting for an empty popup stack keeps the first picker below from being opened
                // under a popup still showing.
                await AppRun.WaitFor(() => vm.AddStockDetailsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True(vm.IsOnlyQuantityVisible);

                // Stock: a figure is needed, and a product once.
                await Pick(vm.OpenStockPopUpCommand, "Dewormex 500 Tablet");
                // With a product but no figure, the add command only raises the mandatory-fields
                // alert.
                vm.AddStockDetailsAddCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "All fields are mandatory"));
                // "1.2." is not a number, so the command is rejected; AlertAfter returns the alert
                // raised by that command.
                vm.AddStock = "1.2.";
                Assert.Equal("Stock should be a number", (await AppRun.AlertAfter(vm.AddStockDetailsAddCommand)).Message);
                vm.AddStock = "12";
                vm.AddStockDetailsAddCommand.Execute(null);
                // Picking the same product again with another figure must give the duplicate alert
                // rather than a second line.
                await Pick(vm.OpenStockPopUpCommand, "Dewormex 500 Tablet");
                vm.AddStock = "3";
                vm.AddStockDetailsAddCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Product already added"));
                await Pick(vm.OpenStockPopUpCommand, "Calcivet Injection 100 ml");
                vm.AddStock = "4";
                vm.AddStockDetailsAddCommand.Execute(null);
                // Removing the first line (Dewormex) leaves only Calcivet, so Calcivet's product
                // id is 302; later payload checks build on that.
                vm.OnRemoveStockFromListTapped.Execute(vm.AddStockDetailsWithStockList[0]);
                Assert.Equal(new long[] { 302 }, vm.AddStockDetailsWithStockList.Select(l => l.ProductId));

                // Orders: each seller keeps its own lines; a product is ordered once; a removed line stays removed.
                await Pick(vm.OpenSellerPopUpCommand, "Metro Pharma Distributors");
                await Pick(vm.OpenSelectItemPopUpCommand, "Dewormex 500 Tablet");
                await AppRun.WaitFor(() => vm.SellerStockForAddItem == "500");
                vm.QuantityForAddItem = "2.5";
                // 2.5 is rejected for an order quantity, while stock figures above only need to be
                // numbers.
                Assert.Equal("Quantity should be a whole number", (await AppRun.AlertAfter(vm.AddItemAddCommand)).Message);
                vm.QuantityForAddItem = "5";
                vm.AddItemAddCommand.Execute(null);
                await AddOrderLine(vm, "Baner Agro Traders", "Calcivet Injection 100 ml", "3");
                await AddOrderLine(vm, "Metro Pharma Distributors", "MilkBoost Feed Premix 1 kg", "7");
                // Calcivet is already ordered from seller 209, so adding it under Metro gives the
                // second "Product already added" counted below (the first came from the stock
                // section).
                await AddOrderLine(vm, "Metro Pharma Distributors", "Calcivet Injection 100 ml", "1");
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count(a => a.Message == "Product already added") == 2);
                // Drops Metro's first line (Dewormex, 5); re-adding Dewormex with 2 gives three
                // lines: 209 Calcivet, Metro MilkBoost, Metro Dewormex.
                vm.OnRemoveStockFromAddItemListTapped.Execute(vm.AddedItemsList[0]);
                await AddOrderLine(vm, "Metro Pharma Distributors", "Dewormex 500 Tablet", "2");
                Assert.Equal(3, vm.AddedItemsList.Count);

                // Discussed item Calcivet shows up as productId 302 in discussedItemList.
                await Pick(vm.OpenSelectItemForDiscussedItemPopUpCommand, "Calcivet Injection 100 ml");
                await Pick(vm.OpenSelectedTypeDiscussedItemPopUpCommand, "New Launch");
                vm.AddDiscussedItemCommand.Execute(null);

                // Samples and gifts: from the batches issued to the user, no more than remains.
                await Pick(vm.OpenSelectItemForSampleProductPopUpCommand, "Dewormex 500 Sample Strip");
                await AppRun.WaitFor(() => vm.BatchListSampleProduct != null);
                await Pick(vm.OpenSelectItemForBatchPopUpCommand, "DWS2503");
                // Batch DWS2503 starts with 50 remaining; it is sent as batchId 601.
                Assert.Equal("50", vm.RemainingItemSampleProduct);
                vm.SampleProductQuantity = "2..";
                Assert.Equal("Quantity should be a number", (await AppRun.AlertAfter(vm.AddSampleProductsCommand)).Message);
                // 60 exceeds the 50 remaining, so nothing is added and the alert is shown.
                vm.SampleProductQuantity = "60";
                vm.AddSampleProductsCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Quantity should not greater than remaining items"));
                Assert.Empty(vm.SampleProductSelectedList);
                vm.SampleProductQuantity = "20";
                vm.AddSampleProductsCommand.Execute(null);
                // After 20 is added the remaining figure drops to 50 - 20 = 30.
                Assert.Equal("30", vm.RemainingItemSampleProduct);
                await Pick(vm.OpenSelectItemForGiftsPopUpCommand, "Desk Calendar");
                await AppRun.WaitFor(() => vm.BatchListGift != null);
                await Pick(vm.OpenSelectItemForBatchGiftPopUpCommand, "CAL2025");
                // A lone "-" is not a number, so the gift is refused; 4 is then accepted and sent
                // as product 306.
                vm.GiftQuantity = "-";
                Assert.Equal("Quantity should be a number", (await AppRun.AlertAfter(vm.AddGiftCommand)).Message);
                vm.GiftQuantity = "4";
                vm.AddGiftCommand.Execute(null);

                // Photos: up to five, from the gallery or the camera.
                var files = Enumerable.Range(1, 6).Select(i => AppRun.DataFile($"visit{i}.jpg", $"photo visit{i}.jpg")).ToList();
                // CrossMedia.Current.NextFile sets the file the next gallery pick or camera shot
                // returns; four come from the gallery and the fifth from the camera.
                foreach (var file in files.Take(4))
                {
                    CrossMedia.Current.NextFile = file;
                    vm.PickPhotoCommand.Execute(null);
                }
                CrossMedia.Current.NextFile = files[4];
                vm.TakePhotoCommand.Execute(null);
                await AppRun.WaitFor(() => vm.CategoryList.Count == 5);
                CrossMedia.Current.NextFile = files[5];
                // A sixth photo exceeds the limit of five and only raises the alert.
                vm.PickPhotoCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Maximum 5 photos can be uploaded"));
                // Removing the first photo leaves four, so files[1] becomes the first image sent.
                vm.RemoveImageFromUploadList.Execute(vm.CategoryList[0]);

                vm.FollowUpDate = DateTime.Today.AddDays(7);
                // The late check-out lets an end time be given; 18:45 is sent as
                // DateTime.Today.AddHours(18.75) with isCheckOutOnTime false.
                vm.LateCheckOutCommand.Execute(null);
                vm.EndTime = new TimeSpan(18, 45, 0);
                vm.CheckOutCommand.Execute(null);
                // Without minutes of meeting the check-out is refused and the visit page stays
                // open.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Minutes of meeting is mandatory") && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.IsType<VisitDetailPage>(run.CurrentPage);
                vm.MinutesOfMeetingsText = "Discussed the new injection";
                vm.CheckOutCommand.Execute(null);
                // Returning to the tabbed route page shows that the check-out succeeded.
                await AppRun.WaitFor(() => run.CurrentPage is VisitScheduleTabbedPage);
                Assert.Contains(Platform.Phone.Alerts, a => a.Message == "Checked out successfully");

                var visitId = list.AssignedVisits[0].VisitId;
                lock (store.Sync)
                {
                    var sent = store.Where("visitCheckOuts", "visitId", visitId).Single();
                    Assert.Equal("Discussed the new injection", Store.Str(sent["mom"]));
                    Assert.Equal(DateTime.Today.AddHours(18.75), Store.Date(sent["date"]));
                    Assert.False(Store.Bool(sent["isCheckOutOnTime"]));
                    Assert.Equal(DateTime.Today.AddDays(7), Store.Date(sent["followUpDate"]));
                    Assert.Equal(new long[] { 302 }, Ids(sent["stockDetailsList"], "productId"));
                    var orders = ((JsonArray)sent["orderItemsList"]).ToDictionary(o => Store.Long(o["sellerId"]).Value, o => Ids(o["details"], "productId"));
                    // Seller 202 keeps MilkBoost (303) and the re-added Dewormex (301), in that
                    // order; the removed first line is not sent.
                    Assert.Equal(new long[] { 303, 301 }, orders[202]);
                    Assert.Equal(new long[] { 302 }, orders[209]);
                    Assert.Equal(new long[] { 302 }, Ids(sent["discussedItemList"], "productId"));
                    Assert.Equal(20m, Store.Dec(sent["sampleProductList"][0]["quantity"]));
                    // The sample is sent against the batch picked, 601, with the 20 added.
                    Assert.Equal(601, Store.Long(sent["sampleProductList"][0]["batchId"]));
                    Assert.Equal(306, Store.Long(sent["giftsList"][0]["productId"]));
                    Assert.Equal(4, ((JsonArray)sent["uploadPhotos"]).Count);
                    Assert.Equal(Convert.ToBase64String(File.ReadAllBytes(files[1])), Store.Str(sent["uploadPhotos"][0]["image"]));
                    // Status 6 follows a successful check-out, after 7 from the check-in.
                    Assert.Equal(6, Store.Long(store.Find("visits", visitId)["statusId"]));
                }

                // Back on the list, with no pull, the visit shows completed.
                await AppRun.WaitFor(() => list.AssignedVisits[0].StatusId == 6 && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True(list.AssignedVisits[0].IsCompletedVisible);
            });
        }

        /// <summary>
        /// A visit of a direct client that is already at status 7, so tapping it opens the visit
        /// page without the check-in popup.
        /// </summary>
        [Fact]
        public async Task A_direct_clients_visit_pending_check_out_orders_from_the_own_seller_through_a_depot_and_opens_read_only_once_completed()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, new long[] { 102 }, null, statusId: 7);
                await run.SignIn();
                var (tabs, list) = await run.OpenRoute(plan);
                AppRun.TapVisit(tabs, 0, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var vm = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                // The client's own seller is preset asynchronously, so the test waits for it and
                // for the popups to close.
                await AppRun.WaitFor(() => vm.SelectedSellerNameForAddItem != null && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.True(vm.IsDepotVisible);
                Assert.Equal("Demo Pharma (Direct)", vm.SellerNameForAddItemDetails);
                vm.OpenSellerPopUpCommand.Execute(null);
                // The seller is fixed for this client: the seller command opens no picker.
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                await Pick(vm.OpenSelectItemPopUpCommand, "Dewormex 500 Tablet");
                // The depot picker rows have no Text, so Pick matches "DEP-PUN" by DepoCode; its
                // stock for Dewormex is 800.
                await Pick(vm.OpenSelectDepotPopUpCommand, "DEP-PUN");
                await AppRun.WaitFor(() => vm.DepotStockForAddItem == "800");
                vm.QuantityForAddItem = "10";
                vm.AddItemAddCommand.Execute(null);
                // An item of the client's other division gets that division's depots.
                await Pick(vm.OpenSelectItemPopUpCommand, "MilkBoost Feed Premix 1 kg");
                await Pick(vm.OpenSelectDepotPopUpCommand, "DEP-PUN");
                await AppRun.WaitFor(() => vm.DepotStockForAddItem == "300");
                vm.QuantityForAddItem = "5";
                vm.AddItemAddCommand.Execute(null);
                await Pick(vm.OpenStockPopUpCommand, "MilkBoost Feed Premix 1 kg");
                vm.AddStock = "6";
                vm.AddStockDetailsAddCommand.Execute(null);
                vm.MinutesOfMeetingsText = "Monthly order placed";
                vm.CheckOutCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitScheduleTabbedPage);
                var visitId = list.AssignedVisits[0].VisitId;
                var store = global::Backend.BackendServer.Store;
                lock (store.Sync)
                {
                    var sent = store.Where("visitCheckOuts", "visitId", visitId).Single();
                    // No late check-out was chosen, so the check-out counts as on time.
                    Assert.True(Store.Bool(sent["isCheckOutOnTime"]));
                    var line = sent["orderItemsList"][0]["details"][0];
                    Assert.Equal(201, Store.Long(sent["orderItemsList"][0]["sellerId"]));
                    // Both lines are ordered from seller 201 through depotId 1.
                    Assert.Equal(new long[] { 1, 1 }, Ids(sent["orderItemsList"][0]["details"], "depotId"));
                    Assert.Equal(10m, Store.Dec(line["quantity"]));
                }

                // Completed: it opens read-only with what was sent.
                ((PullToRefreshLayout)((ContentPage)tabs.Children[0]).Content).Refresh();
                await AppRun.WaitFor(() => list.AssignedVisits[0].StatusId == 6 && !list.IsRefreshing);
                AppRun.TapVisit(tabs, 0, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var shown = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => shown.MinutesOfMeetingsText == "Monthly order placed");
                // A completed visit opens read-only: nothing can be added and there is no late
                // check-out.
                Assert.False(shown.IsAddVisible);
                Assert.False(shown.IsLateCheckOut);
                Assert.Equal(("Demo Pharma (Direct)", "Dewormex 500 Tablet", 10m), shown.AddedItemsList.Select(i => (i.SellerName, i.ProductName, i.Quantity)).First());
                var stock = shown.AddStockDetailsWithStockList.Single();
                // The stock line shows the sent figure 6 but offers no add action.
                Assert.Equal(("MilkBoost Feed Premix 1 kg", 6m, false), (stock.ProductName, stock.Stock, stock.IsAddVisible));
            });
        }

        /// <summary>
        /// Checks that the remaining quantity shown and enforced belongs to the selected batch, not
        /// to the whole sample list.
        /// </summary>
        [Fact]
        public async Task A_sample_batch_shows_and_checks_its_own_remaining_quantity()
        {
            await AppRun.Use(async run =>
            {
                // Status 7 means the visit page opens straight from the row.
                var plan = run.AddTodayPlan(true, new long[] { 101 }, null, statusId: 7);
                await run.SignIn();
                var (tabs, _) = await run.OpenRoute(plan);
                AppRun.TapVisit(tabs, 0, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage page && ((VisitDetailViewModel)page.BindingContext).AddStockDetailsList != null
                    && PopupNavigation.Instance.PopupStack.Count == 0);
                var vm = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                // The wait for the batch's own text keeps the batch picker from opening on a list
                // still loading.
                async Task PickBatch(string product, string batch)
                {
                    await Pick(vm.OpenSelectItemForSampleProductPopUpCommand, product);
                    await AppRun.WaitFor(() => vm.BatchListSampleProduct?.Any(b => b.Text == batch) == true);
                    await Pick(vm.OpenSelectItemForBatchPopUpCommand, batch);
                }
                await PickBatch("Dewormex 500 Sample Strip", "DWS2503");
                vm.SampleProductQuantity = "12";
                vm.AddSampleProductsCommand.Execute(null);
                // 12 taken from DWS2503 leaves 50 - 12 = 38.
                Assert.Equal("38", vm.RemainingItemSampleProduct);

                // Another batch shows its own figure, which a removed line of the first batch leaves as it is.
                await PickBatch("MilkBoost Trial Pack 100 g", "MBT2504");
                // MBT2504 shows 30 remaining out of 30, unaffected by the DWS2503 line.
                Assert.Equal(("30", "30"), (vm.RemainingItemSampleProduct, vm.OutOfSampleProduct));
                vm.OnRemoveSampleProductFromListTapped.Execute(vm.SampleProductSelectedList[0]);
                // Removing the DWS2503 line leaves the shown figure at 30, not 30 + 12.
                Assert.Equal("30", vm.RemainingItemSampleProduct);
                vm.SampleProductQuantity = "31";
                // 31 is one more than MBT2504 has left, so the add is refused and the list stays
                // empty after the removal above.
                vm.AddSampleProductsCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Any(a => a.Message == "Quantity should not greater than remaining items"));
                Assert.Empty(vm.SampleProductSelectedList);
            });
        }

        /// <summary>
        /// Offline check-out of an assigned and an added visit, each to its own queue, then
        /// read-only reopening.
        /// </summary>
        [Fact]
        public async Task Checking_out_offline_queues_it_by_kind_of_visit_marks_the_stored_visits_completed_and_opens_them_read_only()
        {
            await AppRun.Use(async run =>
            {
                // Both visits start at status 7, so each row opens the visit page directly.
                var plan = run.AddTodayPlan(true, new long[] { 101 }, new long[] { 104 }, statusId: 7);
                await run.SignIn();
                var (tabs, list) = await run.OpenRoute(plan);
                // Network cut after loading so the visit pages fill from data fetched online.
                Connectivity.NetworkAccess = NetworkAccess.None;

                AppRun.TapVisit(tabs, 0, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var vm = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => vm.AddStockDetailsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                await AddOrderLine(vm, "Metro Pharma Distributors", "Calcivet Injection 100 ml", "4");
                await Pick(vm.OpenStockPopUpCommand, "Dewormex 500 Tablet");
                vm.AddStock = "9";
                vm.AddStockDetailsAddCommand.Execute(null);
                vm.MinutesOfMeetingsText = "Stock checked";
                vm.FollowUpDate = DateTime.Today.AddDays(3);
                vm.CheckOutCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitScheduleTabbedPage);
                // Assigned visits are queued under "CheckOutVisitViewModelSync"; the single order
                // line must be Calcivet, 302.
                var queued = LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync").Single().checkOutVisitDetail.Single();
                Assert.Equal(list.AssignedVisits[0].VisitId, queued.VisitId);
                Assert.Equal(302, queued.OrderItemsList.Single().Details.Single().ProductId);

                // Tab 1 holds the added visit; its check-out goes to
                // "CheckOutAddedVisitViewModelSync".
                AppRun.TapVisit(tabs, 1, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                vm = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => vm.AddStockDetailsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                vm.MinutesOfMeetingsText = "Technical talk";
                vm.CheckOutCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is VisitScheduleTabbedPage);
                Assert.Equal(list.UnAssignedVisits[0].VisitId, LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync").Single().checkOutVisitDetail.Single().VisitId);
                var store = global::Backend.BackendServer.Store;
                // Neither check-out reached the backend.
                lock (store.Sync) Assert.Empty(store.All("visitCheckOuts"));

                ((PullToRefreshLayout)((ContentPage)tabs.Children[0]).Content).Refresh();
                await AppRun.WaitFor(() => list.AssignedVisits[0].StatusId == 6 && list.UnAssignedVisits[0].StatusId == 6 && !list.IsRefreshing);

                // Read-only from the queued check-out.
                AppRun.TapVisit(tabs, 0, 0);
                await AppRun.WaitFor(() => run.CurrentPage is VisitDetailPage);
                var shown = (VisitDetailViewModel)run.CurrentPage.BindingContext;
                await AppRun.WaitFor(() => shown.MinutesOfMeetingsText == "Stock checked");
                Assert.Equal(DateTime.Today.AddDays(3), shown.FollowUpDate);
                Assert.False(shown.IsAddVisible);
                Assert.Equal(("Metro Pharma Distributors", "Calcivet Injection 100 ml", 4m), shown.AddedItemsList.Select(i => (i.SellerName, i.ProductName, i.Quantity)).Single());
                Assert.False(shown.AddStockDetailsWithStockList.Single().IsAddVisible);
            });
        }

        /// <summary>
        /// Calls the API directly to test the backend's own check-out rules and its count of
        /// given-out batch stock.
        /// </summary>
        [Fact]
        public async Task The_backend_refuses_a_check_out_the_rules_forbid_and_counts_what_is_given_out_of_a_batch()
        {
            await AppRun.Use(async run =>
            {
                var plan = run.AddTodayPlan(true, new long[] { 101, 103 }, null, statusId: 7);
                await run.SignIn();
                // The token stored at sign-in authorises the direct API calls.
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single().Token;
                var api = APIManager.Instance;
                var visits = (await api.GetVisitsByRouteId(token, plan)).Data.AssignedVisits.Select(v => v.VisitId).ToList();
                // Builds a check-out with one sample line of product 304 from batch 601, so only
                // the visit, the minutes and the sample quantity vary.
                CheckOutVisitViewModelMain CheckOut(long visitId, string mom, decimal sample) => new CheckOutVisitViewModelMain
                {
                    checkOutVisitDetail = new List<CheckOutVisitViewModel>
                    {
                        new CheckOutVisitViewModel
                        {
                            VisitId = visitId, Date = DateTime.Now, MOM = mom, IsCheckOutOnTime = true,
                            SampleProductList = new List<SampleProductViewModel> { new SampleProductViewModel { ProductId = 304, BatchId = 601, Quantity = sample } },
                        },
                    },
                };

                // The visit must be checked in, with minutes of meeting, and give out no more than remains.
                Assert.Equal(409, (await api.CheckOutVisit(token, CheckOut(1005, "Met", 1))).StatusCode);
                // Minutes made only of a blank count as missing: 400.
                Assert.Equal(400, (await api.CheckOutVisit(token, CheckOut(visits[0], " ", 1))).StatusCode);
                // 51 exceeds the batch's 50, so it is refused with 400.
                Assert.Equal(400, (await api.CheckOutVisit(token, CheckOut(visits[0], "Met", 51))).StatusCode);
                // Before any accepted check-out the visit has no details: 404.
                Assert.Equal(404, (await api.GetVisitDetailsApi(token, visits[0])).StatusCode);
                Assert.Equal(200, (await api.CheckOutVisit(token, CheckOut(visits[0], "Met", 45))).StatusCode);
                // A second check-out of the same visit is refused with 409.
                Assert.Equal(409, (await api.CheckOutVisit(token, CheckOut(visits[0], "Met", 1))).StatusCode);
                // 45 of 50 are already given out, so 6 more would make 51: refused with 400.
                Assert.Equal(400, (await api.CheckOutVisit(token, CheckOut(visits[1], "Met", 6))).StatusCode);
                var batch = (await api.GetBatchListByIssuedProductIdAndUserIdApi(token, 304, 1)).Data.Single();
                // Only the accepted 45 count as distributed; the refused requests left the batch
                // unchanged.
                Assert.Equal((601, 50, 45), (batch.Value, batch.Quantity, batch.DistributedStock));
                Assert.Equal("Met", (await api.GetVisitDetailsApi(token, visits[0])).Data.MOM);
            });
        }

        /// <summary>Picks a seller and an item (Text) in the order section and adds the quantity.</summary>
        static async Task AddOrderLine(VisitDetailViewModel vm, string seller, string item, string quantity)
        {
            // The seller is only picked when it differs from the one selected, so consecutive
            // lines for the same seller skip that picker.
            if (vm.SellerNameForAddItemDetails != seller)
                await Pick(vm.OpenSellerPopUpCommand, seller);
            await Pick(vm.OpenSelectItemPopUpCommand, item);
            vm.QuantityForAddItem = quantity;
            vm.AddItemAddCommand.Execute(null);
        }

        /// <summary>Opens a picker of the visit page and taps the row shown as text.</summary>
        static async Task Pick(ICommand open, string text)
        {
            // Opens the picker and waits until a SuggetionListPopup is on top before reading its
            // rows.
            open.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var rows = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
            var items = ((IEnumerable<object>)rows.ItemsSource).ToList();
            // Rows are of different types, so Text is read by reflection and DepoCode is used when
            // a row has no Text, as depot rows do.
            rows.NotifyRowTapped(items.FindIndex(i => (string)(i.GetType().GetProperty("Text") ?? i.GetType().GetProperty("DepoCode")).GetValue(i) == text));
            // Waiting for the popups to close keeps the next command from running while this
            // picker is still shown.
            await AppRun.PopupsClosed();
        }

        /// <summary>
        /// Reads one id per line of a JSON array; every line must carry the key, or Value throws.
        /// </summary>
        static long[] Ids(JsonNode lines, string key) => ((JsonArray)lines).Select(l => Store.Long(l[key]).Value).ToArray();

        /// <summary>The route's visits as the phone keeps them for offline use.</summary>
        static VisitScheduleListModel StoredRoute(long planId) =>
            LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST).Single().MyVisitsList.Single(r => r.Id == planId).VisitsList;

        /// <summary>
        /// Picks by row index rather than text, so repeating an index selects the same user again.
        /// </summary>
        static async Task PickAlongWith(CheckInPageViewModel checkIn, int row)
        {
            checkIn.OpenAlongWithPopUpCommand.Execute(null);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList").NotifyRowTapped(row);
            await AppRun.PopupsClosed();
        }

        /// <summary>Taps a visit of the route's list (0 assigned, 1 unassigned ...) and its on-time or late check-in.</summary>
        static async Task<CheckInPageViewModel> OpenCheckIn(AppRun run, VisitScheduleTabbedPage tabs, int row, bool onTime, int list = 0)
        {
            // list picks the tab (0 assigned, 1 added) and row the visit within it; the visit must
            // not yet be checked in, or no check-in popup appears.
            AppRun.TapVisit(tabs, list, row);
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is VisitCheckInPopup);
            // The popup's binding context holds the two check-in commands; the one chosen leads to
            // the CheckInPage whose view model is returned.
            var popup = (VisitScheduleViewModel)PopupNavigation.Instance.PopupStack.Last().BindingContext;
            (onTime ? popup.OnTimeCheckInCommand : popup.LateCheckInCommand).Execute(null);
            await AppRun.WaitFor(() => run.CurrentPage is CheckInPage);
            return (CheckInPageViewModel)run.CurrentPage.BindingContext;
        }
    }
}
