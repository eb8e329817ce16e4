/*
 * A bindable row for a visit plan over a date range, holding its route, visit count, and approval
 * and cancellation state. Display text, status icons and placeholder icons are computed on each
 * read from the dates, VisitsCount and StatusName, so they follow whatever StatusName holds at
 * that moment. Setting CancelledStatus writes StatusName and turns off editing and cancelling. The
 * flag properties raise change notifications through OnPropertyChanged when set.
 */
using System;
using System.Runtime.CompilerServices;
using LiteDB;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.LocalModel
{
    public class LocalMyVisitsListModel : BindableViewModel
    {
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
        private long? cancelledStatus;
        public bool IsInSlot { get; set; }
        public VisitScheduleListModel VisitsList { get; set; }
        public string StatusName { get; set; }
        /// <summary>
        /// A null value only stores null and notifies; StatusName and the IsCancelable and
        /// IsEditable flags keep their current values.
        /// </summary>
        public long? CancelledStatus
        {
            get
            {
                return cancelledStatus;
            }
            set
            {
                if (value != null)
                {
                    // A non-null value equal to MyVisitStatus.Pending shows "Cancellation
                    // pending"; any other non-null value clears StatusName, which also hides the
                    // status and empties StatusIcon.
                    if (value == MyVisitStatus.Pending)
                    {
                        StatusName = "Cancellation pending";
                    }
                    else
                    {
                        StatusName = string.Empty;
                    }
                    // Any non-null status, pending or not, turns off both editing and cancelling.
                    IsCancelable = false; IsEditable = false;
                }
                cancelledStatus = value;
                OnPropertyChanged("CancelledStatus");
            }
        }
        /// <summary>
        /// Equality compares the full DateTime values, times included, so a single date is shown
        /// only when both ends are identical; otherwise both dates are joined by " - ", each
        /// formatted as two-digit day, abbreviated month name and four-digit year in the current
        /// culture.
        /// </summary>
        public string VisitDate
        {
            get
            {
                if (FromDate == ToDate)
                {
                    return FromDate.ToString("dd MMM yyyy");
                }
                else
                {
                    return FromDate.ToString("dd MMM yyyy") + " - " + ToDate.ToString("dd MMM yyyy");
                }
            }
        }
        /// <summary>
        /// Produces, for example, "Total Visits : 3" when VisitsCount is 3.
        /// </summary>
        public string TotalVisitsString => "Total Visits : " + VisitsCount.ToString();
        private bool isStatusVisible = false;
        /// <summary>
        /// Reads only StatusName: true whenever it is non-empty, false for null or empty.
        /// </summary>
        public bool IsStatusVisible
        {
            get
            {
                if (!String.IsNullOrEmpty(StatusName))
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
        /// StatusName is compared with the enum member's name, so only the exact text of
        /// MyVisitStatusEnum.Approved gives the approved icon; any other non-empty text, such as
        /// "Cancellation pending", gives the pending icon, and an empty status gives an empty path.
        /// </summary>
        public string StatusIcon
        {
            get
            {
                if (!String.IsNullOrEmpty(StatusName))
                {
                    return StatusName == MyVisitStatusEnum.Approved.ToString() ? "approvedIcon.png" : "pendingIcon.png";

                }
                else
                {
                    return "";
                }
            }
        }
        /// <summary>
        /// Follows StatusIcon: the approved status name selects the green placeholder, other
        /// non-empty names the red one, and a null or empty StatusName the default placeholder
        /// icon.
        /// </summary>
        public string PlaceholderIcon
        {
            get
            {
                if (!String.IsNullOrEmpty(StatusName))
                {
                    if (StatusName == MyVisitStatusEnum.Approved.ToString())
                    {
                        return "placeholdergreen.png";
                    }
                    else if (!String.IsNullOrEmpty(StatusIcon))
                    {
                        return "placeholderred.png";
                    }
                    else
                    {
                        return "placeholderIcon.png";
                    }
                }
                else
                {
                    return "placeholderIcon.png";
                }
            }
        }

        /// <summary>
        /// Public field; writing it directly bypasses the IsEditable change notification.
        /// </summary>
        public bool _isEditable = false;
        public bool IsEditable
        {
            get
            {
                return _isEditable;
            }
            set
            {
                _isEditable = value;
                OnPropertyChanged("IsEditable");
            }
        }

        public bool _isCancelable;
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

        public bool _isCancelled;
        public bool IsCancelled
        {
            get
            {
                return _isCancelled;
            }
            set
            {
                _isCancelled = value;
                OnPropertyChanged("IsCancelled");
            }
        }

        public bool _isCompleted;
        public bool IsCompleted
        {
            get
            {
                return _isCompleted;
            }
            set
            {
                _isCompleted = value;
                OnPropertyChanged("IsCompleted");
            }
        }

        public bool _isRouteInProgress;
        public bool IsRouteInProgress
        {
            get
            {
                return _isRouteInProgress;
            }
            set
            {
                _isRouteInProgress = value;
                OnPropertyChanged("IsRouteInProgress");
            }
        }

        /// <summary>
        /// Overrides the base validation hook with an empty body, so validating any property of
        /// this row performs no checks.
        /// </summary>
        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {

        }


        public string Text { get; set; }
        public long? Value { get; set; }
    }

    /// <summary>
    /// A route option stored as a document keyed by its nullable Value.
    /// </summary>
    public class LocalRouteList
    {
        [BsonId]
        public long? Value { get; set; }
        public string Text { get; set; }
    }
}
