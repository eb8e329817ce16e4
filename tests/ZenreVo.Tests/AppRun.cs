using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ZenreVo.Tests
{
    /// <summary>
    /// One run of the app as the phone would start it: the backend stand-in on this machine, the
    /// phone stand-in over a fresh data folder, and App created and started.
    /// </summary>
    public sealed class AppRun : IDisposable
    {
        public WebApplication Backend { get; }
        public string Address { get; }
        public App App { get; private set; }
        readonly string folder = Path.Combine(Path.GetTempPath(), "zenrevo-tests", Guid.NewGuid().ToString("N"));

        public AppRun()
        {
            Backend = global::Backend.BackendServer.Start();
            Address = global::Backend.BackendServer.Address(Backend);
            Platform.Phone.Init(folder);
            Settings.BaseUrl = Address;
            Settings.MapsHost = Address;
        }

        /// <summary>
        /// Runs a test on the phone's main thread, where the app's code runs and its awaited
        /// continuations come back, with a new run of the app that ends after it.
        /// </summary>
        public static Task Use(Func<AppRun, Task> test) => Platform.Phone.Run(async () =>
        {
            using (var run = new AppRun())
                await test(run);
        });

        public static Task Use(Action<AppRun> test) => Use(run => { test(run); return Task.CompletedTask; });

        public App Start(string notificationTypeId = null)
        {
            App = new App(notificationTypeId != null, notificationTypeId, null);
            Platform.Phone.Attach(App);
            App.SendStart();
            return App;
        }

        /// <summary>
        /// Starts the app and signs the seed user in through the login page, as a user types and
        /// taps; returns when the menu and the dashboard show, with the dashboard's counts loaded.
        /// </summary>
        public async Task<App> SignIn(string userName = "demo", string password = "demo123")
        {
            Start();
            var login = (ViewModels.LoginViewModel)CurrentPage.BindingContext;
            login.Username = userName;
            login.Password = password;
            login.LoginBtnClick.Execute(null);
            await WaitFor(() => App.MainPage is MasterDetailPage && ((DashboardViewModel)CurrentPage.BindingContext).PendingVisitCount != null);
            return App;
        }

        /// <summary>The page on top of the shown navigation stack.</summary>
        public Page CurrentPage
        {
            get
            {
                var page = App.MainPage is MasterDetailPage master ? master.Detail : App.MainPage;
                return page is NavigationPage navigation ? navigation.CurrentPage : page;
            }
        }

        /// <summary>Waits up to a minute for a condition that an async command brings about.</summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 1200 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Xunit.Assert.True(condition(), "timed out");
        }

        /// <summary>Waits for every popup to close.</summary>
        public static Task PopupsClosed() => WaitFor(() => PopupNavigation.Instance.PopupStack.Count == 0);

        /// <summary>Runs the command, as a tap does, and waits for the one alert it shows; returns that alert.</summary>
        public static async Task<(string Title, string Message)> AlertAfter(ICommand command)
        {
            var count = Platform.Phone.Alerts.Count;
            command.Execute(null);
            await WaitFor(() => Platform.Phone.Alerts.Count == count + 1);
            return Platform.Phone.Alerts.Last();
        }

        /// <summary>Types the text in the open suggestion popup's search box and taps the one row it leaves.</summary>
        public static async Task Pick(string text)
        {
            await WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var popup = PopupNavigation.Instance.PopupStack.Last();
            popup.FindByName<Entry>("SearchEntry").Text = text;
            var list = popup.FindByName<ListView>("SuggestionList");
            Assert.Single(list.ItemsSource.Cast<object>());
            list.NotifyRowTapped(0, null);
            await WaitFor(() => !PopupNavigation.Instance.PopupStack.Contains(popup));
        }

        /// <summary>Taps the row of the open suggestion popup whose text is the given one.</summary>
        public static void TapRow(string text)
        {
            var popup = (SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last();
            var list = popup.FindByName<ListView>("SuggestionList");
            var rows = ((IEnumerable)list.ItemsSource).Cast<object>().ToList();
            var index = rows.FindIndex(r => (r.GetType().GetProperty("Text") ?? r.GetType().GetProperty("description")).GetValue(r) as string == text);
            Assert.True(index >= 0, $"no row {text}");
            ((IListViewController)list).NotifyRowTapped(index, null);
            Assert.DoesNotContain(popup, PopupNavigation.Instance.PopupStack);
        }

        /// <summary>A file of the given text in the phone's data folder, as a picker or the camera hands one back; returns its path.</summary>
        public static string DataFile(string name, string content)
        {
            var path = Path.Combine(Platform.Phone.DataFolder, name);
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The backend stand-in's data.</summary>
        public global::Backend.Store Store => global::Backend.BackendServer.GetStore(Backend);

        /// <summary>The side menu's view model.</summary>
        internal MasterViewModel Menu => (MasterViewModel)((MasterDetailPage)App.MainPage).Master.BindingContext;

        /// <summary>Taps a menu entry (or a sub-menu entry) of the side menu by its id.</summary>
        public void OpenMenu(long id)
        {
            var items = ((StackLayout)Menu.MasterMenuList.Content).Children.Select(v => (MasterMenuItem)v.BindingContext);
            items.SelectMany(i => new[] { i }.Concat(i.SubMenuItemList ?? new List<MasterMenuItem>())).Single(i => i.ID == id)
                .NavigationCommand.Execute(null);
        }

        /// <summary>A day of June 2025, the month of the seed user's route plans.</summary>
        public static readonly DateTime June2025 = new DateTime(2025, 6, 10);

        /// <summary>Plans route 1 for the seed user from today to tomorrow, approved, with visits to the clients (added ones apart); the seed's plans lie in the past.</summary>
        public long AddTodayPlan(bool started, long[] clientIds, long[] addedClientIds = null, long statusId = 2)
        {
            var store = Store;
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
                var id = global::Backend.Store.Long(plan["id"]).Value;
                foreach (var (clientId, added) in clientIds.Select(c => (c, false)).Concat((addedClientIds ?? new long[0]).Select(c => (c, true))))
                    store.Add("visits", new JsonObject
                    {
                        ["routePlanId"] = id, ["clientId"] = clientId, ["visitTypeId"] = added ? 2 : 1, ["statusId"] = statusId,
                        ["isTechnicalVisit"] = false, ["isAddedVisit"] = added,
                    });
                return id;
            }
        }

        /// <summary>Plans today's route 1 with assigned visits, pending, to the clients.</summary>
        public long AddTodayPlan(bool started, params long[] clientIds) => AddTodayPlan(started, clientIds, null);

        /// <summary>Opens My visits from the menu and returns its view model once loaded (on the month given).</summary>
        public async Task<MyVisitsViewModel> OpenMyVisits(DateTime? month = null)
        {
            OpenMenu(14);
            await WaitFor(() => CurrentPage is MyVisitsView && CurrentPage.BindingContext is MyVisitsViewModel);
            var vm = (MyVisitsViewModel)CurrentPage.BindingContext;
            await WaitFor(() => vm.MyVisitsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
            if (month != null)
            {
                var list = vm.MyVisitsList;
                vm.MonthAndYear = month.Value;
                await WaitFor(() => vm.MyVisitsList != list && PopupNavigation.Instance.PopupStack.Count == 0);
            }
            return vm;
        }

        /// <summary>Taps the route in My visits (on the month given) and returns its visit tabs and the visit list's view model once loaded.</summary>
        public async Task<(VisitScheduleTabbedPage, VisitScheduleViewModel)> OpenRoute(long planId, DateTime? month = null)
        {
            var myVisits = await OpenMyVisits(month);
            myVisits.MyVisitsList.Single(r => r.Id == planId).ItemSelectedCommand.Execute(null);
            await WaitFor(() => CurrentPage is VisitScheduleTabbedPage);
            var tabs = (VisitScheduleTabbedPage)CurrentPage;
            var vm = (VisitScheduleViewModel)tabs.Children[0].BindingContext;
            await WaitFor(() => vm.AssignedVisits != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return (tabs, vm);
        }

        /// <summary>Taps a row of one of the visit lists of the route's visit tab (0 assigned ... 3 cancelled): on the card, or on its Cancel.</summary>
        public static void TapVisit(VisitScheduleTabbedPage tabs, int list, int row, bool cancel = false)
        {
            var lists = Descendants(tabs.Children[0]).OfType<ListView>().ToList();
            var cell = (ViewCell)lists[list].TemplatedItems[row];
            var tap = Descendants(cell.View).OfType<View>().SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>())
                .ElementAt(cancel ? 1 : 0);
            tap.Command.Execute(tap.CommandParameter);
        }

        /// <summary>The element and every element below it.</summary>
        public static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));

        /// <summary>Opens the new order page from the menu and waits for its clients, sellers and items.</summary>
        public async Task<NewOrderViewModel> OpenNewOrder()
        {
            OpenMenu(41);
            var page = Assert.IsType<NewsOrderPage>(CurrentPage);
            var order = (NewOrderViewModel)page.BindingContext;
            await WaitFor(() => order.ListOfItemSelection != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return order;
        }

        /// <summary>Opens the returns menu and waits for the list.</summary>
        public async Task<ReturnPendingViewModel> OpenReturns()
        {
            OpenMenu(24);
            var returns = (ReturnPendingViewModel)Assert.IsType<ReturnPendingPage>(CurrentPage).BindingContext;
            await WaitFor(() => returns.ListOfReturns != null && PopupNavigation.Instance.PopupStack.Count == 0);
            return returns;
        }

        /// <summary>Taps "+ New Return" and waits for the clients, sellers and reasons.</summary>
        public async Task<NewReturnOrderViewModel> OpenNewReturn(ReturnPendingViewModel returns)
        {
            returns.OpenNewReturnsPageCommand.Execute(null);
            await WaitFor(() => CurrentPage is NewReturnOrderPage);
            var vm = (NewReturnOrderViewModel)CurrentPage.BindingContext;
            await WaitFor(() => vm.ListOfClients != null && vm.ListOfSellerName != null && vm.ReturnReasonList != null
                && PopupNavigation.Instance.PopupStack.Count == 0);
            return vm;
        }

        /// <summary>Picks, in the return page's order, each of client, seller, invoice, item and batch that is given.</summary>
        public static async Task PickLine(NewReturnOrderViewModel vm, string client, string seller, string invoice, string item, string batch)
        {
            if (client != null)
            {
                vm.OpenClientPopUpCommand.Execute(null);
                await Pick(client);
            }
            if (seller != null)
            {
                vm.OpenPopUpForSellerNameCommand.Execute(null);
                await Pick(seller);
                await WaitFor(() => vm.InvoiceList?.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0);
            }
            if (invoice != null)
            {
                vm.SelectedInvoice = vm.InvoiceList.Single(i => i.Text == invoice);
                await WaitFor(() => vm.ListOfItemName != null && PopupNavigation.Instance.PopupStack.Count == 0);
            }
            vm.OpenPopUpForItemNameCommand.Execute(null);
            await Pick(item);
            await WaitFor(() => vm.BatchList?.Count > 0 && PopupNavigation.Instance.PopupStack.Count == 0);
            vm.OpenPopUpForBatchCommand.Execute(null);
            await Pick(batch);
            Assert.Equal(batch, vm.SelectedBatchText);
        }

        /// <summary>Opens the leads page from the menu and waits for its list.</summary>
        public async Task<LeadViewModel> OpenLeads()
        {
            OpenMenu(17);
            await WaitFor(() => CurrentPage is LeadsDetailPage page && ((LeadViewModel)page.BindingContext).LeadsList != null
                && PopupNavigation.Instance.PopupStack.Count == 0);
            return (LeadViewModel)CurrentPage.BindingContext;
        }

        /// <summary>Taps "+ New Lead" and waits for the form's lists.</summary>
        public async Task<NewLeadViewModel> OpenNewLead(LeadViewModel leads)
        {
            leads.OpenNewLeadPageCommand.Execute(null);
            // Online the specializations come last; offline every list is read at once.
            await WaitFor(() => CurrentPage is NewLeadPage page && page.BindingContext is NewLeadViewModel form
                && form.ListOfSubType != null && (form.ListOfDoctorSpecialization != null || Connectivity.NetworkAccess != NetworkAccess.Internet));
            return (NewLeadViewModel)CurrentPage.BindingContext;
        }

        /// <summary>Types in the new lead's address search, taps the suggestion and waits for the place's position.</summary>
        public static async Task PickAddress(NewLeadViewModel form, string typed, string description)
        {
            form.OpenAddressPopUpCommand.Execute(null);
            var popup = (SuggetionListPopup)PopupNavigation.Instance.PopupStack.Last();
            popup.FindByName<Entry>("SearchEntry").Text = typed;
            var list = popup.FindByName<ListView>("SuggestionList");
            await WaitFor(() => list.ItemsSource is IList rows && rows.Cast<Prediction>().Any(p => p.description == description));
            TapRow(description);
            Assert.Equal(description, form.Address);
            var lead = (LeadsModel)typeof(NewLeadViewModel).GetField("leadsModel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
            await WaitFor(() => lead.Latitude != 0);
        }

        /// <summary>Opens the expense list through the menu and waits for it to load.</summary>
        public async Task<ListOfExpensesPageViewModel> OpenExpenses()
        {
            new MasterMenuItem { ID = 19 }.NavigationCommand.Execute(null);
            await WaitFor(() => CurrentPage is ListOfExpensesPage);
            var list = (ListOfExpensesPageViewModel)CurrentPage.BindingContext;
            await WaitFor(() => list.ListOfExpenses != null);
            return list;
        }

        /// <summary>Waits for an expense page pushed on top and for its modes of transport.</summary>
        public static async Task<ExpenseViewModel> ExpenseForm(Func<ExpensesPage> page)
        {
            await WaitFor(() => page() != null);
            var form = (ExpenseViewModel)page().BindingContext;
            await WaitFor(() => form.ModeOfTransportList != null && !Settings.Instance.IsPopupStackContains());
            return form;
        }

        /// <summary>Enters a leg of the expense (the mode by its text, or none) and taps its add.</summary>
        public static void AddLeg(ExpenseViewModel form, string mode, string distance, string fare)
        {
            form.ModeOfTransportSelectedModel = mode == null ? null : form.ModeOfTransportList.Single(m => m.Text == mode);
            form.ModeOfTransportDistance = distance;
            form.ModeOfTransportFare = fare;
            form.AddModeOfTransportCommand.Execute(null);
        }

        /// <summary>Taps the command that opens the new-collection page and waits for its clients and payment modes.</summary>
        public async Task<NewCollectionViewModel> OpenCollectionForm(ICommand open)
        {
            open.Execute(null);
            await WaitFor(() => CurrentPage is NewCollectionPage page
                && ((NewCollectionViewModel)page.BindingContext).ClientsList != null && PopupNavigation.Instance.PopupStack.Count == 0);
            var form = (NewCollectionViewModel)CurrentPage.BindingContext;
            Assert.NotEmpty(form.ListOfModeOfPayment);
            return form;
        }

        public void Dispose()
        {
            PopupNavigation.Instance.PopAllAsync().Wait();
            Xamarin.Essentials.Connectivity.Reset();
            Task.Run(() => Backend.StopAsync()).Wait();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
