/*
 * LiteDB record linking an area to a division and depot, keyed by the nullable DivisionId.
 */
using LiteDB;

namespace ZenreVo.Models
{
    public class AreaDepoModel
    {
        [BsonId]
        public long? DivisionId { get; set; }
        public long AreaId { get; set; }
        public long? DepotId { get; set; }
        public string DepoCode { get; set; }
    }
}
