/*
 * LiteDB record of two warning texts. Id defaults to 1, so instances share one key unless it is
 * changed.
 */
using LiteDB;

namespace ZenreVo.Models
{
    public class WarningMessagesOfflineModel
    {
        [BsonId]
        public long Id { get; set; } = 1;
        public string cancellationReasonWarningMessage { get; set; }
        public string routeListWarningMessage { get; set; }
    }
}
