/*
 * LiteDB wrapper that holds a list of orders. bsonId defaults to 1, so instances share one key
 * unless it is changed.
 */
using LiteDB;
using System.Collections.Generic;
using ZenreVo.ViewModels;
using ZenreVo.Views;

namespace ZenreVo.Models
{
    public class OrderListModel
    {
        [BsonId]
        public long bsonId { get; set; } = 1;
        public List<OrderModel> OrdersList { get; set; }
    }
}
