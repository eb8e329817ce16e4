/*
 * A product choice as a value and text pair, with an optional division id.
 */
namespace ZenreVo.Models
{
    public class ProductListModel
    {
        public long Value { get; set; }
        public string Text { get; set; }
        public long? DivisionId { get; set; }
    }
}
