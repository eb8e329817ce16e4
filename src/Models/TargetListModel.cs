/*
 * One product row of a target, stored in LiteDB under TargetProductId. The target and achieved
 * figures are text, and the row has its own colour.
 */
using LiteDB;
using Xamarin.Forms;

namespace ZenreVo.Models
{
    public class TargetListModel
    {
        [BsonId]
        public int TargetProductId { get; set; }
        public int TargetId { get; set; }
        public string Product { get; set; }
        public string Target { get; set; }
        public string Achieved { get; set; }
        public Color GridBackgroundColor { get; set; }
    }
}
