/*
 * Describes one client row returned by GetCollectionsByUserId, with the client's identity, contact
 * and tax details, pending amount and disposition.
 */
using System;

namespace ZenreVo.Models
{
    public partial class CollectionModel
    {
        public int Index { get; set; }
        public string InitChar { get; set; }
        public string Label { get; set; }

        public long ClientId { get; set; }
        public long UserId { get; set; }
        public string FirmName { get; set; }
        public string Address { get; set; }

        public string City { get; set; }

        public string Email { get; set; }

        public string CollectionNo { get; set; }
        /// <summary>
        /// PendingAmount is a string, so it must be parsed before any arithmetic.
        /// </summary>
        public string PendingAmount { get; set; }
        public string Currency { get; set; }
        public string ClientName { get; set; }
        public string GSTNo { get; set; }
        public long DispositionId { get; set; }
        public string DispositionName { get; set; }
    }
}
