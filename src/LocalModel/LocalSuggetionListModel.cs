/*
 * A suggestion option stored as a document keyed by its long Value.
 */
using LiteDB;
using ZenreVo.Models;

namespace ZenreVo.LocalModel
{
    public class LocalSuggetionListModel
    {
        [BsonId]
        public long Value { get; set; }
        public string Text { get; set; }
    }
}
