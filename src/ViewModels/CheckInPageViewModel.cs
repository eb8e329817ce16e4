/*
 * Runs the check-in screen for a scheduled visit. It finds the device position and shows it on a
 * map, fills in the check-in date and time, lets the user pick companions, and then submits the
 * check-in. The constructor starts the location lookup and then GetCheckInDetails, which calls
 * SetCheckInData to fill Date, Time and the list of available companions, from the API when online
 * or from local storage when offline. GetLocation and the PlaceId setter both write coordinates
 * into the shared checkInData and replace ViewForMap. OnNextClicked completes checkInData from the
 * bound properties and either posts it to the API or, when offline, updates the cached visit list
 * and queues the check-in locally. The lookups are async void calls that nothing waits on, so they
 * finish in no fixed order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Bindable state and commands for the check-in page. Most property setters raise a change
    /// notification under their own name, and each command getter builds a new Command every time
    /// it is read.
    /// </summary>
    public class CheckInPageViewModel : BindableViewModel
    {
        /// <summary>
        /// The one check-in record this page builds. The location code writes Lat and Lng into it,
        /// OnNextClicked completes and sends it, and it is then attached to the visit that is
        /// passed to the next page.
        /// </summary>
        private CheckInModel checkInData;
        /// <summary>
        /// Height of the selected-companions list, kept at 42 per entry, so three companions give
        /// 126.
        /// </summary>
        private int alongWithUserSelectedListHeight;
        private bool isAlongWithUserSelectedListVisible;
        /// <summary>
        /// Backing field for AlongWithUserSelectedList. It stays null until the first companion is
        /// picked.
        /// </summary>
        public ObservableCollection<AlongWithUserList> alongWithUserSelectedList;

        /// <summary>
        /// The last value the companion picker assigned through AlongwithuserSelected.
        /// </summary>
        private AlongWithUserList _alongwithuserSelected;

        /// <summary>
        /// Holds either a map with a pin or a single message label, depending on how the last
        /// location lookup ended.
        /// </summary>
        private ContentView viewForMap;
        private Position myPosition;
        private DateTime _date;
        private DateTime _minimumDate;
        private DateTime _maxDate;

        private bool _isDateEnable;
        private bool _isTimeEnable;
        private string _address;
        /// <summary>
        /// Backing field for PlaceId. A non-null value triggers a coordinate lookup in the setter.
        /// </summary>
        private string placeId;

        /// <summary>
        /// The second constructor sets exactly one of OntimeCheckIn and LateCheckIn to true. The
        /// parameterless constructor leaves both false.
        /// </summary>
        public bool OntimeCheckIn { get; set; }
        public bool OntimeSync { get; set; }

        public bool LateCheckIn { get; set; }

        public bool LateSync { get; set; }

        /// <summary>
        /// All companions that can be picked, filled by SetCheckInData. While this is null or
        /// empty, the AlongwithuserSelected setter adds nothing to the selection.
        /// </summary>
        public List<AlongWithUserList> AlongWithUserList { get; set; }

        /// <summary>
        /// The visit being checked in. The parameterless constructor leaves it null, and
        /// OnNextClicked and the late branch of SetCheckInData both read it.
        /// </summary>
        public VisitScheduleListModel _visitScheduleListModel { get; set; }

        /// <summary>
        /// Case-insensitive substring filter that sorts its matches alphabetically. For example,
        /// text "an" over Zane, Anna and Bob gives Anna, then Zane.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
            (text, values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();


        /// <summary>
        /// Starts at the time of day when the view model is created, so Time has a value before any
        /// lookup sets it.
        /// </summary>
        private TimeSpan _time = DateTime.Now.TimeOfDay;

        /// <summary>
        /// Creates the check-in and starts the location lookup only. It sets no date range, loads
        /// no check-in details and sets no visit.
        /// </summary>
        public CheckInPageViewModel()
        {
            checkInData = new CheckInModel();
            GetLocation();
        }

        /// <summary>
        /// Builds the page state for one visit. It starts the location lookup, marks the check-in
        /// as on time or late, bounds the date to the visit's route, and then loads the check-in
        /// details.
        /// </summary>
        public CheckInPageViewModel(bool isontimecheckin, VisitScheduleListModel visitScheduleListModel)
        {
            // The check-in is made before the location lookup starts, as that lookup stores the
            // position into it.
            checkInData = new CheckInModel();
            // The lookup is posted to the main thread and not awaited, so the rest of this
            // constructor runs before any position is known.
            Device.BeginInvokeOnMainThread(async () => { GetLocation(); });
            _visitScheduleListModel = visitScheduleListModel;

            // GetCheckInDetails reads OntimeCheckIn later, so this flag must be set before that
            // call.
            if (isontimecheckin)
            {
                OntimeCheckIn = true;
            }
            else
            {
                LateCheckIn = true;
            }

            // The date picker is limited to the visit's route range, and Date starts on the
            // route's first day. A null visit leaves all three at their default values.
            if (visitScheduleListModel != null)
            {
                Date = visitScheduleListModel.RouteFromDate;
                MinimumDate = visitScheduleListModel.RouteFromDate;
                MaxDate = visitScheduleListModel.RouteToDate;
            }

            // Runs last so it sees the flags set above. Because it is async void, the constructor
            // returns while the details are still loading.
            GetCheckInDetails();
        }

        /// <summary>
        /// Opens the suggestion popup in address-search mode and gives it this view model. When
        /// offline, it shows an alert instead.
        /// </summary>
        public ICommand OpenAddressPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(
                            new SuggetionListPopup(this, isAlongWithSearch: false, isAddressSearch: true));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert!!!", " No Internet connection ", "ok");
                    }
                });
            }
        }

        /// <summary>
        /// Shows a loading popup, reads the stored user profile and, if it holds a token, fills the
        /// date, time and companions through SetCheckInData. The popup is then removed.
        /// SetCheckInData is not awaited, so this can happen while its request is still running.
        /// </summary>
        private async void GetCheckInDetails()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                // The first stored profile is used. An empty store gives null, and loading is
                // skipped.
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile")
                    .FirstOrDefault();
                if (user != null && !string.IsNullOrEmpty(user.Token))
                {
                    // Both branches differ only in the flag, which passes OntimeCheckIn straight
                    // through.
                    if (OntimeCheckIn)
                    {
                        SetCheckInData(true, user.Token, user.UserId);
                    }
                    else
                    {
                        SetCheckInData(false, user.Token, user.UserId);
                    }
                }

                // Removes only the top popup, which is the loading popup, and only when a popup is
                // present.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                }
            }
            catch (Exception e)
            {
                // On failure, every popup is removed, so the loading popup does not stay on
                // screen.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }

                Console.Write("ERROR AT CheckInPageViewModel");
                Console.Write("ERROR AT CheckInPageViewModel" + e);
            }
        }

        /// <summary>
        /// Fills Date, Time and AlongWithUserList for the check-in type. When online, an on-time
        /// check-in takes the server's date and time, while a late one takes the route start date
        /// and the current time; the companion list is cached so it can be used offline. When
        /// offline, it uses the current date and time and the cached companions.
        /// </summary>
        private async void SetCheckInData(bool ontimecheckin, string token, long UserId)
        {
            try
            {
                // An on-time check-in locks both pickers to the loaded values. A late check-in
                // lets the user change them.
                IsDateEnable = !ontimecheckin;
                IsTimeEnable = !ontimecheckin;
                if (Settings.Instance.IsInternetAvailable())
                {
                    var result = await APIManager.Instance.GetVisitCheckInDetails(token, false, UserId);
                    // A response with null Data leaves Date, Time and the companion list as they
                    // were.
                    if (result.Data != null)
                    {
                        if (ontimecheckin)
                        {
                            // Only the date part of the server value is kept. The time of day
                            // comes separately from Time.
                            Date = result.Data.Date.Date;
                            Time = result.Data.Time;
                        }
                        else
                        {
                            // The late branch reads _visitScheduleListModel, so it needs the visit
                            // that the second constructor supplies.
                            Date = _visitScheduleListModel.RouteFromDate;
                            Time = DateTime.Now.TimeOfDay;
                        }
                        AlongWithUserList = result.Data.AlongWithUserList;
                        // Each companion is saved under the "AlongWithUserList" key, which is the
                        // key the offline branch below reads back.
                        foreach (var item in AlongWithUserList)
                        {
                            LocalManager<AlongWithUserList>.Instance.SaveData(item, "AlongWithUserList");
                        }
                    }
                }
                else
                {
                    // The offline branch uses today's date for both check-in types and does not
                    // apply the route date used online.
                    Date = DateTime.Now.Date;
                    Time = DateTime.Now.TimeOfDay;
                    AlongWithUserList =
                        LocalManager<AlongWithUserList>.Instance.ReadListOfData("AlongWithUserList");
                }
              
            }
            catch (Exception ex)
            {
                // Failures remove all popups and are only logged. The values already assigned stay
                // in place.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }

                Console.WriteLine("Error  " + ex);
            }
        }

        /// <summary>
        /// First tries a fresh fix at best accuracy with a two-second timeout, then the last known
        /// location. If neither exists, nothing changes. Online, it looks up the address, shows a
        /// map with a pinned position within a 0.3 mile radius, and stores the coordinates in
        /// checkInData. Offline, it sets only MyPosition and shows a message instead of the map.
        /// </summary>
        private async void GetLocation()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best,
                    TimeSpan.FromSeconds(2)));
                // The fresh request can return null when no fix arrives in time. The cached
                // position is then used instead.
                if (location == null)
                    location = await Geolocation.GetLastKnownLocationAsync();
                if (location != null)
                {
                    // MyPosition is set before the internet check, so OnNextClicked has
                    // coordinates to submit even when offline.
                    MyPosition = new Position(location.Latitude, location.Longitude);
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        // The address is awaited first so that the pin below can use it as its
                        // label.
                        Address = await APIManager.Instance.GetAddressByLatLong(location.Latitude, location.Longitude);
                        var map = new Xamarin.Forms.Maps.Map(MapSpan.FromCenterAndRadius(
                            new Position(location.Latitude, location.Longitude), Distance.FromMiles(0.3)))
                        {
                            IsShowingUser = true,
                            HeightRequest = 300,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        };
                        var position = new Position(location.Latitude, location.Longitude);
                        var pin = new Pin
                        {
                            Type = PinType.Place,
                            Position = position,
                            Label = Address,
                        };
                        map.Pins.Add(pin);
                        var stack = new StackLayout { Spacing = 0, Margin = 5 };
                        stack.Children.Add(map);
                        ViewForMap = new ContentView { Content = stack };
                        // Coordinates reach checkInData only on the online path. OnNextClicked
                        // later overwrites them from MyPosition anyway.
                        checkInData.Lat = (decimal?)location.Latitude;
                        checkInData.Lng = (decimal?)location.Longitude;
                    }
                    else
                    {
                        // Offline, a single centred label replaces the map view.
                        var lable = new Label
                        {
                            Text = "No internet connection",
                            TextColor = Color.Maroon,
                            MaxLines = 1,
                            FontSize = 16,
                            FontAttributes = FontAttributes.None,
                            HorizontalTextAlignment = TextAlignment.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            VerticalTextAlignment = TextAlignment.Center
                        };
                        var stack = new StackLayout { Spacing = 0, Margin = 5 };
                        stack.Children.Add(lable);
                        ViewForMap = new ContentView();
                        ViewForMap.Content = stack;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the location or address calls replaces the map with a message
                // label and clears the popups. It is then logged.
                var lable = new Label
                {
                    Text = "No internet access",
                    TextColor = Color.Maroon,
                    MaxLines = 1,
                    FontSize = 16,
                    FontAttributes = FontAttributes.None,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center
                };
                var stack = new StackLayout { Spacing = 0, Margin = 5 };
                stack.Children.Add(lable);
                ViewForMap = new ContentView();
                ViewForMap.Content = stack;
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }

                Console.Write("ERROR AT VisitDetailViewModel");
                Console.Write("ERROR AT VisitDetailViewModel" + e);
            }
        }

        /// <summary>
        /// Runs GetLocation again without awaiting it. The command finishes at once, and the map
        /// and position update when the lookup completes.
        /// </summary>
        public ICommand GetCurrentLocationCommand
        {
            get
            {
                return new Command(async s => { GetLocation(); });
            }
        }

        /// <summary>
        /// Bound by the view to size the selected-companions list. The code that changes the
        /// selection keeps it at 42 per entry.
        /// </summary>
        public int AlongWithUserSelectedListHeight
        {
            get
            {
                return alongWithUserSelectedListHeight;
            }
            set
            {
                alongWithUserSelectedListHeight = value;
                OnPropertyChanged("AlongWithUserSelectedListHeight");
            }
        }

        /// <summary>
        /// Shows the selected-companions list. It is set true when a companion is added and false
        /// when the last one is removed.
        /// </summary>
        public bool IsAlongWithUserSelectedListVisible
        {
            get
            {
                return isAlongWithUserSelectedListVisible;
            }
            set
            {
                isAlongWithUserSelectedListVisible = value;
                OnPropertyChanged("IsAlongWithUserSelectedListVisible");
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a notification. Adding or removing items relies on
        /// the collection's own change events.
        /// </summary>
        public ObservableCollection<AlongWithUserList> AlongWithUserSelectedList
        {
            get
            {
                return alongWithUserSelectedList;
            }
            set
            {
                alongWithUserSelectedList = value;
                OnPropertyChanged("AlongWithUserSelectedList");
            }
        }

        /// <summary>
        /// Recomputes IsValid from the current Errors, then raises the errors-changed event. When
        /// no name is given, the property name defaults to the calling member's name.
        /// </summary>
        public override void ValidateProperty([System.Runtime.CompilerServices.CallerMemberNameAttribute] string propertyName = null)
        {
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }

        /// <summary>
        /// Opens the same suggestion popup in companion-search mode. When offline, it shows an
        /// alert instead.
        /// </summary>
        public ICommand OpenAlongWithPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(
                            new SuggetionListPopup(this, isAlongWithSearch: true, isAddressSearch: false));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert!!!", " No Internet connection ", "ok");
                    }
                });
            }
        }

        /// <summary>
        /// Receives a companion chosen in the picker and adds it to the selected list unless one
        /// with the same Value is already there. A duplicate triggers an alert. Nothing is added
        /// while the available list is null or empty, but the value is still stored and announced.
        /// </summary>
        public AlongWithUserList AlongwithuserSelected
        {
            get
            {
               
                return _alongwithuserSelected;
            }
            set
            {
                if (value != null)
                {
                    if (AlongWithUserList != null && AlongWithUserList.Count > 0)
                    {
                        if (AlongWithUserSelectedList != null && AlongWithUserSelectedList.Count > 0)
                        {
                            // Duplicates are detected by Value, so two different objects with
                            // equal Value count as the same companion.
                            if (AlongWithUserSelectedList.Where(s => s.Value == value.Value).FirstOrDefault() == null)
                            {
                                AlongWithUserSelectedList.Add(value);
                                // The height follows the count. For example, adding a second
                                // companion gives 2 × 42 = 84.
                                AlongWithUserSelectedListHeight = AlongWithUserSelectedList.Count * 42;
                                IsAlongWithUserSelectedListVisible = true;
                            }
                            else
                            {
                                // The alert is posted to the main thread after a 100 ms delay. The
                                // setter carries on and stores the value without waiting for it.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await Task.Delay(100);
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Member already added",
                                        "ok");
                                });
                            }
                        }
                        else
                        {
                            if (value != null)
                            {
                                // The first pick creates the collection through the property, so
                                // bindings are told about the new instance.
                                AlongWithUserSelectedList = new ObservableCollection<AlongWithUserList>();
                                AlongWithUserSelectedList.Add(value);
                                AlongWithUserSelectedListHeight = AlongWithUserSelectedList.Count * 42;
                                IsAlongWithUserSelectedListVisible = true;
                            }
                            else
                            {
                                AlongWithUserSelectedListHeight = 0;
                                IsAlongWithUserSelectedListVisible = false;
                            }
                        }
                    }
                }

                // Runs for every assignment, including duplicates and ignored picks, so the last
                // choice is always what the getter returns.
                _alongwithuserSelected = value;
                OnPropertyChanged("AlongwithuserSelected");
            }
        }

        /// <summary>
        /// The page shows whatever view was set last. Both GetLocation and the PlaceId lookup
        /// replace it.
        /// </summary>
        public ContentView ViewForMap
        {
            get
            {
                return viewForMap;
            }

            set
            {
                viewForMap = value;
                OnPropertyChanged("ViewForMap");
            }
        }

        /// <summary>
        /// OnNextClicked reads the check-in coordinates from this property.
        /// </summary>
        public Position MyPosition
        {
            get
            {
                return myPosition;
            }

            set
            {
                myPosition = value;
                OnPropertyChanged("MyPosition");
            }
        }

        /// <summary>
        /// OnNextClicked adds Time to this value to form the check-in timestamp.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return _date;
            }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }

        /// <summary>
        /// Lower bound for the date picker, set from the route's start date.
        /// </summary>
        public DateTime MinimumDate
        {
            get
            {
                return _minimumDate;
            }
            set
            {
                _minimumDate = value;
                OnPropertyChanged("MinimumDate");
            }
        }

        /// <summary>
        /// Upper bound for the date picker, set from the route's end date.
        /// </summary>
        public DateTime MaxDate
        {
            get
            {
                return _maxDate;
            }
            set
            {
                _maxDate = value;
                OnPropertyChanged("MaxDate");
            }
        }
        /// <summary>
        /// The time-of-day part of the check-in, stored both on its own and added to Date.
        /// </summary>
        public TimeSpan Time
        {
            get
            {
                return _time;
            }
            set
            {
                _time = value;
                OnPropertyChanged("Time");
            }
        }

        /// <summary>
        /// SetCheckInData sets this false for on-time check-ins and true for late ones.
        /// </summary>
        public bool IsDateEnable
        {
            get
            {
                return _isDateEnable;
            }
            set
            {
                _isDateEnable = value;
                OnPropertyChanged("IsDateEnable");
            }
        }

        /// <summary>
        /// Follows the same rule as IsDateEnable.
        /// </summary>
        public bool IsTimeEnable
        {
            get
            {
                return _isTimeEnable;
            }
            set
            {
                _isTimeEnable = value;
                OnPropertyChanged("IsTimeEnable");
            }
        }

        /// <summary>
        /// Filled from the location lookup and used as the pin text on both maps.
        /// </summary>
        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
                OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// A non-null value starts the coordinate lookup, which is not awaited, so PlaceId is
        /// announced before the map changes. Null only clears the field.
        /// </summary>
        public string PlaceId
        {
            get
            {
                return placeId;
            }
            set
            {
                placeId = value;
                if (value != null)
                {
                    GoogleLatLongAddresses(value);
                }
                OnPropertyChanged("PlaceId");
            }
        }

        /// <summary>
        /// Looks up the place, then takes the first result's coordinates into checkInData and
        /// MyPosition and shows a map with a pin there. A null or empty result leaves everything
        /// unchanged.
        /// </summary>
        private async void GoogleLatLongAddresses(string value)
        {
            var result = await APIManager.Instance.GoogleLatLongAddresses(value);
            if (result != null)
            {
                if (result.Count > 0)
                {
                    // When several matches come back, only the first is used.
                    checkInData.Lat = (decimal?)result[0].geometry.location.lat;
                    checkInData.Lng = (decimal?)result[0].geometry.location.lng;
                   
                    MyPosition = new Position(result[0].geometry.location.lat, result[0].geometry.location.lng);
                    // The map is centred using the coordinates just stored, converted back from
                    // decimal to double.
                    var map = new Xamarin.Forms.Maps.Map(MapSpan.FromCenterAndRadius(
                        new Position((double)checkInData.Lat, (double)checkInData.Lng), Distance.FromMiles(0.3)))
                    {
                        IsShowingUser = true,
                        HeightRequest = 300,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand
                    };
                    var position = new Position((double)checkInData.Lat, (double)checkInData.Lng);
                    var pin = new Pin
                    {
                        Type = PinType.Place,
                        Position = position,
                        Label = "Demo",
                        Address = Address
                    };
                    // The pin's label is fixed, while its address comes from the current Address.
                    map.Pins.Add(pin);
                    var stack = new StackLayout { Spacing = 0 };
                    stack.Children.Add(map);
                    ViewForMap = new ContentView { Content = stack };
                }
            }
        }

        /// <summary>
        /// Removes the tapped companion from the selection and recomputes the height, then hides
        /// the list once it is empty. A tap when nothing is selected does nothing.
        /// </summary>
        public ICommand ONuserTapped
        {
            get
            {
                return new Command((s) =>
                {
                    // A parameter that is not a companion becomes null, and the Contains check
                    // below then fails, so nothing is removed.
                    var user = s as AlongWithUserList;
                    if (AlongWithUserSelectedList != null && AlongWithUserSelectedList.Count > 0)
                    {
                        // This uses the collection's Contains equality, which differs from the
                        // Value comparison used when adding.
                        if (AlongWithUserSelectedList.Contains(user))
                        {
                            AlongWithUserSelectedList.Remove(user);
                            AlongWithUserSelectedListHeight = AlongWithUserSelectedList.Count * 42;
                            IsAlongWithUserSelectedListVisible = true;
                        }

                        // Hides the list and sets its height to zero once the last companion is
                        // removed.
                        if (AlongWithUserSelectedList == null || AlongWithUserSelectedList.Count == 0)
                        {
                            AlongWithUserSelectedListHeight = 0;
                            IsAlongWithUserSelectedListVisible = false;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Completes checkInData from the page and submits it. Online, it posts the check-in and
        /// opens VisitDetailPage on success. Offline, it marks the visit as pending check-out in
        /// the cached visit list, queues the check-in for later sync, and opens the same page. A
        /// loading popup covers the whole flow.
        /// </summary>
        public ICommand OnNextClicked
        {
            get
            {
                return new Command(async s =>
                {
                    try
                    {
                        // Existing popups are cleared first, so the pop at the end removes only
                        // this loading popup.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        List<UserModel> userModel =
                            LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        // Records whether the check-in was made while online.
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            checkInData.IsSynchOnTime = true;
                        }
                        else
                        {
                            checkInData.IsSynchOnTime = false;
                        }
                        checkInData.Id = _visitScheduleListModel.VisitId;
                        checkInData.IsCheckInOnTime = OntimeCheckIn;
                        // The date part plus the time of day. For example, a Date at midnight plus
                        // a Time of 09:30 gives that day at 09:30.
                        checkInData.Date = Date+Time;
                        checkInData.Time = Time;
                        // The first stored profile supplies the user who modified the record.
                        checkInData.ModifiedBy = userModel[0].UserId;
                        if (AlongWithUserSelectedList != null)
                        {
                            // ToList copies the selection, so later changes on the page do not
                            // alter the submitted list.
                            checkInData.AlongWithUserList = AlongWithUserSelectedList.ToList();
                        }
                        else
                        {
                            checkInData.AlongWithUserList = null;
                        }

                        // The coordinates come from MyPosition through a string round trip and
                        // replace any values the lookups stored.
                        checkInData.Lat = decimal.Parse(MyPosition.Latitude.ToString());
                        checkInData.Lng = decimal.Parse(MyPosition.Longitude.ToString());
                        // A single check-in is wrapped in the list shape used both by the API and
                        // by the local sync queues.
                        ListCheckInModel listCheckInModel = new ListCheckInModel
                        {
                            ListOfCheckInModel = new List<CheckInModel> { checkInData },
                            IsStartRoute = false
                        };

                        // These checks come after userModel[0] has already been read above.
                        if (userModel != null)
                        {
                            if (userModel.Count != 0)
                            {
                                if (Settings.Instance.IsInternetAvailable())
                                {
                                    var result = await APIManager.Instance.VisitCheckIn(userModel[0].Token, listCheckInModel);
                                    // Success needs a non-null result whose status code equals
                                    // StatusCode.Success. Anything else shows an error alert and
                                    // stays on this page.
                                    if (result != null && result.StatusCode == (int)StatusCode.Success)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Alert",
                                            "Checked in successfully", "OK");
                                        // Closes the flyout menu, turns off its swipe gesture,
                                        // attaches the check-in to the visit and pushes the detail
                                        // page onto the Detail navigation stack.
                                        MasterDetailPage mainPage =
                                            Application.Current.MainPage as MasterDetailPage;
                                        NavigationPage navigationPage = mainPage.Detail as NavigationPage;
                                        mainPage.IsPresented = false;
                                        mainPage.IsGestureEnabled = false;
                                        _visitScheduleListModel.CheckInData = checkInData;
                                        await navigationPage.PushAsync(new VisitDetailPage(_visitScheduleListModel, MyVisitStatus.CheckIn));
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Error",
                                            "CheckIn faild", "OK");
                                    }
                                }
                                else
                                {
                                    // A visit whose Id is 0 takes its MTPDetailsId when it has
                                    // one, so the cached-list search below can match it by Id.
                                    if (_visitScheduleListModel.Id == 0)
                                    {
                                        if (_visitScheduleListModel.MTPDetailsId == null)
                                        {
                                            _visitScheduleListModel.Id = 0;
                                        }
                                        else
                                        {
                                            _visitScheduleListModel.Id = _visitScheduleListModel.MTPDetailsId.Value;
                                        }
                                    }

                                    List<MyVisitOfflineDataModel> myvisitlist =
                                        LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants
                                            .MY_VISITLIST);
                                    // Only the first cached entry is searched. A visit that is not
                                    // found is neither updated nor queued, but the cache is still
                                    // saved and the success path still runs.
                                    var visit = myvisitlist[0].MyVisitsList.Where(v =>
                                        v.Id == _visitScheduleListModel.Id).FirstOrDefault();
                                    if (visit != null)
                                    {
                                        // Assigned, follow-up and non-added visits are updated in
                                        // the assigned or follow-up lists and queued under
                                        // "CheckInDataSync". All others go through the unassigned
                                        // list and the add-visit queue.
                                        if (_visitScheduleListModel.VisiteTypeId == VisitTypeStatus.Assigned ||
                                            _visitScheduleListModel.VisiteTypeId == VisitTypeStatus.FollowUp ||
                                            _visitScheduleListModel.IsAddedVisit == false)
                                        {
                                            var assigned = visit.VisitsList.AssignedVisits.Where(a =>
                                                a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();
                                            var followup = visit.VisitsList.FollowUpVisits.Where(a =>
                                                a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();
                                            // The assigned list is checked first. A visit marked
                                            // pending check-out can no longer be cancelled and has
                                            // its route marked not completed.
                                            if (assigned != null)
                                            {
                                                assigned.StatusId = MyVisitStatus.PendingForCheckOut;
                                                assigned.IsCancelable = false;
                                                assigned.IsRouteCompleted = false;
                                            }
                                            else if (followup != null)
                                            {
                                                followup.StatusId = MyVisitStatus.PendingForCheckOut;
                                                followup.IsCancelable = false;
                                                followup.IsRouteCompleted = false;
                                            }

                                            List<ListCheckInModel> listCheckInData = LocalManager<ListCheckInModel>
                                                .Instance
                                                .ReadListOfData("CheckInDataSync");

                                            // Each queued item gets the last item's bsonId plus
                                            // one, starting at 1. For example, a queue whose last
                                            // item has bsonId 4 gives this item 5.
                                            if (listCheckInData.Count != 0)
                                            {
                                                listCheckInModel.bsonId = listCheckInData.LastOrDefault().bsonId + 1;
                                            }
                                            else
                                            {
                                                listCheckInModel.bsonId = 1;
                                            }
                                            // Checkin data to save in local
                                            LocalManager<ListCheckInModel>.Instance.SaveData(listCheckInModel,
                                                "CheckInDataSync");
                                        }
                                        else
                                        {
                                            var unAssigned = visit.VisitsList.UnAssignedVisits.Where(a =>
                                                a.VisitId == _visitScheduleListModel.VisitId).FirstOrDefault();
                                            if (unAssigned != null)
                                            {
                                                unAssigned.StatusId = MyVisitStatus.PendingForCheckOut;
                                                unAssigned.IsCancelable = false;
                                                unAssigned.IsRouteCompleted = false;
                                            }

                                            List<ListCheckInModel> listCheckInDataForAddVisits = LocalManager<ListCheckInModel>
                                                .Instance
                                                .ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC);

                                            // The add-visit queue numbers its items on its own,
                                            // with the same rule as the other queue.
                                            if (listCheckInDataForAddVisits.Count != 0)
                                            {
                                                listCheckInModel.bsonId = listCheckInDataForAddVisits.LastOrDefault().bsonId + 1;
                                            }
                                            else
                                            {
                                                listCheckInModel.bsonId = 1;
                                            }
                                            // Checkin data to save in local
                                            LocalManager<ListCheckInModel>.Instance.SaveData(listCheckInModel, Constants.CHECK_IN_ADDVISIT_DATA_SYC);
                                        }
                                    }

                                    // The whole first cached entry is mapped to its local model
                                    // and saved back under the same key, so the status changes
                                    // above persist offline.
                                    var localModel = AutoMapper.Mapper.Map<MyVisitOfflineDataModel, LocalModel.LocalMyVisitOfflineDataModel>(myvisitlist[0]);
                                    LocalManager<LocalModel.LocalMyVisitOfflineDataModel>.Instance.SaveData(localModel, Constants.MY_VISITLIST);
                                    await Application.Current.MainPage.DisplayAlert("Alert",
                                        "Checked in successfully", "OK");
                                    // Finishes with the same navigation as the online success
                                    // path.
                                    MasterDetailPage mainPage = Application.Current.MainPage as MasterDetailPage;
                                    NavigationPage navigationPage = mainPage.Detail as NavigationPage;
                                    mainPage.IsPresented = false;
                                    mainPage.IsGestureEnabled = false;
                                    _visitScheduleListModel.CheckInData = checkInData;
                                    await navigationPage.PushAsync(new VisitDetailPage(_visitScheduleListModel, MyVisitStatus.CheckIn));
                                }
                            }
                        }

                        // Removes the loading popup. When no stored profile exists, control
                        // reaches here without submitting or navigating.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure removes every popup and is only logged, so the user sees no
                        // message.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }

                        Console.WriteLine("ERROR IN CHECK API " + ex);
                    }
                });
            }
        }
    }
}
