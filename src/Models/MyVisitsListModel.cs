/*
 * Bindable row for one route plan in a visit list, stored in LiteDB under Id. Its status display
 * is derived: CancelledStatus writes StatusName, and IsStatusVisible, StatusIcon and
 * PlaceholderIcon all read StatusName to choose their values. The bool properties raise the
 * inherited OnPropertyChanged so bound views refresh. ItemSelectedCommand opens the route's
 * schedule page for this row.
 */
using LiteDB;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.Models
{
    public partial class MyVisitsListModel : BindableViewModel
    {
        #region Private Variables
        private long? cancelledStatus;
        private bool isStatusVisible;
        /// <summary>
        /// Backing fields for the notifying bool properties below; they are public, so writing one
        /// directly skips its change notification.
        /// </summary>
        public bool _isEditable;
        public bool _isCancelable;
        public bool _isCancelled;
        public bool _isCompleted;
        public bool _isRouteInProgress;



        #endregion

        #region Public Properties
        /// <summary>
        /// LiteDB uses Id as the document key, so it must be unique within the collection.
        /// </summary>
        [BsonId]
        public long Id { get; set; }
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
        public string RouteName { get; set; }
        public int VisitsCount { get; set; }
        public long? StatusId { get; set; }
        public long? UserId { get; set; }
        public long? RouteId { get; set; }
        public long? CancelReasonId { get; set; }
        public bool? IsApproved { get; set; }
        public string ApprovalPendingFor { get; set; }
        public string RejectedFor { get; set; }
        public bool? IsRouteStarted { get; set; }
        public bool? IsAllowedToChangeRoute { get; set; }
        public bool IsInSlot { get; set; }
        public VisitScheduleListModel VisitsList { get; set; }
        public string StatusName { get; set; }
        /// <summary>
        /// Any non-null value locks the row by clearing IsCancelable and IsEditable, and it
        /// rewrites StatusName. For example, 2 (Pending) gives "Cancellation pending", while 3
        /// gives an empty StatusName, which also makes IsStatusVisible false. Null only stores the
        /// value and leaves the flags and StatusName as they were.
        /// </summary>
        public long? CancelledStatus
        {
            get { return cancelledStatus; }
            set
            {
                if (null != value)
                {
                    StatusName = value == MyVisitStatus.Pending ? "Cancellation pending" : string.Empty;
                    IsCancelable = false;
                    IsEditable = false;
                }
                cancelledStatus = value;
                OnPropertyChanged(nameof(CancelledStatus));
            }
        }
        /// <summary>
        /// Gives a single date when FromDate equals ToDate and a range otherwise. Equality compares
        /// the full DateTime, so two values on the same day with different times still give a range
        /// that shows the same day twice.
        /// </summary>
        public string VisitDate
        {
            get
            {
                if (FromDate == ToDate)
                {
                    return FromDate.ToString("dd MMM yyyy");
                }
                return FromDate.ToString("dd MMM yyyy") + " - " + ToDate.ToString("dd MMM yyyy");
            }
        }
        public string TotalVisitsString
        {
            get
            {
                return "Total Visits : " + VisitsCount;
            }
        }
        /// <summary>
        /// Visible exactly when StatusName is non-empty.
        /// </summary>
        public bool IsStatusVisible
        {
            get
            {
                if (!string.IsNullOrEmpty(StatusName))
                {
                    return true;
                }
                return false;
            }
            set
            {
                isStatusVisible = value;
                OnPropertyChanged("IsStatusVisible");
            }
        }
        /// <summary>
        /// Returns the approved icon when StatusName matches the text of
        /// MyVisitStatusEnum.Approved, the pending icon for any other non-empty StatusName (such as
        /// "Cancellation pending"), and an empty string when there is no status.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(StatusName))
                {
                    if (StatusName == MyVisitStatusEnum.Approved.ToString())
                    {
                        return "approvedIcon.png";
                    }
                    else
                    {
                        return "pendingIcon.png";
                    }
                }
                return "";
            }
        }
        /// <summary>
        /// For a non-empty StatusName other than the approved text, StatusIcon is
        /// "pendingIcon.png", so the red placeholder is returned. With no StatusName the default
        /// placeholder is used.
        /// </summary>
        public string PlaceholderIcon
        {
            get
            {
                if (!string.IsNullOrEmpty(StatusName))
                {
                    if (StatusName == MyVisitStatusEnum.Approved.ToString())
                    {
                        return "placeholdergreen.png";
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(StatusIcon))
                        {
                            return "placeholderred.png";
                        }
                        return "placeholderIcon.png";
                    }
                }
                return "placeholderIcon.png";
            }
        }

        public bool IsEditable
        {
            get => _isEditable;
            set
            {
                _isEditable = value;
                OnPropertyChanged(nameof(IsEditable));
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

        public bool IsCancelled
        {
            get => _isCancelled;
            set
            {
                _isCancelled = value;
                OnPropertyChanged(nameof(IsCancelled));
            }
        }

        public bool IsCompleted
        {
            get => _isCompleted;
            set
            {
                _isCompleted = value;
                OnPropertyChanged(nameof(IsCompleted));
            }
        }

        public bool IsRouteInProgress
        {
            get => _isRouteInProgress;
            set
            {
                _isRouteInProgress = value;
                OnPropertyChanged(nameof(IsRouteInProgress));
            }
        }
        /// <summary>
        /// Each read builds a new Command. When it runs, it expects the main page to be a
        /// MasterDetailPage whose Detail is a NavigationPage. It closes the side menu, turns off
        /// its swipe gesture and pushes VisitScheduleTabbedPage for this row. Any exception, such
        /// as a different main page type, ends the command without navigating.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(async s =>
                {
                    try
                    {
                        MasterDetailPage mainPage = Application.Current.MainPage as MasterDetailPage;

                        NavigationPage navigationPage = mainPage.Detail as NavigationPage;
                        mainPage.IsPresented = false;
                        mainPage.IsGestureEnabled = false;

                        await navigationPage.PushAsync(new VisitScheduleTabbedPage(this));
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }
        public string Text { get; set; }
        public long? Value { get; set; }
        #endregion
        #region Method

        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {
        }

        #endregion
    }
}
