/*
 * Holds a stock quantity as text and the chosen product, seller and type, each as an
 * AlongWithUserList entry.
 */
namespace ZenreVo.Models
{
    public class VisitDetailModel
    {
        public string StockQuantity { get; set; }

        public AlongWithUserList Product { get; set; }

        public AlongWithUserList SellerName { get; set; }

        public AlongWithUserList Type { get; set; }
    }
}
