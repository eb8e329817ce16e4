/*
 * Display data for one order or sub-order, with dates as preformatted strings and a list of
 * product lines.
 */
using System.Collections.Generic;

namespace ZenreVo.Models
{
   public class OrderModel
    {
        public string SubOrderId { get; set; }
        public string ClientName { get; set; }
        public string OrderDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string SellerName { get; set; }
        public string OrderNumber { get; set; }
        public string SubOrderNumber { get; set; }
        public bool? IsDivisionOrder { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Reads "Pending" until a value is set, even when StatusId is null.
        /// </summary>
        public string StatusName { get; set; } = "Pending";
        public long? StatusId { get; set; }
        public List<ProductOrder> ProductOrders { get; set; }

    }
}
