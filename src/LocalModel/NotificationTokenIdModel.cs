/*
 * Keeps the notification token as one document whose key defaults to 1.
 */
using LiteDB;
using ZenreVo.Models;

namespace ZenreVo.LocalModel
{
    public class NotificationTokenIdModel
    {
        [BsonId]
        public long bsonId { get; set; } = 1;
        public string NotificationTokenId { get; set; }
    }
}
