using System;
using System.Collections.ObjectModel;
using System.Linq;
using ZenreVo.Helper;
using ZenreVo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOfVistsPage : ContentPage
    {
        #region Constructor

        //Constructor
#pragma warning disable IDE1006 // Naming Styles
        public ListOfVistsPage()
#pragma warning restore IDE1006 // Naming Styles

        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }
        VisitListVM vm;
        #endregion

        #region Private Methods

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var db = new LiteDbManager();
            vm = BindingContext as VisitListVM;
            // The lists are rebuilt only when a sync is flagged. Otherwise the view model keeps
            // the collections it already holds.
            if (AppLevelData.SyncNeeded) {
                vm.IsGoToNotBeginButtonVisible = false;
                vm.IsGoToBeginButtonVisible = false;
                vm.IsGoToDiscussionButtonVisible = false;
                vm.IsGoToPresentationButtonVisible = false;
                vm.mainSource.Clear();
                // Clearing and then replacing mainSource leaves the list bound to the new, empty
                // collection. Refresh is expected to fill it again.
                vm.mainSource = new System.Collections.ObjectModel.ObservableCollection<VisitGroup>();
                ((VisitListVM)BindingContext).SelectedProduct = null;
                ((VisitListVM)BindingContext).ClientBdeDate =
                    AppLevelData.MyActivePlan != null && !string.IsNullOrEmpty(AppLevelData.MyActivePlan.PlanDate) 
                    ? $" { AppLevelData.MyActivePlan.PlanDate} ({Variables.Instance.JourneyRule})"
                     : "No Journey call plan found";
                // An assigned visit is one that is not cancelled and is either not checked out or
                // has the reason "Meeting". A Meeting visit therefore stays here even after
                // check-out. If ClientsCollection is null, the group is built from a null
                // sequence.
                vm.AssignedVisits = new ObservableCollection<VisitGroup>
                {
                   new VisitGroup("Assigned Client Visits".ToUpper(), 
                   db.ClientsCollection?.FindAll()?.Where(e=>
                   ((e.IsCancelled == 0   //Not calceled
                   && (e.IsCheckedOut == 0 || e.BdeReason == "Meeting")) // Pending to check aout either in Pending or Meeting
                   )
                   )
                   .ToList()
                     .Select(x => new VisitGroup(x)))
                };
                // Shows the item count of the single assigned group, for example "(7)" for seven
                // visits.
                vm.PendingSyncClientsCount = $"({vm.AssignedVisits[0].Count})";

                // Unlike the assigned query, this one has no null guard on ClientsCollection. A
                // visit checked out with reason "Meeting" appears both here and in the assigned
                // group.
                vm.VisitsCompleted = new ObservableCollection<VisitGroup>
                {
                    new VisitGroup("Visits completed".ToUpper(),db.ClientsCollection.FindAll().Where(e=>e.IsCheckedOut == 1 )
                    .Select(x => new VisitGroup(x)))
                };
                vm.CompletedCount = $"({vm.VisitsCompleted[0].Count})";


                // Other visits come from the view model's OtherClients, not from the local
                // database.
                vm.OtherVisits = new ObservableCollection<VisitGroup>
                {
                   new VisitGroup("Other client Visits".ToUpper(), vm.OtherClients.Select(x => new VisitGroup(x)))
                };
                vm.mainSource.Clear();

                vm.Refresh();
            }
            // Throws if BindingContext is not a VisitListVM, or if BdeReason is null. Any reason
            // other than "OnDuty" hides the begin button and shows the not-begin button.
            if (((VisitListVM)BindingContext).BdeReason.Equals("OnDuty")) {
                vm.IsGoToBeginButtonVisible = true;

            } else {
                vm.IsGoToBeginButtonVisible = false;
                vm.IsGoToNotBeginButtonVisible = true;
            }
            // GetCurrentLocation is async void, so OnAppearing does not wait for it. The latitude,
            // longitude and AppLevelData.CurrentLocation may still hold older values while the
            // page is in use.
            GetCurrentLocation();
            CheckOutOtherClientVisitCommand();
            // Setting ItemsSource to null first makes the list pick up the new template and
            // re-read mainSource, even when mainSource is the same instance.
            mainList.ItemsSource = null;
            // A different template is used when there is no active plan.
            mainList.ItemTemplate = AppLevelData.MyActivePlan == null ? TemplateSelector.BindTemplateWhenNoPlans : TemplateSelector.BindTemplate;
            mainList.ItemsSource = vm.mainSource;

        }
        private double latitude;
        private double longitude;
        /// <summary>
        /// The last known location is tried first because it is cheap. A fresh Medium-accuracy fix
        /// is requested only when none is cached. Exceptions from Geolocation, such as a denied
        /// permission, are not caught here.
        /// </summary>
        private async void GetCurrentLocation()
        {
            var location = await Geolocation.GetLastKnownLocationAsync();
            if (location != null)
            {
                latitude = location.Latitude;
                longitude = location.Longitude;
                AppLevelData.CurrentLocation = location;
            }
            else
            {
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                var locationa = await Geolocation.GetLocationAsync(request);

                if (locationa != null)
                {
                    latitude = locationa.Latitude;
                    longitude = locationa.Longitude;
                    AppLevelData.CurrentLocation = locationa;
                }
                else
                {
                    // Only the "Ok" choice returns true and opens the settings link. "Cancel" does
                    // nothing, and the location stays unset.
                    var response = await DisplayAlert("Alert", "You need to enable your location services on your phone to continue with check in.", "Ok", "Cancel");

                    if (response)
                    {
                        // "App-prefs:" is an iOS settings URL scheme.
                        await Browser.OpenAsync("App-prefs:root=Location");
                    }
                }
            }
        }

        //Builds the card shown for each visit in the assigned visits list
        private DataTemplate CreateVisitItemTemplate(ListView assignedListView)
        {
            // The factory runs once for each cell, so every card gets its own controls and gesture
            // recognizers.
            return new DataTemplate(() =>
            {
                var mainFram = new MaterialFrame
                {
                    StyleId = "mainFram",
                    HasShadow = false,
                    BorderColor = Color.White,
                    CornerRadius = 10f,
                    Margin = new Thickness(3, 8),
                    Padding = new Thickness(0),
                    HeightRequest = 90,
                    MinimumHeightRequest = 90
                };
                mainFram.SetValue(MaterialFrame.ElevationProperty, 5f);
                // Binds to the cell's own item so the nested grid and its bindings resolve against
                // the visit.
                mainFram.SetBinding(BindingContextProperty, ".");

                var cardGrid = new Grid { ColumnSpacing = 5 };
                cardGrid.SetBinding(BindingContextProperty, ".");
                // The 5-unit first column holds the sync indicator strip. The content takes the
                // remaining width.
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var itemTap = new TapGestureRecognizer();
                // ItemSelectedCommand is resolved on the visit item itself, not on the page view
                // model.
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");
                cardGrid.GestureRecognizers.Add(itemTap);

                var syncIndicator = new BoxView
                {
                    CornerRadius = new CornerRadius(0),
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(syncIndicator, 0);
                syncIndicator.SetBinding(BackgroundColorProperty, "SyncingColor");
                cardGrid.Children.Add(syncIndicator);

                var contentGrid = new Grid
                {
                    Padding = new Thickness(15, 15, 5, 15),
                    ColumnSpacing = 5
                };
                Grid.SetColumn(contentGrid, 1);
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var clientStack = new StackLayout();
                Grid.SetColumn(clientStack, 0);

                var clientNameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Black,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                clientNameLabel.SetBinding(Label.TextProperty, "ClientName");
                clientStack.Children.Add(clientNameLabel);

                // The page resource is preferred and the application resource is the fallback. The
                // cast to Color throws if the key holds any other type, and the application lookup
                // throws if the key is missing.
                var grayTextColor = Resources != null && Resources.TryGetValue("GrayTextColor", out var pageColor)
                    ? pageColor
                    : Application.Current.Resources["GrayTextColor"];
                var clientAddressLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)grayTextColor,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                clientAddressLabel.SetBinding(Label.TextProperty, "ClientAddress");
                clientStack.Children.Add(clientAddressLabel);
                contentGrid.Children.Add(clientStack);

                var cancelStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 10),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(cancelStack, 1);
                cancelStack.SetBinding(IsVisibleProperty, "IsCancelable");

                var cancelTap = new TapGestureRecognizer();
                // The command comes from the list's view model through the source binding, because
                // the cell's context is the visit. The visit itself is passed as the parameter.
                cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CancelClientVisit", source: assignedListView));
                cancelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                cancelStack.GestureRecognizers.Add(cancelTap);

                cancelStack.Children.Add(new Image
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    Source = ImageSource.FromFile("cancelIcon.png"),
                    HeightRequest = 12,
                    WidthRequest = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit
                });
                cancelStack.Children.Add(new Label
                {
                    Margin = new Thickness(0, 5, 5, 5),
                    Text = "Cancel",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
                contentGrid.Children.Add(cancelStack);

                // The cancel stack and all three status labels share column 1. They overlap, so
                // the bound visibility flags must keep at most one of them shown.
                contentGrid.Children.Add(CreateStatusLabel("Cancelled", Color.Gray, "IsCancelledVisible"));
                contentGrid.Children.Add(CreateStatusLabel("Completed", Color.Green, "IsCompletedVisible"));
                contentGrid.Children.Add(CreateStatusLabel("Check out pending", Color.FromHex("#0094DE"), "IsCheckOutPendingVisible"));

                cardGrid.Children.Add(contentGrid);
                mainFram.Content = cardGrid;
                return new ViewCell { View = mainFram };
            });
        }

        /// <summary>
        /// Places the label in column 1 and shows it only while the bound flag at visibilityPath is
        /// true.
        /// </summary>
        private static Label CreateStatusLabel(string text, Color textColor, string visibilityPath)
        {
            var statusLabel = new Label
            {
                Margin = new Thickness(5, 0, 6, 0),
                Text = text,
                MaxLines = 2,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(IsVisibleProperty, visibilityPath);
            return statusLabel;
        }

        #endregion

        #region Overriden Methods

        //Handle back button click
        protected override bool OnBackButtonPressed() => true;

        #endregion
    }
}
