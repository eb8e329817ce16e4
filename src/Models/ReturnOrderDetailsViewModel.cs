/*
 * A return request and its lines. AddReturnOrderViewModel holds the header with client, seller,
 * invoice and audit fields plus a list of ProductDetails. ReturnOrderItemsDetails is a lighter
 * line with item, batch and quantity.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class AddReturnOrderViewModel
    {
        /// <summary>
        /// This is the LiteDB key, kept as a separate field from Id.
        /// </summary>
        [BsonId]
        public long ReturnOrderId { get; set; }
        public long Id { get; set; }
        public long ClientId { get; set; }
        public long StatusId { get; set; }
        public decimal Amount { get; set; }
        public long SellerId { get; set; }
        public long InvoiceId { get; set; }
        public long InvoiceNo { get; set; }
        public bool IsWellalor { get; set; }
        public bool IsDeleted { get; set; }
        public long CreatedBy { get; set; }
        public long SalesRepresentativeId { get; set; }
        /// <summary>
        /// CreatedDate and UpdatedDate are not nullable, so an unset value reads as
        /// DateTime.MinValue.
        /// </summary>
        public DateTime CreatedDate { get; set; }
        public long UpdatedBy { get; set; }
        public DateTime UpdatedDate { get; set; }
        public List<ProductDetails> ProductList { get; set; }
        public long DistributorId { get; set; }
    }
    public class ReturnOrderItemsDetails
    {
        public long? ItemId { get; set; }
        public string ItemName { get; set; }
        public long? BatchId { get; set; }
        public decimal? Quantity { get; set; }
    }

    public class ProductDetails
    {
        public long SellerId { get; set; }
        public string ProductName { get; set; }
        public long ProductId { get; set; }
        public long? BatchNo { get; set; }
        public decimal? Quantity { get; set; }
        public string ReasonOfReturn { get; set; }
        /// <summary>
        /// The return reason is held both as text and as an optional id.
        /// </summary>
        public long? ReasonOfReturnId { get; set; }
    }
}
