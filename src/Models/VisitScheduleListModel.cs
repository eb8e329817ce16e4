/*
 * Bindable visit row in a route schedule, and also a container, because it holds lists of itself
 * for assigned, unassigned, follow-up and cancelled visits. StatusId and VisiteTypeId both set
 * IsCancelable and the badge flags, and IsCompletedVisible, IsSync and IsChanged all set
 * SyncingColor. The last setter to run therefore decides what the row shows. Tapping a row opens
 * the visit details for pending-check-out or completed visits, and the check-in popup for any
 * other status.
 */
using LiteDB;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Interface;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.Models
{
    public partial class VisitScheduleListModel : BaseViewModel
    {
        #region Private Variables
        /// <summary>
        /// Public backing field; writing it directly skips the SyncingColor notification.
        /// </summary>
        public Color _syncingColor;
        bool _isChanged;
        /// <summary>
        /// Starts true, so IsCompletedVisible picks #0094DE rather than green for a row that is not
        /// completed.
        /// </summary>
        bool _isSync = true;
        long _statusId;
        long _visiteTypeId;
        /// <summary>
        /// Starts at -1 rather than 0. Together with _isCancelable starting true, this means a
        /// fresh row can be cancelled before any status is set.
        /// </summary>
        long _cancelReasonId = -1;
        bool _isCancelable = true;
        bool _isCancelledVisible;
        bool _isCompletedVisible;
        bool _isCheckOutPendingVisible;
        private DateTime _routeFromDate;
        private DateTime _routeToDate;
        private string _routeDate;
        private CheckInModel _checkInData;
        private bool _isAddedVisit;
        #endregion
        #region Public Variables
        public long Id { get; set; }
        public long VisitId { get; set; }
        public long? MTPDetailsId { get; set; }
        public long? ClientId { get; set; }
        public string ClientName { get; set; }
        public string ClientAddress { get; set; }
        public bool IsTechnicalVisit { get; set; }
        public bool? IsDirectClient { get; set; }
        public DateTime? ServerDateTime { get; set; }
        public CheckOutVisitViewModel VisitDetails { get; set; }
        public long Value { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// These lists hold the same type, so one instance can carry a whole schedule split by
        /// group.
        /// </summary>
        public ObservableCollection<VisitScheduleListModel> AssignedVisits { get; set; }
        public ObservableCollection<VisitScheduleListModel> UnAssignedVisits { get; set; }
        public ObservableCollection<VisitScheduleListModel> FollowUpVisits { get; set; }
        public ObservableCollection<VisitScheduleListModel> CancelVisits { get; set; }
        public bool IsRouteCompleted { get; set; }
        public bool IsAllowedToStartRoute { get; set; }
        public DateTime? RouteCheckInDateTime { get; set; }
        #endregion
        #region Property
        public Color SyncingColor
        {
            get => _syncingColor;
            set
            {
                _syncingColor = value; OnPropertyChanged("SyncingColor");
            }
        }
        /// <summary>
        /// Setting true turns SyncingColor green; setting false leaves the colour as it is.
        /// </summary>
        public bool IsChanged
        {
            get => _isChanged;
            set
            {
                if (value)
                    SyncingColor = Color.Green;
                _isChanged = value;
                OnPropertyChanged(nameof(IsChanged));
            }
        }
        /// <summary>
        /// Setting false turns SyncingColor green. Setting true leaves the colour unchanged until
        /// IsCompletedVisible is next set.
        /// </summary>
        public bool IsSync
        {
            get => _isSync;
            set
            {
                _isSync = value;
                if (!value)
                    SyncingColor = Color.Green;
                OnPropertyChanged(nameof(IsSync));
            }
        }
        /// <summary>
        /// Static, so one array is shared by every instance; it starts empty.
        /// </summary>
        public static string[] routenames = new string[] { };
        /// <summary>
        /// Only 7 (PendingForCheckOut) and 6 (Completed) change the flags; each shows its own badge
        /// and blocks cancelling. Any other value just stores the id and leaves the flags as the
        /// last setter left them. The flags are written before _statusId, and the
        /// IsCompletedVisible write also recolours SyncingColor.
        /// </summary>
        public long StatusId
        {
            get => _statusId;
            set
            {
                if (value == MyVisitStatus.PendingForCheckOut)
                {
                    IsCancelable = false;
                    IsCheckOutPendingVisible = true;
                    IsCompletedVisible = false;
                    IsCancelledVisible = false;
                }
                else if (value == MyVisitStatus.Completed)
                {
                    IsCancelable = false;
                    IsCheckOutPendingVisible = false;
                    IsCompletedVisible = true;
                    IsCancelledVisible = false;
                }
                _statusId = value;
                OnPropertyChanged(nameof(StatusId));
            }
        }
        /// <summary>
        /// Reads the current StatusId, so call order matters. A Cancel type shows the cancelled
        /// badge and hides the others. With status 7 or 6, only IsCancelable is cleared. Otherwise
        /// all badges are hidden and cancelling is allowed. Example: StatusId 6 followed by a
        /// Cancel type leaves only the cancelled badge, while a Cancel type followed by StatusId 6
        /// leaves only the completed badge.
        /// </summary>
        public long VisiteTypeId
        {
            get => _visiteTypeId;
            set
            {
                if (value == (long)VisitsType.Cancel)
                {
                    IsCancelable = false;
                    IsCheckOutPendingVisible = false;
                    IsCompletedVisible = false;
                    IsCancelledVisible = true;
                }
                else if (StatusId == MyVisitStatus.PendingForCheckOut || StatusId == MyVisitStatus.Completed)
                {
                    IsCancelable = false;
                }
                else
                {
                    IsCancelable = true;
                    IsCheckOutPendingVisible = false;
                    IsCompletedVisible = false;
                    IsCancelledVisible = false;
                }
                _visiteTypeId = value;
                OnPropertyChanged(nameof(VisiteTypeId));
            }
        }
        public long Cancelreasonid
        {
            get => _cancelReasonId;
            set
            {
                _cancelReasonId = value;
                OnPropertyChanged(nameof(Cancelreasonid));
            }
        }
        public bool IsCancelable
        {
            get => _isCancelable;
            set
            {
                _isCancelable = value;
                OnPropertyChanged(nameof(IsCancelable));
            }
        }
        public bool IsCancelledVisible
        {
            get => _isCancelledVisible;
            set
            {
                _isCancelledVisible = value;
                OnPropertyChanged(nameof(IsCancelledVisible));
            }
        }
        /// <summary>
        /// The colour depends on IsSync as read at that moment. IsSync true with value true gives
        /// green, and IsSync true with value false gives #0094DE. IsSync false gives green either
        /// way, so set IsSync first when both change together.
        /// </summary>
        public bool IsCompletedVisible
        {
            get => _isCompletedVisible;
            set
            {
                if (value && IsSync)
                    SyncingColor = Color.Green;
                else if (IsSync)
                {
                    SyncingColor = Color.FromHex("#0094DE");
                }
                else
                    SyncingColor = Color.Green;
                _isCompletedVisible = value;
                OnPropertyChanged(nameof(IsCompletedVisible));
            }
        }
        public bool IsCheckOutPendingVisible
        {
            get => _isCheckOutPendingVisible;
            set
            {
                _isCheckOutPendingVisible = value;
                OnPropertyChanged(nameof(IsCheckOutPendingVisible));
            }
        }

        public DateTime RouteFromDate
        {
            get { return _routeFromDate; }
            set
            {
                _routeFromDate = value;
                OnPropertyChanged("RouteFromDate");
            }
        }

        public DateTime RouteToDate
        {
            get { return _routeToDate; }
            set
            {
                _routeToDate = value;
                OnPropertyChanged("RouteToDate");
            }
        }
        public string RouteDate
        {
            get { return _routeDate; }
            set
            {
                _routeDate = value;
                OnPropertyChanged("RouteDate");
            }
        }
        public CheckInModel CheckInData
        {
            get { return _checkInData; }
            set
            {
                _checkInData = value;
                OnPropertyChanged("CheckInData");
            }
        }
        /// <summary>
        /// Each read builds a new Command. This command and OnVisitScheduleInformation_Tapped both
        /// push the same information popup.
        /// </summary>
        public ICommand PickPhotoCommand
        {
            get
            {
                return new Command(async s =>
                {
                    await App.Current.MainPage.Navigation.PushPopupAsync(new VisitScheduleInformationPopup());
               
                });
            }

        }
        public ICommand OnVisitScheduleInformation_Tapped
        {
            get
            {
                return new Command(async s =>
                {
                    await App.Current.MainPage.Navigation.PushPopupAsync(new VisitScheduleInformationPopup());

                });
            }

        }
        /// <summary>
        /// Status 7 or 6 closes the side menu, turns off its swipe gesture and opens
        /// VisitDetailPage with that status. This path expects the main page to be a
        /// MasterDetailPage whose Detail is a NavigationPage, and no exception is caught here. Any
        /// other status, including 0 for a row not yet given one, opens the check-in popup for this
        /// row.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(async s =>
                {
                    if (StatusId == MyVisitStatus.PendingForCheckOut || StatusId == MyVisitStatus.Completed)
                    {
                        MasterDetailPage mainPage = Application.Current.MainPage as MasterDetailPage;

                        NavigationPage navigationPage = mainPage.Detail as NavigationPage;
                        mainPage.IsPresented = false;
                        mainPage.IsGestureEnabled = false;
                        if (StatusId == MyVisitStatus.Completed)
                        {
                            await navigationPage.PushAsync(new VisitDetailPage(this, MyVisitStatus.Completed));

                        }
                        else
                        {

                            await navigationPage.PushAsync(new VisitDetailPage(this, MyVisitStatus.PendingForCheckOut));
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.Navigation.PushPopupAsync(new VisitCheckInPopup(this));
                    }

                });
            }

        }
        public bool IsAddedVisit
        {
            get { return _isAddedVisit; }
            set
            {
                _isAddedVisit = value;
                OnPropertyChanged("IsAddedVisit");
            }
        }

        #endregion
    }
}
