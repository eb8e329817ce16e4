/*
 * Tests the two stock tabs reached from the side menu. The primary tab goes from the user's
 * clients to that client's products to stock rows per batch with quantity and expiry; the depot
 * tab does the same starting from a depot. Each choice is made by tapping a row of the suggestion
 * popup. Results are read from the view models and from the cells the stock ListView has built. A
 * third test checks that a product pick before a client or depot is refused, and that the API
 * answers 404 for ids the user may not see.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;

namespace ZenreVo.Tests
{
    public class StockTests
    {
        [Fact]
        public async Task Primary_stock_shows_a_direct_clients_stock_of_a_product_by_batch_and_expiry()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var tabs = OpenStocks(run);
                var page = (PrimaryStockPage)tabs.Children[0];
                var stock = (PrimaryStockViewModel)page.BindingContext;
                // The client list is loaded after the page appears and is null until then, so the
                // test waits for it before comparing.
                await AppRun.WaitFor(() => stock.ClientList != null);
                Assert.Equal(new[] { "Green Pastures Dairy", "Deccan Agro Distributors" }, stock.ClientList.Select(c => c.Text));

                stock.OpenPopUpSelectClientCommand.Execute(null);
                await Pick("Green Pastures Dairy");
                // Both conditions are needed: the pick fills the product list, and the old popup
                // must be gone, or the next Pick could find it still on top and tap it.
                await AppRun.WaitFor(() => stock.ProductList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal("Green Pastures Dairy", stock.ClientName);
                Assert.Equal(new[] { "Dewormex 500 Tablet", "MilkBoost Feed Premix 1 kg" }, stock.ProductList.Select(p => p.Text));

                stock.OpenPopUpSelectProductCommand.Execute(null);
                await Pick("Dewormex 500 Tablet");
                // Waits on the rendered rows rather than the view model, since ShownRows returns
                // an empty list while the ListView is still rebuilding.
                await AppRun.WaitFor(() => ShownRows(page).Count == 2);
                Assert.Equal("Dewormex 500 Tablet", stock.ProductName);
                Assert.Equal(new[] { "DW2501 40 31 Dec 2026", "DW2502 25 31 Mar 2027" }, ShownRows(page));
            });
        }

        [Fact]
        public async Task Depot_stock_shows_a_depots_stock_of_a_product_by_batch_and_expiry()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var page = (DepotStockPage)OpenStocks(run).Children[1];
                var stock = (DepotStockViewModel)page.BindingContext;
                await AppRun.WaitFor(() => stock.DepotList != null);
                Assert.Equal(new[] { "Pune Depot" }, stock.DepotList.Select(d => d.Text));

                stock.OpenPopUpSelectDepoCommand.Execute(null);
                await Pick("Pune Depot");
                await AppRun.WaitFor(() => stock.ProductList != null && PopupNavigation.Instance.PopupStack.Count == 0);
                Assert.Equal(new[] { "Dewormex 500 Tablet", "Calcivet Injection 100 ml", "MilkBoost Feed Premix 1 kg" }, stock.ProductList.Select(p => p.Text));

                stock.OpenPopUpSelectProductCommand.Execute(null);
                await Pick("Dewormex 500 Tablet");
                await AppRun.WaitFor(() => ShownRows(page).Count == 2);
                Assert.Equal(new[] { "DW2501 500 31 Dec 2026", "DW2502 800 31 Mar 2027" }, ShownRows(page));
            });
        }

        [Fact]
        public async Task A_product_before_its_client_or_depot_is_refused_and_so_is_another_users_client_or_depot()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var tabs = OpenStocks(run);
                var primary = (PrimaryStockViewModel)tabs.Children[0].BindingContext;
                var depot = (DepotStockViewModel)tabs.Children[1].BindingContext;

                // No client has been picked, so the command shows an alert instead of a popup; the
                // empty popup stack below confirms that neither command opened one.
                primary.OpenPopUpSelectProductCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1);
                Assert.Equal("Please select Client first", Platform.Phone.Alerts[0].Message);
                depot.OpenPopUpSelectProductCommand.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 2);
                Assert.Equal("Please select depot first", Platform.Phone.Alerts[1].Message);
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                // Nashik's client and depot are not the demo user's.
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile")[0].Token;
                // The API is called directly with the stored user's token, and the server answers
                // with a status and a message instead of data.
                var products = await APIManager.Instance.GetProductListByClientId(token, 106);
                Assert.Equal(404, products.StatusCode);
                Assert.Equal("Client not found", products.Message);
                var depotStock = await APIManager.Instance.GetDepoProductStockByProductIdAndDepoId(token, 302, 2);
                Assert.Equal(404, depotStock.StatusCode);
                Assert.Equal("Depot not found", depotStock.Message);
            });
        }

        /// <summary>Taps the menu entry Stocks and returns the page it shows.</summary>
        private static StocksTabbedPage OpenStocks(AppRun run)
        {
            run.OpenMenu(16);
            return Assert.IsType<StocksTabbedPage>(run.CurrentPage);
        }

        /// <summary>Taps the row of the given text in the suggestion list on top.</summary>
        private static async Task Pick(string text)
        {
            // The popup opens asynchronously after the command, so this waits until a suggestion
            // popup is on top before reading its list.
            await AppRun.WaitFor(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is SuggetionListPopup);
            var list = PopupNavigation.Instance.PopupStack.Last().FindByName<ListView>("SuggestionList");
            var items = list.ItemsSource.Cast<AlongWithUserList>().ToList();
            // NotifyRowTapped raises the ListView's tap as a user's tap would, so the popup's own
            // handler makes the choice.
            list.NotifyRowTapped(items.FindIndex(i => i.Text == text), null);
        }

        /// <summary>
        /// The rows the stock list shows: batch, stock and expiry; none while the list is being
        /// rebuilt, or when it missed rows added behind its back.
        /// </summary>
        private static List<string> ShownRows(Page page)
        {
            // Rows are read from the templated cells, not from ItemsSource, so the test sees what
            // the list has actually built.
            var list = page.FindByName<ListView>("DepotStockListView");
            var groups = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            try
            {
                // TemplatedItems is grouped, so the rows of every group are flattened in group
                // order before being formatted.
                return Enumerable.Range(0, groups.Count).SelectMany(g => groups.GetGroup(g).Cast<Cell>())
                    .Select(c => (StockModel)c.BindingContext).Select(s => $"{s.Name} {s.Stock} {s.ExpiryDate}").ToList();
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // The cells can throw while the items change under them; returning no rows lets
                // WaitFor simply try again.
                return new List<string>();
            }
        }
    }
}
