/*
 * Define the documents kept in the local LiteDB store for a client's active orders and their line
 * items. [BsonId] marks each key: the orders snapshot defaults to key 1, while each line item is
 * keyed by its nullable product id.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using ZenreVo.Models;
namespace ZenreVo.LocalModel
{
    public class LocalClientActiveOrdersModel
    {

        [BsonId]
        public long Id { get; set; } = 1;
        public List<ClientOrderHeaderViewModel> ClientOrderList { get; set; }

        public int TotalOrderPages { get; set; }

        public string HQList { get; set; }
        public string DivisionList { get; set; }
        public Decimal? CurrentOutStanding { get; set; }
    }
    public class LocalClientOrderDetailsItemListModel
    {
        [BsonId]
        public long? ProductId { get; set; }
        public string Item { get; set; }

        public decimal? Quantity { get; set; }

        public decimal? ApprovedQuantity { get; set; }
    }
}
