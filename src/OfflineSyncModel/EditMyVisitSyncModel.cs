/*
 * LiteDB record pairing an optional route id with the selected route text.
 */
using LiteDB;

namespace ZenreVo.OfflineSyncModel
{
    public class EditMyVisitSyncModel
    {
        [BsonId]
        public long Id { get; set; }
        public long? RouteId { get; set; }
        public string SelectedRoute { get; set; }
    }
}
