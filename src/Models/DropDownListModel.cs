/*
 * A value with its display text, stored in LiteDB keyed by Value.
 */
using LiteDB;

namespace ZenreVo.Models
{
	public class DropDownListModel
	{
		[BsonId]
		public int Value { get; set; }

		public string Text { get; set; }
	}
}
