// Stands in for the phone's platform project: starts Xamarin.Forms without a device and supplies the app's platform services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZenreVo.Interface;

namespace Platform
{
    public static class Phone
    {
        static readonly object subscriber = new object();
        static readonly MainThread main = new MainThread();
        static bool registered;

        public static string DataFolder { get; private set; }

        // Every DisplayAlert, in order; each is also printed as "ALERT: title | message".
        public static List<(string Title, string Message)> Alerts { get; } = new List<(string, string)>();

        // Every DisplayActionSheet, in order; each is also printed as "ACTIONSHEET: title | buttons".
        public static List<(string Title, string[] Buttons)> ActionSheets { get; } = new List<(string, string[])>();

        // Answers for the next alerts (true = accept) and action sheets (button text); when empty, accept / first button.
        public static Queue<bool> AlertAnswers { get; } = new Queue<bool>();
        public static Queue<string> ActionSheetAnswers { get; } = new Queue<string>();

        // Location services switch, and whether the user turns it on when the app asks (IGps.EnableGps).
        public static bool GpsOn { get; set; } = true;
        public static bool GpsPromptAccepted { get; set; } = true;

        public static void Init(string dataFolder)
        {
            DataFolder = System.IO.Directory.CreateDirectory(dataFolder).FullName;
            Alerts.Clear(); ActionSheets.Clear(); AlertAnswers.Clear(); ActionSheetAnswers.Clear();
            GpsOn = true; GpsPromptAccepted = true;
            Xamarin.Essentials.Connectivity.Reset();
            Xamarin.Essentials.Geolocation.Current = null;
            Xamarin.Essentials.Browser.Opened.Clear();
            if (registered) return;
            registered = true;

            Device.PlatformServices = new PlatformServices(main);
            Device.Info = new ScreenInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new Resources());
            DependencyService.RegisterSingleton<IDeserializer>(new Deserializer());
            DependencyService.RegisterSingleton<IDataBaseAccess>(new DataBaseAccess());
            DependencyService.RegisterSingleton<IGps>(new Gps());

            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                Console.WriteLine($"ALERT: {a.Title} | {a.Message}");
                Alerts.Add((a.Title, a.Message));
                a.SetResult(AlertAnswers.Count > 0 ? AlertAnswers.Dequeue() : true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = (a.Buttons ?? Enumerable.Empty<string>()).ToArray();
                Console.WriteLine($"ACTIONSHEET: {a.Title} | {string.Join(", ", buttons)}");
                ActionSheets.Add((a.Title, buttons));
                a.SetResult(ActionSheetAnswers.Count > 0 ? ActionSheetAnswers.Dequeue() : buttons.FirstOrDefault() ?? a.Cancel);
            });
        }

        // Runs the work on the phone's main thread, where the app's code runs; ends when the work has ended.
        public static Task Run(Func<Task> work) => main.Run(work);

        // Call once after creating the App: from then on every page and view it shows counts as drawn
        // (IsPlatformEnabled), which navigation, alerts and layout wait for on a real phone, and
        // pages are told when they appear and disappear, as the phone tells them.
        public static void Attach(Application app)
        {
            var shown = app.MainPage;
            app.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(Application.MainPage)) return;
                Enable(app.MainPage);
                Hide(shown);
                Show(shown = app.MainPage);
            };
            app.ModalPushing += (s, e) => Enable(e.Modal);
            app.ModalPushed += (s, e) => Show(e.Modal);
            app.ModalPopped += (s, e) => Hide(e.Modal);
            app.DescendantAdded += (s, e) => Enable(e.Element);
            Enable(app.MainPage);
            Show(app.MainPage);
        }

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Page, object> watched = new System.Runtime.CompilerServices.ConditionalWeakTable<Page, object>();

        static void Enable(Element element)
        {
            if (element == null) return;
            if (element is VisualElement ve) ve.IsPlatformEnabled = true;
            if (element is Page page && !watched.TryGetValue(page, out _))
            {
                watched.Add(page, null);
                Watch(page);
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList()) Enable(child);
        }

        // The page that shows inside a container page: a menu page's detail, a navigation stack's top, a tab.
        static void Show(Page page)
        {
            page?.SendAppearing();
            if (page is MasterDetailPage master) Show(master.Detail);
        }

        static void Hide(Page page)
        {
            page?.SendDisappearing();
            if (page is MasterDetailPage master) Hide(master.Detail);
        }

        static void Watch(Page page)
        {
            switch (page)
            {
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) =>
                    {
                        var stack = navigation.Navigation.NavigationStack;
                        if (stack.Count > 1) Hide(stack[stack.Count - 2]);
                        Show(e.Page);
                    };
                    navigation.Popped += (s, e) => { Hide(e.Page); Show(navigation.CurrentPage); };
                    navigation.PoppedToRoot += (s, e) => Show(navigation.CurrentPage);
                    break;
                case TabbedPage tabs:
                    Page current = tabs.CurrentPage;
                    tabs.CurrentPageChanged += (s, e) => { Hide(current); Show(current = tabs.CurrentPage); };
                    break;
                case MasterDetailPage master:
                    Page detail = master.Detail;
                    master.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName != nameof(MasterDetailPage.Detail) || master.Detail == detail) return;
                        Hide(detail);
                        Show(detail = master.Detail);
                    };
                    break;
            }
        }

        class Resources : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class Deserializer : IDeserializer
        {
            IDictionary<string, object> saved = new Dictionary<string, object>();
            public System.Threading.Tasks.Task<IDictionary<string, object>> DeserializePropertiesAsync() =>
                System.Threading.Tasks.Task.FromResult<IDictionary<string, object>>(new Dictionary<string, object>(saved));
            public System.Threading.Tasks.Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                saved = new Dictionary<string, object>(properties);
                return System.Threading.Tasks.Task.CompletedTask;
            }
        }

        class DataBaseAccess : IDataBaseAccess
        {
            public string DatabasePath() => System.IO.Path.Combine(DataFolder, "app.db");
        }

        class Gps : IGps
        {
            public bool GetGps() => GpsOn;
            public void EnableGps() { if (GpsPromptAccepted) GpsOn = true; }
        }

        class ScreenInfo : DeviceInfo
        {
            public override Size PixelScreenSize => new Size(1080, 1920);
            public override Size ScaledScreenSize => new Size(360, 640);
            public override double ScalingFactor => 3;
        }
    }
}
