/*
 * A target choice as text and value, with Value as the LiteDB key.
 */
using LiteDB;

namespace ZenreVo.Models
{
    public class TargetModel
    {
        public string Text { get; set; }
        [BsonId]
        public int Value { get; set; }
    }
}
