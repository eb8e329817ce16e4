/*
 * Models for a client's orders and related lookups. ClientActiveOrdersModel stores order headers
 * under a fixed LiteDB id, with a page count, HQ and division text and the current outstanding
 * amount. The other classes describe order lines, client choices, pending payments and a paged
 * client query.
 */
using LiteDB;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public partial class ClientActiveOrdersModel
    {
        /// <summary>
        /// Defaults to 1, so new instances share one id and a collection holds at most one such
        /// document unless it is changed.
        /// </summary>
        [BsonId]
        public long Id { get; set; } = 1;
        public List<ClientOrderHeaderViewModel> ClientOrderList { get; set; }
        public int TotalOrderPages { get; set; }
        public string HQList { get; set; }
        public string DivisionList { get; set; }
        public decimal? CurrentOutStanding { get; set; }
    }

    public class ClientOrderHeaderViewModel
    {
        public long Id { get; set; }
        public long? ClientId { get; set; }
        public string OrderNumber { get; set; }
        public string SubOrderNumber { get; set; }
        /// <summary>
        /// Order and delivery dates are kept as strings rather than DateTime values.
        /// </summary>
        public string OrderDate { get; set; }
        public string ExpectedDeliveryDate { get; set; }
        public string StatusName { get; set; }
        public string SellerName { get; set; }
        public string HQList { get; set; }
        public string DivisionList { get; set; }
        public bool? IsDivisionOrder { get; set; }
        public string CreatedBy { get; set; }
    }

    public class ClientListModel
    {
        [BsonId]
        public long Value { get; set; }
        public string Text { get; set; }
        public string PlaceId { get; set; }
        public bool? IsWellalor { get; set; }
        public bool? IsDirectClient { get; set; }
        public string Address { get; set; }
        public long? DivisionId { get; set; }
        /// <summary>
        /// Starts as an empty list, so a new instance has a non-null AreaDivisionList until it is
        /// set otherwise.
        /// </summary>
        public List<AreaDivisionViewModel> AreaDivisionList { get; set; } = new List<AreaDivisionViewModel>();
    }

    public partial class ClientOrderDetailsItemListModel
    {
        public long? ProductId { get; set; }
        public string Item { get; set; }
        public string SellerName { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? ApprovedQuantity { get; set; }
        bool _isApprovedQuantityVisible;
        /// <summary>
        /// Computed from ApprovedQuantity: null gives false, while any value, even 0, gives true.
        /// </summary>
        public bool IsApprovedQuantityVisible { get { if (ApprovedQuantity.HasValue) { return true; } return false; } }
    }
    public class ClientPendingPaymentModel
    {
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        public string DeliveryDate { get; set; }
        public string PaymentDate { get; set; }
        public decimal? OrderAmount { get; set; }
        public decimal? OutstandingAmount { get; set; }
    }

    public class ClientRequestModel
    {
        public int UserId { get; set; }
        public long? ClientTypeId { get; set; }
        public long? ClientSubTypeId { get; set; }
        public string clientName { get; set; }
        /// <summary>
        /// Paging settings travel together with the type, sub-type and name filters.
        /// </summary>
        public PagingParameterViewModel pagingParameterViewModel { get; set; }
    }
}
