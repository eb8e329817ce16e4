/*
 * Models for payment collections: recorded collections, entries being added for a client, and the
 * payment modes to pick from.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public partial class CollectionModel
    {
        [BsonId]
        public int Id { get; set; }
        public string Name { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime? Date { get; set; }
        public decimal? Amount { get; set; }
        public string TransactionNo { get; set; }
        public string CollectionId { get; set; }
    }

    public class CollectionListModel
    {
        public List<AddCollectionModel> CollectionList { get; set; }
    }

    public class AddCollectionModel
    {
        /// <summary>
        /// The nullable ClientId is the LiteDB key, so a collection holds one entry per client id.
        /// </summary>
        [BsonId]
        public long? ClientId { get; set; }
        /// <summary>
        /// Invoice number is a long here but a string in CollectionModel.
        /// </summary>
        public long InvoiceNo { get; set; }
        public DateTime? ReceivedDate { get; set; }
        public long? ModeofPaymentId { get; set; }
        public decimal? Amount { get; set; }
        public DateTime? ClearanceDate { get; set; }
        public string TransactionNo { get; set; }
    }

    public class ModeOfPaymentModel
    {
        [BsonId]
        public int Value { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Nullable flag kept for each payment mode beside its value and text.
        /// </summary>
        public bool? IsClearanceDate { get; set; }
    }
}
