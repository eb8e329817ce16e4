/*
 * Checks how the app starts and how sign-in refuses bad input. With no user saved under
 * "userprofile" the login page shows inside a navigation page. With one saved, the master-detail
 * menu and the dashboard show, or the notifications page when started with "1". Each test runs its
 * body through AppRun.Use and drives the app through run.Start and view-model commands, reading
 * alerts from Platform.Phone.
 */
using System.Threading.Tasks;
using Xamarin.Forms;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using ZenreVo.Views;

namespace ZenreVo.Tests
{
    public class StartTests
    {
        [Fact]
        public Task With_no_stored_user_the_login_page_shows()
        {
            return AppRun.Use(run =>
            {
                run.Start();
                Assert.IsType<NavigationPage>(run.App.MainPage);
                Assert.IsType<LoginView>(run.CurrentPage);
            });
        }

        [Fact]
        public Task With_a_stored_user_the_menu_and_dashboard_show_or_the_notifications_when_launched_from_one()
        {
            return AppRun.Use(run =>
            {
                // A token and an empty menu list are enough for the start-up to take the user as
                // signed in, and the user is saved before Start so that the start-up finds it.
                LocalManager<UserModel>.Instance.SaveData(new UserModel { UserId = 1, Token = "t", MenuList = new System.Collections.Generic.List<ZenreVo.Models.Menu>() }, "userprofile");
                run.Start();
                var master = Assert.IsType<MasterDetailPage>(run.App.MainPage);
                Assert.IsType<MasterPage>(master.Master);
                Assert.IsType<Dashboard>(run.CurrentPage);

                // Starting the same run again with "1" replaces the page, as a launch from a
                // notification would.
                run.Start("1");
                Assert.IsType<Notifications>(run.CurrentPage);
            });
        }

        [Fact]
        public async Task Login_refuses_empty_fields_a_wrong_password_and_no_network()
        {
            await AppRun.Use(async run =>
            {
                run.Start();
                var login = (LoginViewModel)run.CurrentPage.BindingContext;

                login.Username = "demo";
                login.LoginBtnClick.Execute(null);
                // The command runs asynchronously, so the test polls the alert count instead of
                // asserting right after Execute; the growing count also keeps the three cases
                // apart.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1);
                Assert.Equal("Please enter Username/Password", Platform.Phone.Alerts[0].Message);

                login.Password = "wrong";
                login.LoginBtnClick.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 2);
                Assert.Equal("Invalid Username/Password", Platform.Phone.Alerts[1].Message);

                // With the network off even the right password is refused, so nothing is saved
                // under "userprofile" and the login page stays.
                Xamarin.Essentials.Connectivity.NetworkAccess = Xamarin.Essentials.NetworkAccess.None;
                login.Password = "demo123";
                login.LoginBtnClick.Execute(null);
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 3);
                Assert.Equal("No Internet connection", Platform.Phone.Alerts[2].Message);
                Assert.IsType<LoginView>(run.CurrentPage);
                Assert.Empty(LocalManager<UserModel>.Instance.ReadListOfData("userprofile"));
            });
        }
    }
}
