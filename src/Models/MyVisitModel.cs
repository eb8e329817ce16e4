/*
 * Defines the request and reply shapes for the sign-up, OTP and PIN reset calls and for trip
 * check-in and visit routes, plus the status codes for visits. SendOTPModel, ValidateOTPModel,
 * ResetPasswordModel and CreateNewUserModel are the bodies of the UserApi calls that send no
 * token. ListCheckInModel is posted to VisitCheckIn and CheckInModel comes back, while the visit
 * route calls both read and post MyVisitsListModel.
 */
using System;
using ZenreVo.ViewModels;

#pragma warning disable IDE1006 // Naming Styles

namespace ZenreVo.Models
{
    public partial class SendOTPModel : BaseViewModel
    {
        public string Mobileno { get; set; }
        public string Emailid { get; set; }
        public string Otp { get; set; }
    }

    public partial class ResetPasswordModel : BaseViewModel
    {
        public string Mobileno { get; set; }
        public string NewPin { get; set; }
        public string ConfirmPin { get; set; }
    }

    public partial class ValidateOTPModel : BaseViewModel
    {
        public string Mobileno { get; set; }
        public string Otp { get; set; }
        public bool iSMPINRequired { get; set; }

    }

    public partial class CreateNewUserModel : BaseViewModel
    {
        public string EmployeeId { get; set; }
        public string Otp { get; set; }
        public string Mobileno { get; set; }
        public string MPin { get; set; }
        public string ConfirmPin { get; set; }

    }

    public partial class CheckInModel : BaseViewModel
    {
        /// <summary>
        /// Nullable, so a check-in reply may carry no visit id and readers need a null check.
        /// </summary>
        public long? VisitId { get; set; }
        public long Checkinat { get; set; }
        public long RouteCheckInId { get; set; }
    }

    public partial class ListCheckInModel : BaseViewModel
    {
        /// <summary>
        /// Sent with the check-in, and CheckInModel returns a field of the same name.
        /// </summary>
        public long RouteCheckInId { get; set; }
        public bool IsStartTrip { get; set; }

        public long UserId { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public string Location { get; set; }
        public long TripTypeId { get; set; }

    }

    /// <summary>
    /// The codes are not contiguous (1, 2, 6, 7). Here 6 means Completed, while VisitTypeStatus
    /// uses 6 for Cancelled, so values from the two sets must not be compared.
    /// </summary>
    public enum MyVisitStatusEnum
    {
        Approved = 1,
        Pending = 2,
        Completed = 6,
        Checkout = 7
    }

    public partial class MyVisitsListModel
    {
        public long VisitId { get; set; }

        public DateTime? RouteDate { get; set; }

        public DateTime? FormattedDate { get; set; }

        public string Status { get; set; }

        public long Count { get; set; }

        public string ApprovedBy { get; set; }

        public int RouteVisitsCount { get; set; }

        public string CancellationReason { get; set; }

        public string CancellationReasonName { get; set; }

        public long CancellationReasonId { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public int SimilarDatesCount { get; set; }
    }

    public partial class VisitScheduleListModel : BaseViewModel
    {
        public string RouteName { get; set; }

        public int VisitCount { get; set; }
        public VisitListModel VisitList { get; set; }

    }

    /// <summary>
    /// A route's visit list; nothing reads its members.
    /// </summary>
    public class VisitListModel
    {
    }

    /// <summary>
    /// Visit types that change how a visit is shown; 6 is a cancelled visit.
    /// </summary>
    public enum VisitsType
    {
        Cancel = 6
    }

    /// <summary>
    /// These are plain long constants rather than an enum, so they compare directly with long
    /// status ids. The values 3, 5 and 7 have no name here.
    /// </summary>
    public static class VisitTypeStatus
    {
        public const long Assigned = 1; //Target
        public const long UnAssigned = 2; //NonTarget
        public const long FollowUp = 4;

        public const long Cancelled = 6;
        public const long Completed = 8;
    }

}
