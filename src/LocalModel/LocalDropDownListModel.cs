/*
 * A drop-down option stored as a document keyed by its integer Value.
 */
using LiteDB;

namespace ZenreVo.LocalModel
{
    public class LocalDropDownListModel
    {
        [BsonId]
        public int Value { get; set; }
        public string Text { get; set; }
    }
}
