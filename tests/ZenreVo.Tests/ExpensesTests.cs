/*
 * Covers the expense list, the new-expense form opened from the list or from a route's expense
 * tab, and the backend's checks on expense claims. Forms are reached through AppRun.ExpenseForm
 * with a function that finds the ExpensesPage, and legs are added with AppRun.AddLeg. Refusals and
 * confirmations show as alerts, read in sequence with NextAlert. Results are checked on the list,
 * in the backend store and, offline, in the queue kept by LocalManager.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.Views;
using static Backend.Store;
using BackendServer = Backend.BackendServer;

namespace ZenreVo.Tests
{
    public class ExpensesTests
    {
        /// <summary>
        /// Alerts add up over a test. Each call passes the running count and gets that alert's
        /// message, so calls must pass 1, 2, 3 and so on, one per expected alert.
        /// </summary>
        static async Task<string> NextAlert(int count)
        {
            await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == count);
            return Platform.Phone.Alerts[count - 1].Message;
        }

        [Fact]
        public async Task Expense_list_shows_the_users_expenses_with_reason_total_date_and_status()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await run.OpenExpenses();

                // The user's four expenses are expected in this order, with 603 first.
                Assert.Equal(new long[] { 603, 602, 601, 604 }, list.ListOfExpenses.Select(e => e.ExpensesID));
                var first = list.ListOfExpenses[0];
                Assert.Equal("Client lunch meeting", first.ReasonTitle);
                // TotalAmount is text, parsed with the invariant culture so the check does not
                // depend on the machine's number format.
                Assert.Equal(600m, decimal.Parse(first.TotalAmount, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal(new DateTime(2025, 6, 4), first.ExpenseDate);
                Assert.Equal(new[] { "Pending", "Pending", "Approved", "Rejected" }, list.ListOfExpenses.Select(e => e.StatusType));
            });
        }

        [Fact]
        public async Task New_expense_is_sent_with_its_legs_and_fares_closes_and_shows_in_the_list()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await run.OpenExpenses();
                list.OpenExpensesPageCommand.Execute(null);
                var form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);

                form.Date = new DateTime(2025, 6, 9);
                form.ReasonTitle = "Satara depot trip";
                form.Remark = "bus back";
                // Each leg is given as a mode name, a distance and a fare, all as text.
                AppRun.AddLeg(form, "Two Wheeler", "12", "120");
                AppRun.AddLeg(form, "Bus", "40", "80");
                form.HQFare = "200";
                form.PhoneFare = "50";
                // The total is the leg fares plus the other fares: 120 + 80 + 200 + 50 = 450.
                form.SubmitExpensesCommand.Execute(null);

                Assert.Equal("Expense added successfully", await NextAlert(1));
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage && list.ListOfExpenses.Count == 5);
                var shown = list.ListOfExpenses.First(e => e.ReasonTitle == "Satara depot trip");
                Assert.Equal(450m, decimal.Parse(shown.TotalAmount, System.Globalization.CultureInfo.InvariantCulture));
                Assert.Equal("Pending", shown.StatusType);
                Assert.Equal(new DateTime(2025, 6, 9), shown.ExpenseDate);

                // Made from the list, the claim has no route. Two Wheeler and Bus are stored as
                // mode ids 1 and 3, and the second leg keeps its distance of 40.
                var stored = BackendServer.Store.Find("expenses", shown.ExpensesID);
                Assert.Equal(1, Long(stored["userId"]));
                Assert.Null(Long(stored["routePlanId"]));
                Assert.Equal("bus back", Str(stored["remark"]));
                Assert.Equal(200m, Dec(stored["headQuarterFare"]));
                Assert.Equal(new long[] { 1, 3 }, ((JsonArray)stored["legs"]).Select(l => Long(l["transportModeId"]).Value));
                Assert.Equal(40m, Dec(stored["legs"][1]["distance"]));
            });
        }

        [Fact]
        public async Task New_expense_refuses_a_leg_missing_a_field_or_not_a_number_a_repeated_mode_and_no_date_reason_or_leg()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var list = await run.OpenExpenses();
                list.OpenExpensesPageCommand.Execute(null);
                var form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);

                // A leg needs mode, distance and fare, and the distance and fare must be numbers.
                // None of the three attempts is added, so the added list stays null.
                AppRun.AddLeg(form, "Bus", "40", "");
                Assert.Equal("All fields are mandatory", await NextAlert(1));
                AppRun.AddLeg(form, null, "40", "80");
                Assert.Equal("All fields are mandatory", await NextAlert(2));
                AppRun.AddLeg(form, "Bus", "40 km", "80");
                Assert.Equal("Enter valid distance and fare", await NextAlert(3));
                Assert.Null(form.AddedModeofTransportList);

                form.ReasonTitle = "Satara depot trip";
                form.SubmitExpensesCommand.Execute(null);
                // A reason alone is not enough: with no leg added, the submit is refused.
                Assert.Equal("Minimum one expense is required", await NextAlert(4));

                AppRun.AddLeg(form, "Bus", "40", "80");
                // A second leg with a mode already listed is refused whatever its figures, which
                // leaves one leg.
                AppRun.AddLeg(form, "Bus", "10", "20");
                Assert.Equal("Already added", await NextAlert(5));
                Assert.Single(form.AddedModeofTransportList);

                form.ReasonTitle = "";
                form.SubmitExpensesCommand.Execute(null);
                Assert.Equal("Please mention reason", await NextAlert(6));
                form.ReasonTitle = "Satara depot trip";
                form.Date = null;
                form.SubmitExpensesCommand.Execute(null);
                Assert.Equal("Please select date", await NextAlert(7));

                // Each refusal keeps the form open and sends nothing, so the store stays at five
                // expenses.
                Assert.IsType<ExpensesPage>(run.CurrentPage);
                Assert.Equal(5, BackendServer.Store.All("expenses").Count());
            });
        }

        [Fact]
        public async Task Offline_a_new_expense_is_queued_and_the_stored_list_shows_it_as_pending()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // The network is cut before the list opens, so the list starts empty instead of
                // loading.
                Connectivity.NetworkAccess = NetworkAccess.None;
                var list = await run.OpenExpenses();
                Assert.Empty(list.ListOfExpenses);
                list.OpenExpensesPageCommand.Execute(null);
                var form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);

                form.Date = new DateTime(2025, 6, 9);
                form.ReasonTitle = "Satara depot trip";
                AppRun.AddLeg(form, "Train", "90", "65");
                form.OtherFare = "15";
                // The total is the Train fare plus the other fare: 65 + 15 = 80.
                form.SubmitExpensesCommand.Execute(null);

                Assert.Equal("Expense added successfully", await NextAlert(1));
                await AppRun.WaitFor(() => run.CurrentPage is ListOfExpensesPage && list.ListOfExpenses.Count == 1);
                Assert.Equal("Pending", list.ListOfExpenses[0].StatusType);
                Assert.Equal(80m, decimal.Parse(list.ListOfExpenses[0].TotalAmount));

                // The queue under ListOfVisitExpenseSync holds one header with the Train leg as
                // mode id 4. The store still holds five expenses, so nothing was sent.
                var queued = LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync").Single().VisitExpensesList.Single();
                Assert.Equal("Satara depot trip", queued.ReasonTitle);
                Assert.Equal(4, queued.ExpensesDetailsList.Single().TransportModeId);
                Assert.Equal(15m, queued.Other);
                Assert.Equal(5, BackendServer.Store.All("expenses").Count());

                // the reopened list, still offline, reads the stored one
                list = await run.OpenExpenses();
                await AppRun.WaitFor(() => list.ListOfExpenses.Count == 1);
            });
        }

        [Fact]
        public async Task A_routes_expense_tab_and_a_tapped_expense_load_it_and_an_approved_or_pending_one_is_locked()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                // The routes are read from the visit list kept locally, without opening the visit
                // screen.
                var routes = LocalManager<LocalMyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST).Single().MyVisitsList;
                // Tab returns the ExpensesPage child of the current VisitScheduleTabbedPage, or
                // null while another page is current, so ExpenseForm can wait for it.
                ExpensesPage Tab() => (run.CurrentPage as VisitScheduleTabbedPage)?.Children.OfType<ExpensesPage>().SingleOrDefault();

                // an approved route expense: loaded and locked
                routes.Single(r => r.Id == 11).ItemSelectedCommand.Execute(null);
                var form = await AppRun.ExpenseForm(Tab);
                await AppRun.WaitFor(() => form.AddedModeofTransportList != null);
                Assert.Equal("Pune East field day", form.ReasonTitle);
                Assert.Equal("Two Wheeler", form.AddedModeofTransportList.Single().Mode);
                Assert.False(form.IsExpensesDetailEnabled);
                Assert.False(form.IsModeOfTransportEnabled);
                // Submitting the locked form is refused with an alert instead of being sent.
                form.SubmitExpensesCommand.Execute(null);
                Assert.Equal("Expenses is already added", await NextAlert(1));

                // a route with no expense: open, submitted under the route, then locked
                await run.CurrentPage.Navigation.PopAsync();
                // Route 13 has no expense, so its form opens editable with the route's name as the
                // reason.
                routes.Single(r => r.Id == 13).ItemSelectedCommand.Execute(null);
                form = await AppRun.ExpenseForm(Tab);
                Assert.True(form.IsExpensesDetailEnabled);
                Assert.Equal("Pune East", form.ReasonTitle);
                AppRun.AddLeg(form, "Four Wheeler", "30", "300");
                form.SubmitExpensesCommand.Execute(null);
                Assert.Equal("Expense added successfully", await NextAlert(2));
                // After a successful submit the tab stays on the tabbed page and locks itself,
                // while the list's form closes instead.
                await AppRun.WaitFor(() => !form.IsExpensesDetailEnabled);
                Assert.IsType<VisitScheduleTabbedPage>(run.CurrentPage);
                // The stored claim carries route 13 and is dated 5 June 2025, though this test set
                // no date. Its total is the single fare, 300.
                var stored = BackendServer.Store.Where("expenses", "routePlanId", 13).Single();
                Assert.Equal("2025-06-05", Str(stored["expenseDate"]).Substring(0, 10));
                Assert.Equal(300m, Dec(stored["totalAmount"]));

                // tapped in the list: a rejected one stays open, a pending one is locked
                var list = await run.OpenExpenses();
                // Expense 604, listed as Rejected, opens editable with its stored reason and date.
                // Expense 602, listed as Pending, opens locked.
                list.ListOfExpenses.Single(e => e.ExpensesID == 604).ItemSelectedCommand.Execute(null);
                form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);
                await AppRun.WaitFor(() => form.AddedModeofTransportList != null);
                Assert.Equal("Hotel stay", form.ReasonTitle);
                Assert.Equal(new DateTime(2025, 5, 27), form.Date);
                Assert.True(form.IsExpensesDetailEnabled);
                await run.CurrentPage.Navigation.PopAsync();
                list.ListOfExpenses.Single(e => e.ExpensesID == 602).ItemSelectedCommand.Execute(null);
                form = await AppRun.ExpenseForm(() => run.CurrentPage as ExpensesPage);
                await AppRun.WaitFor(() => form.AddedModeofTransportList != null);
                Assert.Equal("Pune West travel", form.ReasonTitle);
                Assert.False(form.IsExpensesDetailEnabled);
            });
        }

        [Fact]
        public async Task The_backend_refuses_a_second_route_expense_anothers_route_or_expense_and_a_bad_leg()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single().Token;
                // Claim builds a one-header claim for user 1 on the given route, with one leg for
                // each mode id passed, each with distance 5 and fare 50.
                VisitExpensesViewModel Claim(long routeId, params long[] modes) => new VisitExpensesViewModel
                {
                    VisitExpensesList = new System.Collections.Generic.List<VisitExpensesHeaderViewModel>
                    {
                        new VisitExpensesHeaderViewModel
                        {
                            RouteId = routeId, UserId = 1, Date = new DateTime(2025, 6, 9), ReasonTitle = "Trip",
                            ExpensesDetailsList = modes.Select(m => new VisitExpensesDetailsViewModel { TransportModeId = m, Distance = 5, Fare = 50 }).ToList(),
                        },
                    },
                };

                // Route 11 already has an approved expense, so it gives 409. Route 21 gives 403,
                // and so does expense 605, the one stored expense not in this user's list. A
                // repeated mode gives 400, and so does mode 9.
                Assert.Equal(409, (await APIManager.Instance.AddVisitExpensesAPI(token, Claim(11, 1))).StatusCode);
                Assert.Equal(403, (await APIManager.Instance.AddVisitExpensesAPI(token, Claim(21, 1))).StatusCode);
                Assert.Equal(400, (await APIManager.Instance.AddVisitExpensesAPI(token, Claim(0, 1, 1))).StatusCode);
                Assert.Equal(400, (await APIManager.Instance.AddVisitExpensesAPI(token, Claim(0, 9))).StatusCode);
                Assert.Equal(403, (await APIManager.Instance.GetExpensesByRouteIdApi(token, 0, 605)).StatusCode);
                Assert.Equal(403, (await APIManager.Instance.GetExpensesByRouteIdApi(token, 21, 0)).StatusCode);
                // None of the refused calls added an expense.
                Assert.Equal(5, BackendServer.Store.All("expenses").Count());

                // a rejected route expense is replaced by the new claim, pending again
                var store = BackendServer.Store;
                // Pointing rejected expense 604 at route 13, under the lock, gives that route a
                // rejected claim for the new one to replace.
                lock (store.Sync) store.Find("expenses", 604)["routePlanId"] = 13;
                Assert.Equal(200, (await APIManager.Instance.AddVisitExpensesAPI(token, Claim(13, 2))).StatusCode);
                // The claim updates 604 in place, so the count stays at five. Its total becomes
                // the one leg's fare, 50.
                Assert.Equal(5, store.All("expenses").Count());
                Assert.Equal(2, Long(store.Find("expenses", 604)["statusId"]));
                Assert.Equal(50m, Dec(store.Find("expenses", 604)["totalAmount"]));
            });
        }
    }
}
