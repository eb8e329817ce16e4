/*
 * Pairs a transport mode with an optional distance and fare.
 */
namespace ZenreVo.Models
{
    public class ExpenseModel
    {
        public AlongWithUserList TransportMode { get; set; }
        public decimal? Distance { get; set; }
        public decimal? Fare { get; set; }
    }
}
