/*
 * Order request data: a header with client, seller, dates, status and an optional visit link, a
 * list of ProductOrder lines, and a LiteDB wrapper that holds a list of requests.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public class NewOrderRequestModel : BaseViewModel
    {
        /// <summary>
        /// This is the LiteDB key for local storage, and it is a separate field from Id.
        /// </summary>
        [BsonId]
        public long NewOrderRequestId { get; set; }
        public long ClientId { get; set; }
        public long Id { get; set; }
        public string EncryptionId { get; set; }
        public long UserId { get; set; }
        public DateTime? OrderDate { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public string Status { get; set; }
        public long? StatusId { get; set; }
        public List<ProductOrder> Details { get; set; }
        public long? Createdby { get; set; }
        public long? Updatedby { get; set; }
        public bool? IsDeleted { get; set; }
        public DateTime? CreatedDate { get; set; }
        public DateTime? UpdatedDate { get; set; }
        public bool? IsWellalor { get; set; }
        public long SellerId { get; set; }
        public long? VisitId { get; set; }
        public string Comment { get; set; }
    }
    public class ProductOrder
    {
        public long? Id { get; set; }
        public long? ProductId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Quantity is a decimal, while UnallocatedQuantity is a whole long.
        /// </summary>
        public decimal? Quantity { get; set; }
        public long? UnallocatedQuantity { get; set; }
        public long? DepotId { get; set; }
        public long? DivisionId { get; set; }
    }

    public partial class AddOrderViewModel
    {
        /// <summary>
        /// The key defaults to 1, so unless it is changed, every instance carries the same key.
        /// </summary>
        [BsonId]
        public long bsonId { get; set; } = 1;
        public List<NewOrderRequestModel> OrderList { get; set; }
    }

}
