// Stands in for the phone's platform project: starts the phone stand-in, points the app at the
// backend (the one given, or the backend stand-in started here), creates App as a notification tap
// or a plain launch would, starts it and prints the page that shows and any open popup.
// Usage: Host [--server URL] [--data FOLDER] [--notification TYPEID [--invite ALONGWITHID TEXT]] [--login USER PASSWORD]
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using ZenreVo;
using ZenreVo.Helper;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace Host
{
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            string Option(string name, int index = 1)
            {
                var at = Array.IndexOf(args, name);
                return at >= 0 && at + index < args.Length ? args[at + index] : null;
            }

            var server = Option("--server") ?? Environment.GetEnvironmentVariable("BACKEND_URL");
            Microsoft.AspNetCore.Builder.WebApplication backend = null;
            if (server == null)
            {
                backend = Backend.BackendServer.Start();
                server = Backend.BackendServer.Address(backend);
            }
            Console.WriteLine("Backend: " + server);

            // The app runs on the phone's main thread, as the phone starts it.
            await Platform.Phone.Run(async () =>
            {
                Platform.Phone.Init(Option("--data") ?? "appdata");
                Settings.BaseUrl = server;
                Settings.MapsHost = server;

                var notificationTypeId = Option("--notification");
                // A joint-visit notification (type 4) carries its invite: the along-with id and the message.
                var invite = Option("--invite");
                var info = invite == null ? null : new NotificationInfo { Type = 4, VisitAlongWithId = long.Parse(invite), Description = Option("--invite", 2) };
                var app = new App(notificationTypeId != null, notificationTypeId, info);
                Platform.Phone.Attach(app);
                app.SendStart();
                Console.WriteLine("Showing: " + Describe(app.MainPage));
                foreach (var popup in PopupNavigation.Instance.PopupStack)
                {
                    Console.WriteLine($"Popup: {popup.GetType().Name} ({string.Join(" | ", Descendants(popup).OfType<Label>().Select(l => l.Text))})");
                }

                var user = Option("--login");
                if (user != null)
                {
                    // Types the user name and password into the login page and taps its button.
                    var login = (LoginViewModel)CurrentPage(app.MainPage).BindingContext;
                    login.Username = user;
                    login.Password = Option("--login", 2);
                    login.LoginBtnClick.Execute(null);
                    for (var i = 0; i < 100 && app.MainPage is NavigationPage; i++)
                    {
                        await Task.Delay(100);
                    }
                    Console.WriteLine("Showing: " + Describe(app.MainPage));
                }
            });

            if (backend != null)
            {
                await backend.StopAsync();
            }
            return 0;
        }

        static System.Collections.Generic.IEnumerable<Element> Descendants(Element element)
        {
            return new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
        }

        static Page CurrentPage(Page page)
        {
            return page is NavigationPage navigation ? navigation.CurrentPage : page;
        }

        static string Describe(Page page)
        {
            switch (page)
            {
                case MasterDetailPage master:
                    return $"MasterDetailPage (menu: {master.Master.GetType().Name}, detail: {Describe(master.Detail)})";
                case NavigationPage navigation:
                    return $"NavigationPage ({string.Join(" > ", navigation.Navigation.NavigationStack.Select(p => p.GetType().Name))})";
                case null:
                    return "nothing";
                default:
                    return page.GetType().Name;
            }
        }
    }
}
