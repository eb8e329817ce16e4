/*
 * One stock row for display: name, quantity, expiry as text, and a row background colour.
 */
using Xamarin.Forms;

namespace ZenreVo.Models
{
    public class StockModel
    {
        public string Name { get; set; }
        public long Stock { get; set; }
        public string ExpiryDate { get; set; }
        public Color GridBackgroundColor { get; set; }
    }
}
