using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZenreVo;
using ZenreVo.Helper;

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

        public App Start(string notificationTypeId = null)
        {
            App = new App(notificationTypeId != null, notificationTypeId, null);
            Platform.Phone.Attach(App);
            App.SendStart();
            return App;
        }

        /// <summary>
        /// Starts the app and signs the seed user in through the login page, as a user types and
        /// taps; returns when the menu and the dashboard show.
        /// </summary>
        public async Task<App> SignIn(string userName = "demo", string password = "demo123")
        {
            Start();
            var login = (ViewModels.LoginViewModel)CurrentPage.BindingContext;
            login.Username = userName;
            login.Password = password;
            login.LoginBtnClick.Execute(null);
            await WaitFor(() => App.MainPage is MasterDetailPage);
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

        /// <summary>Waits up to thirty seconds for a condition that an async command brings about.</summary>
        public static async Task WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 600 && !condition(); i++)
            {
                await Task.Delay(50);
            }
            Xunit.Assert.True(condition(), "timed out");
        }

        public void Dispose()
        {
            PopupNavigation.Instance.PopAllAsync().Wait();
            Xamarin.Essentials.Connectivity.Reset();
            Backend.StopAsync().Wait();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }
    }
}
