/*
 * Checks sign-in at two levels. The raw APIManager.Login call is checked for its token, menu tree
 * and refusal message. The full login through the page must leave the user, the offline lists and
 * the dashboard in place, read back through LocalManager and the page's view model.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Tests
{
    public class LoginTests
    {
        [Fact]
        public async Task Login_call_gives_the_user_a_token_and_menu_and_refuses_a_wrong_password()
        {
            await AppRun.Use(async _ =>
            {
                var ok = await APIManager.Instance.Login(new UserModel { UserName = "demo", Password = "demo123" });
                Assert.Equal(200, ok.StatusCode);
                Assert.False(string.IsNullOrEmpty(ok.Data.Token));
                // Menu 15 must carry sub-menus 41 and 42 in that order, the nesting the side menu
                // is built from.
                Assert.Contains(ok.Data.MenuList, m => m.Id == 15 && m.lstSubMenues.Select(s => s.Id).SequenceEqual(new long[] { 41, 42 }));

                var refused = await APIManager.Instance.Login(new UserModel { UserName = "demo", Password = "wrong" });
                // A refused login does not throw. It comes back with a non-200 status, no data and
                // the server's message.
                Assert.NotEqual(200, refused.StatusCode);
                Assert.Null(refused.Data);
                Assert.Equal("Invalid Username/Password", refused.Message);
            });
        }

        [Fact]
        public async Task Login_from_the_login_page_stores_the_user_and_offline_lists_and_opens_the_dashboard()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();

                // Single also proves that signing in leaves exactly one stored profile.
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").Single();
                Assert.Equal(1, user.UserId);
                Assert.False(string.IsNullOrEmpty(user.Token));
                var visits = LocalManager<LocalMyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST).Single();
                Assert.NotEmpty(visits.MyVisitsList);
                Assert.NotEmpty(LocalManager<DropDownListModel>.Instance.ReadListOfData("CancellationReasonsList"));
                Assert.NotEmpty(LocalManager<ClientListModel>.Instance.ReadListOfData("ClientList"));
                Assert.NotEmpty(LocalManager<DropDownListModel>.Instance.ReadListOfData("ModeOfTransportList"));
                Assert.NotEmpty(LocalManager<ClientListModel>.Instance.ReadListOfData("LeadTypeList"));

                var menu = run.Menu;
                // The side menu makes one row per top-level entry of the stored MenuList.
                Assert.Equal(user.MenuList.Count, ((StackLayout)menu.MasterMenuList.Content).Children.Count);
                var dashboard = (DashboardViewModel)run.CurrentPage.BindingContext;
                // The dashboard counts arrive after the page shows, so the test waits for the
                // first one before reading all three. The values 5, 2 and 2 are the seed data's
                // figures for user 1.
                await AppRun.WaitFor(() => dashboard.PendingVisitCount != null);
                Assert.Equal(5, dashboard.PendingVisitCount);
                Assert.Equal(2, dashboard.PendingExpenseRequestCount);
                Assert.Equal(2, dashboard.TaggedOrderCount);
            });
        }
    }
}
