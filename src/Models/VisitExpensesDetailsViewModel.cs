/*
 * A transport mode id and name, with optional distance and fare.
 */
namespace ZenreVo.Models
{
    public class VisitExpensesDetailsViewModel
    {
        public long TransportModeId { get; set; }
        public decimal? Distance { get; set; }
        public decimal? Fare { get; set; }
        public string Mode { get; set; }
    }
}
