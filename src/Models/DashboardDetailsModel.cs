/*
 * Holds the counts and one percentage shown on a dashboard. Every count is nullable, so a value
 * can be absent rather than zero, and TaggedOrderCount is the only long.
 */
namespace ZenreVo.Models
{
    public class DashboardDetailsModel
    {
        public int? PendingVisitCount { get; set; }
        public string VisitSuccessPercenatage { get; set; }
        public int? CancelledVisitCount { get; set; }
        public int? LateVisitEnteriesCount { get; set; }
        public int? OfflineVisitEnteriesCount { get; set; }
        public int? PendingExpenseRequestCount { get; set; }
        public int? RejectedExpenseRequestCount { get; set; }
        public int ?RouteChangeRequestCount { get; set; }
        public int? RouteCancelRequestCount { get; set; }
        public long? TaggedOrderCount { get; set; }
    }
}
