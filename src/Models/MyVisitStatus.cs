/*
 * Named status codes for visits and routes, held as long constants so they compare directly with
 * plain or nullable long status ids.
 */
namespace ZenreVo.Models
{
    public class MyVisitStatus
    {
        public const long Approved = 1;
        public const long Pending = 2;
        public const long Cancelled = 3;
        public const long Assigned = 4;
        public const long Rejected = 5;
        public const long Completed = 6;
        public const long PendingForCheckOut = 7;
        public const long ShortClose = 9;
        public const long DispatchedAndDelivered = 10;
        public const long PendingForApproval = 13;
        /// <summary>
        /// The codes are not contiguous: 8, 11 and 12 are not defined, and CheckIn sits apart at
        /// 101.
        /// </summary>
        public const long CheckIn = 101;
    }
}
