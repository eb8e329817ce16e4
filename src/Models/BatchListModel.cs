/*
 * Describes one batch as a value and text pair with stock figures: whole-number counts sit beside
 * nullable decimal quantities.
 */
namespace ZenreVo.Models
{
    public class BatchListModel
    {
        public long Value { get; set; }
        public string Text { get; set; }
        public long Quantity { get; set; }
        public long DistributedStock { get; set; }
        public decimal? DispatchedQuantity { get; set; }
        public decimal? BatchQuantity { get; set; }
        public decimal? ReturnQuantity { get; set; }
    }
}
