/*
 * Drives one planned route's visit screen and the popups it opens, all sharing one instance. The
 * route constructor loads the visits, and SetVisits sorts them into four lists and derives the
 * trip buttons. Each action (start trip, check out, add visit, cancel visit) ends by reloading
 * through GetVisitsList or by leaving the page. Each action reads connectivity once: online it
 * calls the API; offline it queues an entry numbered by NextQueueId, edits the route inside the
 * stored visit list and saves that list back. The second constructor serves only the check-in
 * popup and leaves _route unset, which the route members need.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Backs a route's visit tab (ListOfVistsPage) with its add-visit and cancel-visit popups, and
    /// the check-in popup of one visit. Online it calls the visit APIs; offline it reads and
    /// updates the route in the stored visit list (Constants.MY_VISITLIST) and queues the change
    /// for App.SyncOfflineData.
    /// </summary>
    public class VisitScheduleViewModel : BaseViewModel
    {
        /// <summary>
        /// One visit card is 90 high plus its 8-unit top and bottom margins; the lists sit in a
        /// ScrollView, so each gets its height from its row count.
        /// </summary>
        const double VisitRowHeight = 106;
        /// <summary>
        /// Height of a list's header, and so the height of an empty list. With three visits a list
        /// is 30 + 3 × 106 = 348 units high.
        /// </summary>
        const double ListHeaderHeight = 30;
        /// <summary>
        /// Shown in place of a client name while no client is picked; the ClientSelectedModel
        /// setter falls back to it on null.
        /// </summary>
        const string SelectClientText = "Select client";

        /// <summary>
        /// The planned route shown, set only by the route constructor. Its Id keys the API calls,
        /// the queue entries and the stored-route lookups, and StartTripCommand sets its
        /// IsRouteStarted.
        /// </summary>
        MyVisitsListModel _route;
        /// <summary>
        /// The visit of the check-in instance, passed on to CheckInPage.
        /// </summary>
        VisitScheduleListModel _visit;
        /// <summary>
        /// The visit tapped for cancellation. It is kept for SubmitCancellationReason, which runs
        /// later from the popup with no parameter.
        /// </summary>
        VisitScheduleListModel _visitToCancel;

        string _routeName;
        string _startTripText;
        bool _isStartTripEnable;
        /// <summary>
        /// Visible until SetVisits hides it for a completed route.
        /// </summary>
        bool _isStartTripVisible = true;
        bool _isAddVisitEnable;
        bool _isListEnable;
        string _buttonText;
        bool _isRefreshing;
        bool _isPopupOpen;
        ObservableCollection<VisitScheduleListModel> _assignedVisits;
        ObservableCollection<VisitScheduleListModel> _unAssignedVisits;
        ObservableCollection<VisitScheduleListModel> _followUpVisits;
        ObservableCollection<VisitScheduleListModel> _cancelledVisits;
        /// <summary>
        /// Each list starts at header height, so only the headers show until the first load.
        /// </summary>
        double _assignedListViewHeight = ListHeaderHeight;
        double _unassignedListViewHeight = ListHeaderHeight;
        double _followupListViewHeight = ListHeaderHeight;
        double _cancelledListviewHeight = ListHeaderHeight;

        string _addVisitDate;
        string _clientRadioButtonImg;
        string _technicalRadioButtonImg;
        /// <summary>
        /// Client mode is on at start, but the radio images stay unset until one of the select
        /// commands runs.
        /// </summary>
        bool _isComboBox = true;
        bool _isEntry;
        string _clientNameText = SelectClientText;
        string _technicalClientName;
        List<ClientListModel> _clientsList;
        ClientListModel _clientSelectedModel;

        ObservableCollection<DropDownListModel> _cancellationReasonsList;
        DropDownListModel _selectedCancellationReason;
        string _warningMessage;
        /// <summary>
        /// Warning text from LoadCancellationReasons. It becomes WarningMessage when submit is
        /// pressed without a reason.
        /// </summary>
        string _cancellationWarningMessage;

        string _clientName;
        string _clientAddress;
        string _checkInDate;

        /// <summary>
        /// For a route's visit tab: loads the route's visits at once.
        /// </summary>
        public VisitScheduleViewModel(MyVisitsListModel route)
        {
            // The model is held by reference, so setting its IsRouteStarted after a started trip
            // also changes the object the caller passed in.
            _route = route;
            RouteName = route.RouteName;
            // Texts shown until the load finishes; SetVisits replaces both.
            StartTripText = "START TRIP";
            ButtonText = "CHECK OUT FOR THE DAY";
            // Not awaited, so the load runs on after the constructor returns and catches its own
            // exceptions.
            GetVisitsList();
        }

        /// <summary>
        /// For VisitCheckInPopup: shows the visit and opens its check-in page. callingFrom names
        /// the caller ("CheckIn").
        /// </summary>
        public VisitScheduleViewModel(VisitScheduleListModel visit, string callingFrom)
        {
            // This instance has no route: _route stays null, so the route-visit members cannot be
            // used on it.
            _visit = visit;
            ClientName = visit.ClientName;
            ClientAddress = visit.ClientAddress;
            // The popup shows today's date as day, short month name and year. The page opened
            // later gets only the visit and the on-time flag.
            CheckInDate = DateTime.Now.ToString("dd MMM yyyy");
        }

        #region Route visits

        public string RouteName
        {
            get { return _routeName; }
            set
            {
                _routeName = value;
                OnPropertyChanged("RouteName");
            }
        }

        public string StartTripText
        {
            get { return _startTripText; }
            set
            {
                _startTripText = value;
                OnPropertyChanged("StartTripText");
            }
        }

        public bool IsStartTripEnable
        {
            get { return _isStartTripEnable; }
            set
            {
                _isStartTripEnable = value;
                OnPropertyChanged("IsStartTripEnable");
            }
        }

        public bool IsStartTripVisible
        {
            get { return _isStartTripVisible; }
            set
            {
                _isStartTripVisible = value;
                OnPropertyChanged("IsStartTripVisible");
            }
        }

        public bool IsAddVisitEnable
        {
            get { return _isAddVisitEnable; }
            set
            {
                _isAddVisitEnable = value;
                OnPropertyChanged("IsAddVisitEnable");
            }
        }

        public bool IsListEnable
        {
            get { return _isListEnable; }
            set
            {
                _isListEnable = value;
                OnPropertyChanged("IsListEnable");
            }
        }

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged("ButtonText");
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        /// <summary>
        /// True while an add-visit or cancel-visit popup of this page is open; ListOfVistsPage
        /// reads it for its back-press count.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return _isPopupOpen; }
            set
            {
                _isPopupOpen = value;
                OnPropertyChanged("IsPopupOpen");
            }
        }

        public ObservableCollection<VisitScheduleListModel> AssignedVisits
        {
            get { return _assignedVisits; }
            set
            {
                _assignedVisits = value;
                OnPropertyChanged("AssignedVisits");
            }
        }

        public ObservableCollection<VisitScheduleListModel> UnAssignedVisits
        {
            get { return _unAssignedVisits; }
            set
            {
                _unAssignedVisits = value;
                OnPropertyChanged("UnAssignedVisits");
            }
        }

        public ObservableCollection<VisitScheduleListModel> FollowUpVisits
        {
            get { return _followUpVisits; }
            set
            {
                _followUpVisits = value;
                OnPropertyChanged("FollowUpVisits");
            }
        }

        public ObservableCollection<VisitScheduleListModel> CancelledVisits
        {
            get { return _cancelledVisits; }
            set
            {
                _cancelledVisits = value;
                OnPropertyChanged("CancelledVisits");
            }
        }

        public double AssignedListViewHeight
        {
            get { return _assignedListViewHeight; }
            set
            {
                _assignedListViewHeight = value;
                OnPropertyChanged("AssignedListViewHeight");
            }
        }

        public double UnassignedListViewHeight
        {
            get { return _unassignedListViewHeight; }
            set
            {
                _unassignedListViewHeight = value;
                OnPropertyChanged("UnassignedListViewHeight");
            }
        }

        public double FollowupListViewHeight
        {
            get { return _followupListViewHeight; }
            set
            {
                _followupListViewHeight = value;
                OnPropertyChanged("FollowupListViewHeight");
            }
        }

        public double CancelledListviewHeight
        {
            get { return _cancelledListviewHeight; }
            set
            {
                _cancelledListviewHeight = value;
                OnPropertyChanged("CancelledListviewHeight");
            }
        }

        /// <summary>
        /// Loads the route's visits: online from GetVisitsByRouteId, offline from the route's copy
        /// in the stored visit list. A failed call keeps the lists shown.
        /// </summary>
        public async Task GetVisitsList()
        {
            try
            {
                // The loading popup goes up first. Every path closes it again: one pop on
                // completion, or all popups on an exception.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // Without a stored user or token nothing loads and the lists keep their contents.
                if (user != null && user.Count != 0 && !string.IsNullOrEmpty(user[0].Token))
                {
                    VisitScheduleListModel visitsData = null;
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var result = await APIManager.Instance.GetVisitsByRouteId(user[0].Token, _route.Id);
                        // Only a result whose StatusCode is Success is used. Any other status, or
                        // a null result, leaves the lists as they are.
                        if (result != null && result.StatusCode == (int)StatusCode.Success)
                        {
                            visitsData = result.Data;
                        }
                    }
                    else
                    {
                        LocalMyVisitOfflineDataModel offlineData;
                        // Only the route is needed here; the stored list read with it is not saved
                        // back.
                        var storedRoute = ReadStoredRoute(out offlineData);
                        if (storedRoute != null)
                        {
                            visitsData = storedRoute.VisitsList;
                        }
                    }
                    // A missing route or visit data keeps the current lists and buttons unchanged.
                    if (visitsData != null)
                    {
                        SetVisits(visitsData);
                    }
                }
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at visit list " + ex);
            }
        }

        /// <summary>
        /// Fills the four lists and their heights, and sets the trip buttons from the route's
        /// state.
        /// </summary>
        void SetVisits(VisitScheduleListModel visitsData)
        {
            // PrepareVisits turns a missing category into an empty list, so every count below is
            // defined.
            AssignedVisits = new ObservableCollection<VisitScheduleListModel>(PrepareVisits(visitsData.AssignedVisits));
            UnAssignedVisits = new ObservableCollection<VisitScheduleListModel>(PrepareVisits(visitsData.UnAssignedVisits));
            FollowUpVisits = new ObservableCollection<VisitScheduleListModel>(PrepareVisits(visitsData.FollowUpVisits));
            CancelledVisits = new ObservableCollection<VisitScheduleListModel>(PrepareVisits(visitsData.CancelVisits));
            // An empty list stays at 30 units, and two visits give 30 + 2 × 106 = 242.
            AssignedListViewHeight = ListHeaderHeight + AssignedVisits.Count * VisitRowHeight;
            UnassignedListViewHeight = ListHeaderHeight + UnAssignedVisits.Count * VisitRowHeight;
            FollowupListViewHeight = ListHeaderHeight + FollowUpVisits.Count * VisitRowHeight;
            CancelledListviewHeight = ListHeaderHeight + CancelledVisits.Count * VisitRowHeight;

            // The trip counts as started once the route has a trip check-in. Visits can be
            // opened, added and cancelled only on a started trip that is not completed.
            bool isTripStarted = visitsData.RouteCheckInDateTime != null || _route.IsRouteStarted == true;
            // Comes from the loaded data alone. Unlike the started state, nothing held in memory
            // can set it.
            bool isRouteCompleted = visitsData.IsRouteCompleted;
            // Both bounds are inclusive and compared by date only. For a route from the 10th to
            // the 12th, the trip can be started on the 10th, 11th or 12th at any time of day.
            bool isInSlot = DateTime.Today >= _route.FromDate.Date && DateTime.Today <= _route.ToDate.Date;
            StartTripText = isTripStarted ? "TRIP STARTED" : "START TRIP";
            // A completed route hides the start button instead of only disabling it.
            IsStartTripVisible = !isRouteCompleted;
            // The start button needs all four conditions: not yet started, not completed, today
            // within the route's dates, and the loaded IsAllowedToStartRoute.
            IsStartTripEnable = !isTripStarted && !isRouteCompleted && isInSlot && visitsData.IsAllowedToStartRoute;
            IsListEnable = isTripStarted && !isRouteCompleted;
            IsAddVisitEnable = isTripStarted && !isRouteCompleted;
            // Before the route's last day the check-out closes the day; on the last day, the trip.
            ButtonText = DateTime.Today < _route.ToDate.Date ? "CHECK OUT FOR THE DAY" : "END TRIP";
        }

        /// <summary>
        /// CheckInPage bounds its dates by the visit's route dates, and the offline check-in and
        /// check-out find the route in the stored list by the visit's Id, so both are filled from
        /// the route where the server left them empty.
        /// </summary>
        List<VisitScheduleListModel> PrepareVisits(IEnumerable<VisitScheduleListModel> visits)
        {
            // A missing category gives an empty list. Otherwise the items are copied into a new
            // list, but the visit objects themselves are changed in place below.
            var list = visits == null ? new List<VisitScheduleListModel>() : visits.ToList();
            foreach (var visit in list)
            {
                // An unset RouteFromDate is taken to mean both route dates are missing, so both
                // are copied from the route. A visit with its own RouteFromDate keeps its
                // RouteToDate as well.
                if (visit.RouteFromDate == default(DateTime))
                {
                    visit.RouteFromDate = _route.FromDate;
                    visit.RouteToDate = _route.ToDate;
                }
                // A visit with Id 0 is given the planned route's Id.
                if (visit.Id == 0)
                {
                    visit.Id = _route.Id;
                }
            }
            return list;
        }

        /// <summary>
        /// Reads the stored visit list and returns its copy of this route, or null.
        /// </summary>
        MyVisitsListModel ReadStoredRoute(out LocalMyVisitOfflineDataModel offlineData)
        {
            // Reads the list fresh on each call. Callers edit the returned route and then save
            // offlineData, not the route, under Constants.MY_VISITLIST, which is why the list is
            // handed out with it.
            offlineData = VisitsHelper.ReadStoredVisitList();
            return VisitsHelper.FindStoredRoute(offlineData, _route.Id);
        }

        /// <summary>
        /// The bsonId of a new entry of an offline queue: the last stored entry's id (read by
        /// idOf) plus one, or 1 when the queue is empty.
        /// </summary>
        static long NextQueueId<T>(string queueName, Func<T, long> idOf)
        {
            var queue = LocalManager<T>.Instance.ReadListOfData(queueName);
            // Uses the last entry in the queue's stored order. If that entry's id is 4 the new one
            // is 5, and an empty queue starts at 1.
            return queue.Count == 0 ? 1 : idOf(queue.LastOrDefault()) + 1;
        }

        /// <summary>
        /// Ends adding or cancelling a visit: when it was done, closes the popups and reloads the
        /// visits; else closes the loading popup and shows errorText.
        /// </summary>
        async Task EndVisitChange(bool isDone, string errorText)
        {
            if (isDone)
            {
                // Popups close before the reload, so the reload's own loading popup is the only
                // popup and its single pop leaves none open.
                await CloseAllPopups();
                await GetVisitsList();
            }
            else
            {
                // Only the loading popup is popped, so the add or cancel popup stays open with its
                // input for another try.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                await Application.Current.MainPage.DisplayAlert("Error", errorText, "OK");
            }
        }

        /// <summary>
        /// Closes the add-visit or cancel-visit popup with any popup above it.
        /// </summary>
        async Task CloseAllPopups()
        {
            // Cleared first, so the page's back-press handling no longer counts a popup.
            IsPopupOpen = false;
            if (Settings.Instance.IsPopupStackContains())
            {
                await Application.Current.MainPage.Navigation.PopAllPopupAsync();
            }
        }

        /// <summary>
        /// Returns the phone's position, or null when there is none.
        /// </summary>
        async Task<Xamarin.Essentials.Location> GetCurrentLocation()
        {
            try
            {
                // The last known position is used when there is one, which avoids a new fix. Only
                // without it is a medium-accuracy fix requested.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));
                }
                return location;
            }
            catch (Exception ex)
            {
                // Any failure, such as a denied location permission, returns null. The callers
                // then go on without coordinates instead of stopping.
                Console.WriteLine("Error at location " + ex);
                return null;
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    // Awaited, so the spinner stays on until the lists are rebuilt.
                    await GetVisitsList();
                    IsRefreshing = false;
                });
            }
        }

        public ICommand OnVisitScheduleInformation_Tapped
        {
            get
            {
                return new Command(async () =>
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new VisitScheduleInformationPopup());
                });
            }
        }

        /// <summary>
        /// Starts the trip with a route check-in (IsStartRoute). Offline the check-in is queued in
        /// "StartTripSync" and the stored route is marked as started.
        /// </summary>
        public ICommand StartTripCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        // Without a stored user nothing happens, not even the prompt.
                        if (user == null || user.Count == 0)
                        {
                            return;
                        }
                        // Nothing is sent or queued unless the user confirms.
                        var accept = await Application.Current.MainPage.DisplayAlert("Alert", "Do you want to start the trip?", "Yes", "No");
                        if (!accept)
                        {
                            return;
                        }
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        // Read once, so the check-in's IsSynchOnTime and the branch taken below
                        // always agree.
                        bool isOnline = Settings.Instance.IsInternetAvailable();
                        // Fetched while the loading popup is up. A null location still starts the
                        // trip, just without coordinates.
                        var location = await GetCurrentLocation();
                        // The check-in carries the planned route's Id. IsSynchOnTime records
                        // whether it is sent at once, so a queued check-in is marked false.
                        var checkInData = new CheckInModel
                        {
                            Id = _route.Id,
                            Date = DateTime.Now,
                            Time = DateTime.Now.TimeOfDay,
                            Lat = location == null ? (decimal?)null : (decimal)location.Latitude,
                            Lng = location == null ? (decimal?)null : (decimal)location.Longitude,
                            IsCheckInOnTime = true,
                            IsSynchOnTime = isOnline,
                            ModifiedBy = user[0].UserId
                        };
                        // The outer model carries the same position as plain numbers. These fall
                        // back to 0 where the check-in's fields fall back to null.
                        var startTripData = new ListCheckInModel
                        {
                            ListOfCheckInModel = new List<CheckInModel> { checkInData },
                            IsStartRoute = true,
                            IsStartTrip = true,
                            UserId = user[0].UserId,
                            Latitude = location == null ? 0 : location.Latitude,
                            Longitude = location == null ? 0 : location.Longitude
                        };

                        bool isStarted = false;
                        if (isOnline)
                        {
                            var result = await APIManager.Instance.VisitCheckIn(user[0].Token, startTripData);
                            // Success means a non-null result whose StatusCode equals
                            // StatusCode.Success.
                            isStarted = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            // Numbered after the last queued start, so the first offline start
                            // gets 1.
                            startTripData.bsonId = NextQueueId<ListCheckInModel>("StartTripSync", c => c.bsonId);
                            LocalManager<ListCheckInModel>.Instance.SaveData(startTripData, "StartTripSync");

                            LocalMyVisitOfflineDataModel offlineData;
                            // The stored route is marked started and given the check-in time,
                            // which are the two things SetVisits reads as a started trip. An
                            // offline reload therefore enables the visit list.
                            var storedRoute = ReadStoredRoute(out offlineData);
                            if (storedRoute != null)
                            {
                                storedRoute.IsRouteStarted = true;
                                if (storedRoute.VisitsList != null)
                                {
                                    storedRoute.VisitsList.RouteCheckInDateTime = checkInData.Date;
                                }
                                // Saved only when the route is found; the queue entry above stands
                                // either way.
                                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(offlineData, Constants.MY_VISITLIST);
                            }
                            // Offline, queuing the check-in counts as a started trip.
                            isStarted = true;
                        }

                        // The loading popup closes before the reload pushes its own or the error
                        // alert appears.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }
                        if (isStarted)
                        {
                            // Also set on the in-memory route, so SetVisits sees a started trip
                            // even if the reloaded data has no RouteCheckInDateTime yet.
                            _route.IsRouteStarted = true;
                            await GetVisitsList();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to start the trip", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at start trip " + ex);
                    }
                });
            }
        }

        /// <summary>
        /// Checks out for the day (or ends the trip on the route's last day) and goes back to the
        /// route list. Offline the check-out is queued in "CheckOutForTheDaySync".
        /// </summary>
        public ICommand CheckOutForTheDayOrTrip
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (user == null || user.Count == 0)
                        {
                            return;
                        }
                        // The question reuses the button text in lower case, for example "Do you
                        // want to end trip?" on the route's last day.
                        var accept = await Application.Current.MainPage.DisplayAlert("Alert", "Do you want to " + ButtonText.ToLower() + "?", "Yes", "No");
                        if (!accept)
                        {
                            return;
                        }
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        bool isOnline = Settings.Instance.IsInternetAvailable();
                        var location = await GetCurrentLocation();
                        // Sent under the planned route's Id as MTPDetailId; a route with no
                        // RouteId sends 0.
                        var checkOutData = new CheckOutDayModel
                        {
                            MTPDetailId = _route.Id,
                            RouteId = _route.RouteId ?? 0,
                            IsCheckOutOnTime = true,
                            IsCheckOutSynchOnTime = isOnline,
                            CheckOutTime = DateTime.Now,
                            ModifiedBy = user[0].UserId,
                            Lat = location == null ? (decimal?)null : (decimal)location.Latitude,
                            Lng = location == null ? (decimal?)null : (decimal)location.Longitude
                        };

                        bool isCheckedOut = false;
                        if (isOnline)
                        {
                            var result = await APIManager.Instance.CheckOutForTheDay(user[0].Token, checkOutData);
                            isCheckedOut = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            // The check-out queue numbers by basonId, an int, so the long from
                            // NextQueueId is cast; a last id of 7 gives 8.
                            checkOutData.basonId = (int)NextQueueId<CheckOutDayModel>("CheckOutForTheDaySync", c => c.basonId);
                            LocalManager<CheckOutDayModel>.Instance.SaveData(checkOutData, "CheckOutForTheDaySync");
                            // Offline, queuing the check-out counts as success.
                            isCheckedOut = true;
                        }

                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }
                        if (isCheckedOut)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Checked out successfully", "OK");
                            // After success this page is popped from the detail navigation stack,
                            // the side menu is closed and its swipe is turned back on.
                            MasterDetailPage mainPage = Application.Current.MainPage as MasterDetailPage;
                            NavigationPage navigationPage = mainPage.Detail as NavigationPage;
                            mainPage.IsPresented = false;
                            mainPage.IsGestureEnabled = true;
                            await navigationPage.PopAsync();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to check out", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at check out " + ex);
                    }
                });
            }
        }

        #endregion

        #region Add visit

        public string AddVisitDate
        {
            get { return _addVisitDate; }
            set
            {
                _addVisitDate = value;
                OnPropertyChanged("AddVisitDate");
            }
        }

        public string ClientRadioButtonImg
        {
            get { return _clientRadioButtonImg; }
            set
            {
                _clientRadioButtonImg = value;
                OnPropertyChanged("ClientRadioButtonImg");
            }
        }

        public string TechnicalRadioButtonImg
        {
            get { return _technicalRadioButtonImg; }
            set
            {
                _technicalRadioButtonImg = value;
                OnPropertyChanged("TechnicalRadioButtonImg");
            }
        }

        /// <summary>
        /// Client mode: the client is picked from the route's client list.
        /// </summary>
        public bool IsComboBox
        {
            get { return _isComboBox; }
            set
            {
                _isComboBox = value;
                OnPropertyChanged("IsComboBox");
            }
        }

        /// <summary>
        /// Technical mode: the client name is typed in.
        /// </summary>
        public bool IsEntry
        {
            get { return _isEntry; }
            set
            {
                _isEntry = value;
                OnPropertyChanged("IsEntry");
            }
        }

        public string ClientNameText
        {
            get { return _clientNameText; }
            set
            {
                _clientNameText = value;
                OnPropertyChanged("ClientNameText");
            }
        }

        public string TechnicalClientName
        {
            get { return _technicalClientName; }
            set
            {
                _technicalClientName = value;
                OnPropertyChanged("TechnicalClientName");
            }
        }

        /// <summary>
        /// The clients SuggetionListPopup lists for the new visit.
        /// </summary>
        public List<ClientListModel> ClientsList
        {
            get { return _clientsList; }
            set
            {
                _clientsList = value;
                OnPropertyChanged("ClientsList");
            }
        }

        /// <summary>
        /// Set by SuggetionListPopup when a client is picked; shows its name in the popup.
        /// </summary>
        public ClientListModel ClientSelectedModel
        {
            get { return _clientSelectedModel; }
            set
            {
                _clientSelectedModel = value;
                // Null, as set when the add popup opens, restores the placeholder text.
                ClientNameText = value == null ? SelectClientText : value.Text;
                OnPropertyChanged("ClientSelectedModel");
            }
        }

        /// <summary>
        /// Loads the route's clients (offline the stored "ClientList") and opens AddVisitPopup.
        /// </summary>
        public ICommand OpenAddVisitPopupCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (user != null && user.Count != 0)
                        {
                            if (Settings.Instance.IsInternetAvailable())
                            {
                                // Clients are requested by the route's RouteId, not by the planned
                                // route's Id used by the other calls.
                                var result = await APIManager.Instance.GetClientsByRouteId(user[0].Token, _route.RouteId);
                                if (result != null && result.Data != null)
                                {
                                    // Only Value and Text are copied into new ClientListModel
                                    // items.
                                    ClientsList = result.Data.Select(c => new ClientListModel { Value = c.Value, Text = c.Text }).ToList();
                                }
                            }
                            else
                            {
                                // Offline the stored client list is used as read.
                                ClientsList = LocalManager<ClientListModel>.Instance.ReadListOfData("ClientList");
                            }
                        }
                        // The loading popup closes before the add popup opens.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }

                        // The form is reset on each open: the date, the picked client and the
                        // typed name. The client or technical mode is not reset, so the popup
                        // reopens in the last mode used.
                        AddVisitDate = DateTime.Now.ToString("dd MMM yyyy");
                        ClientSelectedModel = null;
                        TechnicalClientName = string.Empty;
                        // Set before the push, so the page's back-press handling already counts
                        // the popup.
                        IsPopupOpen = true;
                        // The popup receives this view model and binds to the form fields and
                        // commands here.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new AddVisitPopup(this));
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at add visit popup " + ex);
                    }
                });
            }
        }

        public ICommand clientSelectCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsComboBox = true;
                    IsEntry = false;
                    // The two radio buttons are shown by swapping these two image files between
                    // them.
                    ClientRadioButtonImg = "BlueSelectedCheckBox.png";
                    TechnicalRadioButtonImg = "BlueUnSelectedCheckBox.png";
                });
            }
        }

        public ICommand TechnicalClientSelectCommand
        {
            get
            {
                return new Command(() =>
                {
                    IsComboBox = false;
                    IsEntry = true;
                    ClientRadioButtonImg = "BlueUnSelectedCheckBox.png";
                    TechnicalRadioButtonImg = "BlueSelectedCheckBox.png";
                });
            }
        }

        public ICommand OpenClientListPopUpCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // The popup lists ClientsList and sets ClientSelectedModel.
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this));
                });
            }
        }

        /// <summary>
        /// Closes the add-visit or check-in popup.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return new Command(async () =>
                {
                    // Cleared before closing, so the page no longer counts the popup; only the top
                    // popup is popped.
                    IsPopupOpen = false;
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Adds an unassigned visit for the picked client (or the typed technical client) to the
        /// route. Offline the visit is queued in "AddVisitSync" and added to the stored route.
        /// </summary>
        public ICommand ADDVisitCommand
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (user == null || user.Count == 0)
                        {
                            return;
                        }
                        // Each mode checks only its own input. Client mode needs a picked client
                        // and technical mode a name that is not blank or whitespace only.
                        if (IsComboBox && ClientSelectedModel == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Please select client", "OK");
                            return;
                        }
                        if (!IsComboBox && string.IsNullOrWhiteSpace(TechnicalClientName))
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Please enter client name", "OK");
                            return;
                        }
                        // RouteId takes the planned route's Id. A technical visit has no client id
                        // or address, while a picked client supplies its Value, Text and Address.
                        var addVisitData = new AddVisitModel
                        {
                            RouteId = _route.Id,
                            VisiteTypeId = VisitTypeStatus.UnAssigned,
                            ClientId = IsComboBox ? ClientSelectedModel.Value : (long?)null,
                            ClientName = IsComboBox ? ClientSelectedModel.Text : TechnicalClientName,
                            ClientAddress = IsComboBox ? ClientSelectedModel.Address : null,
                            IsTechnicalVisit = !IsComboBox,
                            CreatedBy = user[0].UserId,
                            ModifiedBy = user[0].UserId
                        };

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        bool isAdded = false;
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            var result = await APIManager.Instance.AddOrUpdateMyVisit(user[0].Token, addVisitData);
                            isAdded = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            // Numbered after the last queued add, starting at 1; with bsonId 3 the
                            // visit id set next is -3.
                            addVisitData.bsonId = NextQueueId<AddVisitModel>("AddVisitSync", a => a.bsonId);
                            // A stand-in visit id, negative so it matches no server visit; the
                            // offline check-in and check-out of the visit are keyed by it.
                            addVisitData.VisitId = -addVisitData.bsonId;
                            LocalManager<AddVisitModel>.Instance.SaveData(addVisitData, "AddVisitSync");

                            LocalMyVisitOfflineDataModel offlineData;
                            var storedRoute = ReadStoredRoute(out offlineData);
                            // The visit is added to the stored route only when that route has a
                            // visit list; the queue entry stands either way.
                            if (storedRoute != null && storedRoute.VisitsList != null)
                            {
                                if (storedRoute.VisitsList.UnAssignedVisits == null)
                                {
                                    storedRoute.VisitsList.UnAssignedVisits = new ObservableCollection<VisitScheduleListModel>();
                                }
                                // The stored card copies the queued visit, including its negative
                                // VisitId. It takes the route's Id and dates, so PrepareVisits
                                // leaves it unchanged, and it lands among the unassigned visits to
                                // match its VisiteTypeId.
                                storedRoute.VisitsList.UnAssignedVisits.Add(new VisitScheduleListModel
                                {
                                    Id = _route.Id,
                                    VisitId = addVisitData.VisitId,
                                    MTPDetailsId = _route.Id,
                                    ClientId = addVisitData.ClientId,
                                    ClientName = addVisitData.ClientName,
                                    ClientAddress = addVisitData.ClientAddress,
                                    IsTechnicalVisit = addVisitData.IsTechnicalVisit,
                                    VisiteTypeId = VisitTypeStatus.UnAssigned,
                                    IsAddedVisit = true,
                                    RouteFromDate = _route.FromDate,
                                    RouteToDate = _route.ToDate,
                                    IsSync = false
                                });
                                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(offlineData, Constants.MY_VISITLIST);
                            }
                            isAdded = true;
                        }

                        // Offline the add always counts as done, so the popups close and the lists
                        // reload.
                        await EndVisitChange(isAdded, "Unable to add visit");
                    }
                    catch (Exception ex)
                    {
                        // On an exception every popup closes, the add popup included, and
                        // IsPopupOpen is cleared.
                        await CloseAllPopups();
                        Console.WriteLine("Error at add visit " + ex);
                    }
                });
            }
        }

        #endregion

        #region Cancel visit

        public ObservableCollection<DropDownListModel> CancellationReasonsList
        {
            get { return _cancellationReasonsList; }
            set
            {
                _cancellationReasonsList = value;
                OnPropertyChanged("CancellationReasonsList");
            }
        }

        public DropDownListModel SelectedCancellationReason
        {
            get { return _selectedCancellationReason; }
            set
            {
                _selectedCancellationReason = value;
                if (value != null)
                {
                    WarningMessage = string.Empty;
                }
                OnPropertyChanged("SelectedCancellationReason");
            }
        }

        /// <summary>
        /// Shown in the cancellation popup: the cancellation reasons' warning message, set when
        /// submit is pressed with no reason chosen.
        /// </summary>
        public string WarningMessage
        {
            get { return _warningMessage; }
            set
            {
                _warningMessage = value;
                OnPropertyChanged("WarningMessage");
            }
        }

        /// <summary>
        /// Opens VisitCancelationPopup for the tapped visit (the command parameter) with the
        /// cancellation reasons: online from GetCancellationReasons, offline the stored
        /// "CancellationReasonsList" and warning message.
        /// </summary>
        public ICommand CancelClientVisit
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // Kept in a field because the submit command runs later from the popup
                        // with no parameter. Any other parameter type ends the command.
                        _visitToCancel = s as VisitScheduleListModel;
                        if (_visitToCancel == null)
                        {
                            return;
                        }
                        await VisitsHelper.LoadCancellationReasons((reasons, warningMessage) =>
                        {
                            CancellationReasonsList = reasons;
                            _cancellationWarningMessage = warningMessage;
                        });
                        // The previous choice is cleared first. The setter keeps the warning on
                        // null, so the next line clears it and the popup opens blank.
                        SelectedCancellationReason = null;
                        WarningMessage = string.Empty;
                        // Set before the push, so the page counts the popup while it is open.
                        IsPopupOpen = true;
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new VisitCancelationPopup(this));
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at cancel visit popup " + ex);
                    }
                });
            }
        }

        /// <summary>
        /// Closes the cancellation popup, as CancelCommand closes the other popups.
        /// </summary>
        public ICommand CancelClicked
        {
            get
            {
                // CancelCommand builds a new command on each read, so this returns one that
                // behaves the same: it clears IsPopupOpen and pops the top popup.
                return CancelCommand;
            }
        }

        /// <summary>
        /// Cancels the visit with the chosen reason. Offline the cancellation is queued in
        /// "CancelSingleVisitSync" (for a visit added offline, its queued "AddVisitSync" entry
        /// takes the reason instead) and the stored visit moves to the cancelled visits.
        /// </summary>
        public ICommand SubmitCancellationReason
        {
            get
            {
                return new Command(async () =>
                {
                    try
                    {
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (user == null || user.Count == 0 || _visitToCancel == null)
                        {
                            return;
                        }
                        if (SelectedCancellationReason == null)
                        {
                            WarningMessage = VisitsHelper.MissingReasonWarning(_cancellationWarningMessage);
                            return;
                        }
                        // The cancellation uses the same add-or-update call and model as an added
                        // visit. The type is set to Cancelled and the tapped visit's id and client
                        // details are copied across.
                        var cancelVisitData = new AddVisitModel
                        {
                            VisitId = _visitToCancel.VisitId,
                            RouteId = _route.Id,
                            VisiteTypeId = VisitTypeStatus.Cancelled,
                            ClientId = _visitToCancel.ClientId,
                            ClientName = _visitToCancel.ClientName,
                            CancelReasonId = SelectedCancellationReason.Value,
                            IsTechnicalVisit = _visitToCancel.IsTechnicalVisit,
                            ClientAddress = _visitToCancel.ClientAddress,
                            ModifiedBy = user[0].UserId
                        };

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        bool isCancelled = false;
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            var result = await APIManager.Instance.AddOrUpdateMyVisit(user[0].Token, cancelVisitData);
                            isCancelled = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            // A negative VisitId belongs to a visit added offline, so its queued
                            // add is looked up. For a visit added as bsonId 3, the VisitId is -3,
                            // and that entry takes the cancelled type and reason instead of a new
                            // cancel entry being queued.
                            var addedVisit = cancelVisitData.VisitId < 0
                                ? LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync").FirstOrDefault(a => a.VisitId == cancelVisitData.VisitId)
                                : null;
                            // A visit with a non-negative id, or a negative one whose add entry is
                            // no longer queued, gets its own entry in "CancelSingleVisitSync".
                            if (addedVisit != null)
                            {
                                addedVisit.VisiteTypeId = VisitTypeStatus.Cancelled;
                                addedVisit.CancelReasonId = cancelVisitData.CancelReasonId;
                                LocalManager<AddVisitModel>.Instance.SaveData(addedVisit, "AddVisitSync");
                            }
                            else
                            {
                                cancelVisitData.bsonId = NextQueueId<AddVisitModel>("CancelSingleVisitSync", a => a.bsonId);
                                LocalManager<AddVisitModel>.Instance.SaveData(cancelVisitData, "CancelSingleVisitSync");
                            }

                            LocalMyVisitOfflineDataModel offlineData;
                            var storedRoute = ReadStoredRoute(out offlineData);
                            if (storedRoute != null && storedRoute.VisitsList != null)
                            {
                                var visitsList = storedRoute.VisitsList;
                                // Searches the assigned, unassigned and follow-up visits in that
                                // order and moves the first match to the cancelled visits. A visit
                                // that is already among the cancelled ones is not found, so
                                // nothing moves.
                                foreach (var list in new[] { visitsList.AssignedVisits, visitsList.UnAssignedVisits, visitsList.FollowUpVisits })
                                {
                                    // Matched by VisitId, so a visit added offline is found by its
                                    // negative id.
                                    var storedVisit = list == null ? null : list.FirstOrDefault(v => v.VisitId == cancelVisitData.VisitId);
                                    if (storedVisit != null)
                                    {
                                        list.Remove(storedVisit);
                                        storedVisit.VisiteTypeId = VisitTypeStatus.Cancelled;
                                        // The stored visit's reason field is Cancelreasonid, named
                                        // differently from the request's CancelReasonId.
                                        storedVisit.Cancelreasonid = SelectedCancellationReason.Value;
                                        storedVisit.IsSync = false;
                                        if (visitsList.CancelVisits == null)
                                        {
                                            visitsList.CancelVisits = new ObservableCollection<VisitScheduleListModel>();
                                        }
                                        visitsList.CancelVisits.Add(storedVisit);
                                        break;
                                    }
                                }
                                // The stored list is saved even when no visit matched.
                                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(offlineData, Constants.MY_VISITLIST);
                            }
                            isCancelled = true;
                        }

                        // The same ending as adding: on success the popups close and the lists
                        // reload; on failure the cancellation popup stays open.
                        await EndVisitChange(isCancelled, "Unable to cancel visit");
                    }
                    catch (Exception ex)
                    {
                        // On an exception every popup closes, the cancellation popup included, and
                        // IsPopupOpen is cleared.
                        await CloseAllPopups();
                        Console.WriteLine("Error at cancel visit " + ex);
                    }
                });
            }
        }

        #endregion

        #region Check in

        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                OnPropertyChanged("ClientName");
            }
        }

        public string ClientAddress
        {
            get { return _clientAddress; }
            set
            {
                _clientAddress = value;
                OnPropertyChanged("ClientAddress");
            }
        }

        public string CheckInDate
        {
            get { return _checkInDate; }
            set
            {
                _checkInDate = value;
                OnPropertyChanged("CheckInDate");
            }
        }

        public ICommand OnTimeCheckInCommand
        {
            get
            {
                // On-time and late check-in differ only in the flag CheckInPage receives.
                return new Command(async () => await OpenCheckInPage(true));
            }
        }

        public ICommand LateCheckInCommand
        {
            get
            {
                return new Command(async () => await OpenCheckInPage(false));
            }
        }

        /// <summary>
        /// Closes the check-in popup and opens the visit's check-in page, on time or as a late
        /// entry.
        /// </summary>
        async Task OpenCheckInPage(bool isOnTimeCheckIn)
        {
            // The check-in popup is closed first, so the page is pushed with no popup over it.
            if (Settings.Instance.IsPopupStackContains())
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
            MasterDetailPage mainPage = Application.Current.MainPage as MasterDetailPage;
            NavigationPage navigationPage = mainPage.Detail as NavigationPage;
            mainPage.IsPresented = false;
            // The menu swipe stays off while CheckInPage is open.
            mainPage.IsGestureEnabled = false;
            await navigationPage.PushAsync(new CheckInPage(isOnTimeCheckIn, _visit));
        }

        #endregion
    }
}
