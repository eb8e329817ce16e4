/*
 * A bindable row for one scheduled visit, stored locally with Id as its key, that also carries
 * route dates, check-in data and lists of assigned, unassigned, follow-up and cancelled visits.
 * Setting StatusId or VisiteTypeId derives the display state (IsCancelable,
 * IsCancelledOrCompleted, CancelationText and StatusTextColor), so the order of those two
 * assignments decides the final state. Selecting a cancellation reason keeps Cancelreasonid in
 * step. SyncingColor reports the change and sync state as blue, red or green.
 */
using System;
using System.Collections.ObjectModel;
using LiteDB;
using Xamarin.Forms;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.LocalModel
{
    public class LocalVisitScheduleListModel : BaseViewModel
    {
        /// <summary>
        /// Static, so one array is shared by every instance; it starts empty rather than null.
        /// </summary>
        public static string[] routenames = new string[0];
        /// <summary>
        /// Gray is the status colour until a status or visit type setter picks another.
        /// </summary>
        private Color _statusTextColor = Color.Gray;
        private bool _isChanged;
        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                _isChanged = value;
                OnPropertyChanged("IsChanged");
            }
        }

        private bool _isSync;
        public bool IsSync
        {
            get
            {
                return _isSync;
            }
            set
            {
                _isSync = value;
                OnPropertyChanged("IsSync");
            }
        }

        private long _statusId;
        public long StatusId
        {
            get
            {
                return _statusId;
            }
            // Only Checkout and Completed change the display state; any other status stores the id
            // without resetting the flags, text or colour an earlier assignment left.
            set
            {
                if (value == (long)MyVisitStatusEnum.Checkout)
                {
                    IsCancelable = false;
                    // Neither setter ever sets IsCancelledOrCompleted back to false, so once true
                    // it stays true unless assigned directly.
                    IsCancelledOrCompleted = true;
                    CancelationText = "Check out pending";
                    StatusTextColor = Color.FromHex("#0094DE");

                }
                else if (value == (long)MyVisitStatusEnum.Completed)
                {
                    IsCancelable = false;
                    IsCancelledOrCompleted = true;
                    CancelationText = "Completed";
                    StatusTextColor = Color.Green;

                }
                _statusId = value;
                OnPropertyChanged("StatusId");
            }
        }
        private long _visiteTypeId;
        public long VisiteTypeId
        {
            get
            {
                return _visiteTypeId;
            }
            // Reads the current StatusId, so StatusId should be assigned first: with StatusId
            // Checkout followed by any non-cancel type, IsCancelable stays false, but if the type
            // is assigned while StatusId holds another value, the row becomes cancelable until
            // StatusId is set to Checkout or Completed.
            set
            {
                // A Cancel type sets the cancelled text and red colour, but if StatusId is then
                // set to Completed, CancelationText becomes "Completed" and the colour green,
                // because whichever setter runs last writes them.
                if (value == (long)VisitsType.Cancel)
                {
                    IsCancelable = false;
                    IsCancelledOrCompleted = true;
                    CancelationText = "Cancelled";
                    StatusTextColor = Color.Red;
                }
                else if (StatusId == (long)MyVisitStatusEnum.Checkout || StatusId == (long)MyVisitStatusEnum.Completed)
                {
                    IsCancelable = false;
                }
                else
                {
                    IsCancelable = true;
                }
                _visiteTypeId = value;
                OnPropertyChanged("VisiteTypeId");
            }
        }

        public Color StatusTextColor
        {
            get
            {
                return _statusTextColor;
            }
            set
            {
                _statusTextColor = value;
                OnPropertyChanged("StatusTextColor");
            }
        }
        /// <summary>
        /// The starting value -1 matches what clearing SelectedCancellationReason writes, so both
        /// mean no reason selected.
        /// </summary>
        private long _cancelReasonId = -1;
        public long Cancelreasonid
        {
            get
            {
                return _cancelReasonId;
            }
            set
            {
                _cancelReasonId = value;
                OnPropertyChanged("Cancelreasonid");
            }
        }
        /// <summary>
        /// Starts true, so a row is cancelable until a status or visit type setter turns it off.
        /// </summary>
        private bool _isCancelable = true;
        public bool IsCancelable
        {
            get
            {
                return _isCancelable;
            }
            set
            {
                _isCancelable = value;
                OnPropertyChanged("IsCancelable");
            }
        }


        private bool _isCancelledOrCompleted;
        public bool IsCancelledOrCompleted
        {
            get
            {
                return _isCancelledOrCompleted;
            }
            set
            {
                _isCancelledOrCompleted = value;
                OnPropertyChanged("IsCancelledOrCompleted");
            }
        }

        private string _cancelationText;
        public string CancelationText
        {
            get
            {
                return _cancelationText;
            }
            set
            {
                _cancelationText = value;
                OnPropertyChanged("CancelationText");
            }
        }

        private DateTime _routeFromDate;
        public DateTime RouteFromDate
        {
            get
            {
                return _routeFromDate;
            }
            set
            {
                _routeFromDate = value;
                OnPropertyChanged("RouteFromDate");
            }
        }
        private DateTime _routeToDate;
        public DateTime RouteToDate
        {
            get
            {
                return _routeToDate;
            }
            set
            {
                _routeToDate = value;
                OnPropertyChanged("RouteToDate");
            }
        }
        private string _routeDate;
        public string RouteDate
        {
            get
            {
                return _routeDate;
            }
            set
            {
                _routeDate = value;
                OnPropertyChanged("RouteDate");
            }
        }

        private CheckInModel _checkInData;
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
        /// Key of the stored document; VisitId and MTPDetailsId are separate plain fields.
        /// </summary>
        [BsonId]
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

        public ObservableCollection<VisitScheduleListModel> AssignedVisits { get; set; }

        public ObservableCollection<VisitScheduleListModel> UnAssignedVisits { get; set; }

        public ObservableCollection<VisitScheduleListModel> FollowUpVisits { get; set; }

        public ObservableCollection<VisitScheduleListModel> CancelVisits { get; set; }
        public bool IsRouteCompleted { get; set; }
        public bool IsAllowedToStartRoute { get; set; }
        public DateTime? RouteCheckInDateTime { get; set; }

        public ObservableCollection<MyVisitsListModel> CancellationReasonsList { get; set; }
        private MyVisitsListModel selectedCancellationReason;
        public MyVisitsListModel SelectedCancellationReason
        {
            get
            {
                return selectedCancellationReason;
            }
            // Clearing the selection, or a reason whose Value is null, sets the id back to -1.
            set
            {
                selectedCancellationReason = value;
                Cancelreasonid = value?.Value ?? -1;
                OnPropertyChanged("SelectedCancellationReason");
            }
        }
        /// <summary>
        /// Recomputed on each read with IsChanged checked first: unchanged rows are blue whatever
        /// IsSync holds, changed but unsynced rows red, and changed and synced rows green; the
        /// IsChanged and IsSync setters notify only their own names, not SyncingColor.
        /// </summary>
        public Color SyncingColor
        {
            get
            {
                if (IsChanged == false)
                {
                    return Color.FromHex("#0094DE"); //Blue Color
                }
                else if (IsSync == false)
                {
                    return Color.FromHex("#FF0000");//Red Color
                }
                else
                {
                    return Color.FromHex("#00DE34");//Green Color
                }
            }
        }
    }
}
