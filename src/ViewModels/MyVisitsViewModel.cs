/*
 * Shows one month of the user's planned routes and lets the user reassign or cancel a route; each
 * action checks connectivity once at its start and then uses either the API or the stored copy.
 * GetMyVisitsList rebuilds MyVisitsList, and the constructor, the MonthAndYear setter, the refresh
 * command and the end of an edit or a successful cancel all call it. Cancelling spans two commands
 * that share fields: RouteCancelCommand keeps the tapped route and fills the reasons, and
 * SubmitCancellationReason reads them later from the popup. Offline changes go to a sync queue and
 * into the stored visit list, which is saved back so the next offline load shows them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Backs MyVisitsView: the user's planned routes of one month, with changing a route and
    /// cancelling it through VisitCancelationPopup. Offline it reads the stored visit list
    /// (Constants.MY_VISITLIST) and queues the change in "EditMyVisitSync" / "CancelMyVisitSync"
    /// for App.SyncOfflineData.
    /// </summary>
    public class MyVisitsViewModel : BaseViewModel
    {
        /// <summary>
        /// Only its month and year matter. The setter compares them, the API receives them and the
        /// offline filter matches on them, so the day part plays no role.
        /// </summary>
        DateTime _monthAndYear;
        ObservableCollection<MyVisitsListModel> _myVisitsList;
        bool _isRefreshing;
        ObservableCollection<DropDownListModel> _cancellationReasonsList;
        DropDownListModel _selectedCancellationReason;
        string _warningMessage;
        /// <summary>
        /// Warning text handed over by LoadCancellationReasons when the popup opens.
        /// SubmitCancellationReason turns it into WarningMessage through MissingReasonWarning when
        /// no reason is chosen.
        /// </summary>
        string _cancellationWarningMessage;
        /// <summary>
        /// The route tapped for cancellation. RouteCancelCommand sets it. SubmitCancellationReason
        /// runs later from the popup with no command parameter, so it reads this field and writes
        /// the chosen reason into it. The field is never cleared, so it holds the last tapped
        /// route.
        /// </summary>
        MyVisitsListModel _routeToCancel;

        /// <summary>
        /// Starts on the current month and loads its routes.
        /// </summary>
        public MyVisitsViewModel()
        {
            // Assigning the field skips the setter. The setter would compare against the default
            // DateTime, see another month and start a load of its own, so the next line loads once
            // instead.
            _monthAndYear = DateTime.Today;
            // Not awaited, because a constructor cannot await. The call runs up to its first
            // await, finishes later and catches its own exceptions.
            GetMyVisitsList();
        }

        /// <summary>
        /// The month shown; picking another month reloads the list.
        /// </summary>
        public DateTime MonthAndYear
        {
            get { return _monthAndYear; }
            set
            {
                // Compared before the assignment. Moving from the 5th to the 20th of the same
                // month keeps the list, while the same month number in another year counts as
                // another month and reloads.
                bool isOtherMonth = value.Month != _monthAndYear.Month || value.Year != _monthAndYear.Year;
                _monthAndYear = value;
                OnPropertyChanged("MonthAndYear");
                // The reload is started without awaiting, so the setter returns at once while the
                // list loads.
                if (isOtherMonth)
                {
                    GetMyVisitsList();
                }
            }
        }

        public ObservableCollection<MyVisitsListModel> MyVisitsList
        {
            get { return _myVisitsList; }
            set
            {
                _myVisitsList = value;
                OnPropertyChanged("MyVisitsList");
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
                // Choosing a reason clears the warning. Resetting the choice to null, as
                // RouteCancelCommand does, leaves any warning in place, so that command clears
                // WarningMessage separately.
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
        /// Loads the routes of MonthAndYear: online from GetMyVisitRouteList, offline the stored
        /// routes that start or end in that month. A failed call keeps the list shown.
        /// </summary>
        public async Task GetMyVisitsList()
        {
            try
            {
                // The loading popup goes up before anything else. Every path below takes it down
                // again: one pop on normal completion, or removing all popups on an exception.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // Without a stored user or token no request is made and the list stays as it was,
                // but the loading popup is still popped below.
                if (user != null && user.Count != 0 && !string.IsNullOrEmpty(user[0].Token))
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        // Only the month and year numbers are sent, so the day of MonthAndYear has
                        // no effect on the result.
                        var result = await APIManager.Instance.GetMyVisitRouteList(user[0].Token, user[0].UserId, MonthAndYear.Month, MonthAndYear.Year);
                        // A null result or null Data leaves the previous list on screen instead of
                        // emptying it.
                        if (result != null && result.Data != null)
                        {
                            MyVisitsList = new ObservableCollection<MyVisitsListModel>(result.Data);
                        }
                    }
                    else
                    {
                        var offlineData = VisitsHelper.ReadStoredVisitList();
                        if (offlineData != null && offlineData.MyVisitsList != null)
                        {
                            // A route is kept when it starts or ends in the shown month. A route
                            // running from the 28th of one month to the 3rd of the next therefore
                            // appears under both months.
                            MyVisitsList = new ObservableCollection<MyVisitsListModel>(offlineData.MyVisitsList.Where(r =>
                                (r.FromDate.Month == MonthAndYear.Month && r.FromDate.Year == MonthAndYear.Year)
                                || (r.ToDate.Month == MonthAndYear.Month && r.ToDate.Year == MonthAndYear.Year)));
                        }
                    }
                }
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                // On any exception every popup is removed, not only the loading one, so a popup
                // beneath it closes too.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at my visits list " + ex);
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    // Awaiting the load keeps the refresh spinner on until the list is rebuilt.
                    await GetMyVisitsList();
                    IsRefreshing = false;
                });
            }
        }

        /// <summary>
        /// Changes the tapped route (the command parameter) to a route picked from the user's
        /// routes (online GetRouteListByUserId, offline the stored route list); with no routes it
        /// shows the route list's warning message. Offline the change is queued in
        /// "EditMyVisitSync".
        /// </summary>
        public ICommand RouteEditCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // The command parameter is the tapped list item. Any other type, or no
                        // stored user, ends the command before any popup is shown.
                        var route = s as MyVisitsListModel;
                        var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (route == null || user == null || user.Count == 0)
                        {
                            return;
                        }
                        // Connectivity is read once, so fetching the choices and saving the change
                        // take the same branch even if the connection changes in between.
                        bool isOnline = Settings.Instance.IsInternetAvailable();
                        List<MyVisitsListModel> routeList = null;
                        string routeWarningMessage = null;
                        // Kept from the offline read so that the later save edits and writes back
                        // the same object the route choices came from.
                        LocalMyVisitOfflineDataModel offlineData = null;

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        if (isOnline)
                        {
                            var result = await APIManager.Instance.GetRouteListByUserId(user[0].Token, user[0].UserId);
                            if (result != null)
                            {
                                routeList = result.Data;
                                routeWarningMessage = result.WarningMessage;
                            }
                        }
                        else
                        {
                            offlineData = VisitsHelper.ReadStoredVisitList();
                            routeList = offlineData == null ? null : offlineData.RouteList;
                            var warnings = VisitsHelper.ReadStoredWarnings();
                            routeWarningMessage = warnings == null ? null : warnings.routeListWarningMessage;
                        }
                        // The loading popup is closed here, before the alert or the action sheet
                        // is shown, and pushed again for the save.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }
                        if (routeList == null || routeList.Count == 0)
                        {
                            // A missing or empty route list ends the command after an alert. The
                            // alert shows the returned or stored warning, or "No routes found"
                            // when that warning is empty.
                            await Application.Current.MainPage.DisplayAlert("Alert", string.IsNullOrEmpty(routeWarningMessage) ? "No routes found" : routeWarningMessage, "OK");
                            return;
                        }

                        // Each choice is labelled with Text, or with RouteName where Text is null,
                        // because items may fill either pair. The sheet returns the tapped label,
                        // or the cancel button's text when the user backs out.
                        var routeName = await Application.Current.MainPage.DisplayActionSheet("Select route", "Cancel", null, routeList.Select(r => r.Text ?? r.RouteName).ToArray());
                        // The label is mapped back to its route. When two routes share a label the
                        // first one wins, and a label that matches no route ends the command.
                        var selectedRoute = routeList.FirstOrDefault(r => (r.Text ?? r.RouteName) == routeName);
                        if (selectedRoute == null)
                        {
                            return;
                        }

                        // The tapped item itself is changed, taking Value and Text first with
                        // RouteId and RouteName as fallback. The list item therefore carries the
                        // new route even before the save, and the reload at the end replaces it
                        // either way.
                        route.RouteId = selectedRoute.Value ?? selectedRoute.RouteId;
                        route.RouteName = selectedRoute.Text ?? selectedRoute.RouteName;

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        bool isUpdated = false;
                        if (isOnline)
                        {
                            var result = await APIManager.Instance.UpdateMyVisitRoute(user[0].Token, route);
                            // Success means a non-null result whose StatusCode equals
                            // StatusCode.Success; anything else leads to the error alert.
                            isUpdated = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            // Keyed by the planned route's id, so a second change of the same
                            // route replaces the queued one.
                            LocalManager<LocalMyVisitsListModel>.Instance.SaveData(Mapper.Map<MyVisitsListModel, LocalMyVisitsListModel>(route), "EditMyVisitSync");
                            // The planned route is looked up by its Id in the list read earlier.
                            // The queue entry is written even when the route is not found, but the
                            // stored list is saved only when it is.
                            var storedRoute = VisitsHelper.FindStoredRoute(offlineData, route.Id);
                            if (storedRoute != null)
                            {
                                storedRoute.RouteId = route.RouteId;
                                storedRoute.RouteName = route.RouteName;
                                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(offlineData, Constants.MY_VISITLIST);
                            }
                            // Offline, queuing the change counts as success.
                            isUpdated = true;
                        }
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                        }

                        if (isUpdated)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Route updated successfully", "OK");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to update route", "OK");
                        }
                        // Reloads after both success and failure, which also replaces the
                        // in-memory change made above.
                        await GetMyVisitsList();
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at route edit " + ex);
                    }
                });
            }
        }

        /// <summary>
        /// Opens VisitCancelationPopup for the tapped route (the command parameter) with the
        /// cancellation reasons: online from GetCancellationReasons, offline the stored
        /// "CancellationReasonsList" and warning message.
        /// </summary>
        public ICommand RouteCancelCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // Kept in a field because the submit command runs later from the popup and
                        // gets no parameter.
                        _routeToCancel = s as MyVisitsListModel;
                        if (_routeToCancel == null)
                        {
                            return;
                        }
                        // The callback fills the popup's reasons and keeps the warning text for a
                        // later submit without a reason.
                        await VisitsHelper.LoadCancellationReasons((reasons, warningMessage) =>
                        {
                            CancellationReasonsList = reasons;
                            _cancellationWarningMessage = warningMessage;
                        });
                        // The previous choice is cleared first. The setter does not clear the
                        // warning for null, so the next line does, and the popup opens blank.
                        SelectedCancellationReason = null;
                        WarningMessage = string.Empty;
                        // The popup receives this view model and binds to its reasons, warning and
                        // commands.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new VisitCancelationPopup(this));
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at route cancel popup " + ex);
                    }
                });
            }
        }

        public ICommand CancelClicked
        {
            get
            {
                return new Command(async () =>
                {
                    // Only the top popup, the cancellation popup, is closed; _routeToCancel keeps
                    // its value.
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Cancels the route with the chosen reason. Offline the cancellation is queued in
        /// "CancelMyVisitSync" and the stored route shows "Cancellation pending".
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
                        if (user == null || user.Count == 0 || _routeToCancel == null)
                        {
                            return;
                        }
                        // Without a reason the warning is shown and the popup stays open; nothing
                        // is sent or queued.
                        if (SelectedCancellationReason == null)
                        {
                            WarningMessage = VisitsHelper.MissingReasonWarning(_cancellationWarningMessage);
                            return;
                        }
                        // Both reason fields of the route get the same id before the route is sent
                        // or queued.
                        _routeToCancel.CancelReasonId = SelectedCancellationReason.Value;
                        _routeToCancel.CancellationReasonId = SelectedCancellationReason.Value;

                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        bool isCancelled = false;
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            var result = await APIManager.Instance.CancelMyVisit(user[0].Token, _routeToCancel);
                            isCancelled = result != null && result.StatusCode == (int)StatusCode.Success;
                        }
                        else
                        {
                            LocalManager<LocalMyVisitsListModel>.Instance.SaveData(Mapper.Map<MyVisitsListModel, LocalMyVisitsListModel>(_routeToCancel), "CancelMyVisitSync");
                            var offlineData = VisitsHelper.ReadStoredVisitList();
                            // Looks up the stored route by Id in a fresh read of the stored list.
                            // The queue entry above is written whether or not the route is found.
                            var storedRoute = VisitsHelper.FindStoredRoute(offlineData, _routeToCancel.Id);
                            if (storedRoute != null)
                            {
                                storedRoute.CancelReasonId = _routeToCancel.CancelReasonId;
                                // Status 2 shows "Cancellation pending" and locks the route.
                                storedRoute.CancelledStatus = MyVisitStatus.Pending;
                                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(offlineData, Constants.MY_VISITLIST);
                            }
                            // Offline, queuing the cancellation counts as success.
                            isCancelled = true;
                        }

                        if (isCancelled)
                        {
                            // On success all popups close, the loading one and the cancellation
                            // popup, before the reload pushes its own loading popup.
                            if (Settings.Instance.IsPopupStackContains())
                            {
                                await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                            }
                            await GetMyVisitsList();
                        }
                        else
                        {
                            // On failure only the loading popup is popped. The cancellation popup
                            // stays open with its choice so the user can try again.
                            if (Settings.Instance.IsPopupStackContains())
                            {
                                await Application.Current.MainPage.Navigation.PopPopupAsync();
                            }
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to cancel the visit", "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at route cancel " + ex);
                    }
                });
            }
        }
    }
}
