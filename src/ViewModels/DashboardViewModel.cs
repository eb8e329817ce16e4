/*
 * Builds the dashboard figures: the constructor counts check-ins queued in two local stores, then,
 * when online, starts an unawaited load that fills ten server counts from the stored user's
 * profile. Each count setter raises PropertyChanged, so the page updates whenever the load
 * finishes. The commands push list pages onto the detail NavigationPage of the MasterDetailPage
 * through OpenPage, closing the side menu first.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Backs the dashboard: the user's counts from the server, the number of check-ins still
    /// queued offline, and the taps that open the pending visits, orders and expenses.
    /// </summary>
    public class DashboardViewModel : BaseViewModel
    {
        /// <summary>
        /// Server counts stay null until a response arrives; offline, or when the call fails, they
        /// are never set.
        /// </summary>
        string _visitSuccessPercenatage;
        int? _pendingVisitCount;
        long? _taggedOrderCount;
        int? _pendingExpenseRequestCount;
        int? _rejectedExpenseRequestCount;
        int? _lateVisitEnteriesCount;
        int? _offlineVisitEnteriesCount;
        int? _cancelledVisitsCount;
        int? _pendingRouteChangeRequestCount;
        int? _pendingRouteCancelRequestCount;
        /// <summary>
        /// Not nullable: always set from the local queues in the constructor, whether or not the
        /// device is online.
        /// </summary>
        long _pendingVisitSync;

        /// <summary>
        /// The queued check-ins are counted at once; the server counts load only when online and
        /// stay empty otherwise.
        /// </summary>
        public DashboardViewModel()
        {
            // The same two queues the page counts to decide whether the label blinks.
            PendingVisitSync = LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync").Count
                + LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC).Count;
            // The online check happens once, at construction; going online later does not trigger
            // a load here.
            if (Settings.Instance.IsInternetAvailable())
            {
                // Async void: the constructor returns before the counts arrive, and any error is
                // logged inside rather than surfaced to the caller.
                GetDashboardDetails();
            }
        }

        /// <summary>
        /// Loads the counts with the stored user's token. A failed call leaves them as they were.
        /// </summary>
        public async void GetDashboardDetails()
        {
            try
            {
                // At app start the dashboard is built before MainPage is set, so no loading popup
                // is shown (or popped) then.
                bool isPopupShown = Application.Current.MainPage != null;
                // The same flag gates the pop below, so a popup is only removed when this call
                // pushed one.
                if (isPopupShown)
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                }
                // Only the first stored profile is used, for both the token and the user id.
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // With no profile or an empty token the API is skipped, but control still reaches
                // the pop below, so the loading popup closes.
                if (user != null && user.Count != 0 && !string.IsNullOrEmpty(user[0].Token))
                {
                    // The user id is sent alongside the token; the awaited call runs while the
                    // loading popup, if any, is shown.
                    var response = await APIManager.Instance.GetDashBoardDetailsByUserIdApi(user[0].Token, user[0].UserId);
                    // A response without Data leaves every count at its previous value; either all
                    // ten are set or none.
                    if (response != null && response.Data != null)
                    {
                        DashboardDetailsModel details = response.Data;
                        VisitSuccessPercenatage = details.VisitSuccessPercenatage;
                        PendingVisitCount = details.PendingVisitCount;
                        TaggedOrderCount = details.TaggedOrderCount;
                        PendingExpenseRequestCount = details.PendingExpenseRequestCount;
                        RejectedExpenseRequestCount = details.RejectedExpenseRequestCount;
                        LateVisitEnteriesCount = details.LateVisitEnteriesCount;
                        OfflineVisitEnteriesCount = details.OfflineVisitEnteriesCount;
                        // Server field names differ here: CancelledVisitCount feeds
                        // CancelledVisitsCount, and the two route request counts gain a Pending
                        // prefix.
                        CancelledVisitsCount = details.CancelledVisitCount;
                        PendingRouteChangeRequestCount = details.RouteChangeRequestCount;
                        PendingRouteCancelRequestCount = details.RouteCancelRequestCount;
                    }
                }
                // Popping is skipped when the popup stack holds nothing.
                if (isPopupShown && Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                // Unlike the normal path, the error path clears every popup on the stack, not only
                // the loading one, and it checks MainPage again rather than reusing isPopupShown.
                if (Application.Current.MainPage != null && Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at dashboard details " + ex);
            }
        }

        /// <summary>
        /// Pushes the page onto the detail's navigation stack, so back returns to the dashboard.
        /// </summary>
        async void OpenPage(Page page)
        {
            try
            {
                // If MainPage is not a MasterDetailPage or its Detail is not a NavigationPage, the
                // cast gives null, the next access throws, and the catch only logs, so the tap
                // does nothing visible.
                MasterDetailPage mdp = Application.Current.MainPage as MasterDetailPage;
                NavigationPage navPage = mdp.Detail as NavigationPage;
                // The side menu is closed before the push so the new page is shown in the visible
                // detail.
                mdp.IsPresented = false;
                await navPage.PushAsync(page);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error at dashboard navigation " + ex);
            }
        }

        public ICommand PendingVisitsCommand
        {
            get
            {
                // Each read of the property builds a new Command; the command parameter s is
                // ignored.
                return new Command((s) => OpenPage(new MyVisitsView()));
            }
        }

        /// <summary>
        /// Opens the orders with the pending tab selected.
        /// </summary>
        public ICommand PendingOrdersCommand
        {
            get
            {
                return new Command((s) => OpenPage(new OrderPage(true)));
            }
        }

        public ICommand PendingExpenseRequestCommand
        {
            get
            {
                return new Command((s) => OpenPage(new ListOfExpensesPage()));
            }
        }

        /// <summary>
        /// Opens the same expense list as PendingExpenseRequestCommand; no filter is passed to it.
        /// </summary>
        public ICommand RejectedExpenseRequestCommand
        {
            get
            {
                return new Command((s) => OpenPage(new ListOfExpensesPage()));
            }
        }

        /// <summary>
        /// These setters raise PropertyChanged on every assignment, even with an unchanged value,
        /// instead of using SetProperty from the base class.
        /// </summary>
        public string VisitSuccessPercenatage
        {
            get { return _visitSuccessPercenatage; }
            set
            {
                _visitSuccessPercenatage = value;
                OnPropertyChanged("VisitSuccessPercenatage");
            }
        }

        public int? PendingVisitCount
        {
            get { return _pendingVisitCount; }
            set
            {
                _pendingVisitCount = value;
                OnPropertyChanged("PendingVisitCount");
            }
        }

        public long? TaggedOrderCount
        {
            get { return _taggedOrderCount; }
            set
            {
                _taggedOrderCount = value;
                OnPropertyChanged("TaggedOrderCount");
            }
        }

        public int? PendingExpenseRequestCount
        {
            get { return _pendingExpenseRequestCount; }
            set
            {
                _pendingExpenseRequestCount = value;
                OnPropertyChanged("PendingExpenseRequestCount");
            }
        }

        public int? RejectedExpenseRequestCount
        {
            get { return _rejectedExpenseRequestCount; }
            set
            {
                _rejectedExpenseRequestCount = value;
                OnPropertyChanged("RejectedExpenseRequestCount");
            }
        }

        public int? LateVisitEnteriesCount
        {
            get { return _lateVisitEnteriesCount; }
            set
            {
                _lateVisitEnteriesCount = value;
                OnPropertyChanged("LateVisitEnteriesCount");
            }
        }

        public int? OfflineVisitEnteriesCount
        {
            get { return _offlineVisitEnteriesCount; }
            set
            {
                _offlineVisitEnteriesCount = value;
                OnPropertyChanged("OfflineVisitEnteriesCount");
            }
        }

        public int? CancelledVisitsCount
        {
            get { return _cancelledVisitsCount; }
            set
            {
                _cancelledVisitsCount = value;
                OnPropertyChanged("CancelledVisitsCount");
            }
        }

        public int? PendingRouteChangeRequestCount
        {
            get { return _pendingRouteChangeRequestCount; }
            set
            {
                _pendingRouteChangeRequestCount = value;
                OnPropertyChanged("PendingRouteChangeRequestCount");
            }
        }

        public int? PendingRouteCancelRequestCount
        {
            get { return _pendingRouteCancelRequestCount; }
            set
            {
                _pendingRouteCancelRequestCount = value;
                OnPropertyChanged("PendingRouteCancelRequestCount");
            }
        }

        /// <summary>
        /// Check-ins saved offline and not yet uploaded.
        /// </summary>
        public long PendingVisitSync
        {
            get { return _pendingVisitSync; }
            set
            {
                // Set once in the constructor; nothing in this class recounts the queues after
                // uploads.
                _pendingVisitSync = value;
                OnPropertyChanged("PendingVisitSync");
            }
        }
    }
}
