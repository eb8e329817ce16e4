/*
 * Describes one locally kept pending-payment invoice, keyed by invoice number, with its dates held
 * as strings and both amounts as nullable decimals.
 */
using LiteDB;
using ZenreVo.Models;
namespace ZenreVo.LocalModel
{
    public class LocalClientPendingPaymentModel
    {
        [BsonId]
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        public string DeliveryDate { get; set; }
        public string PaymentDate { get; set; }
        public decimal? OrderAmount { get; set; }
        public decimal? OutstandingAmount { get; set; }
    }
}
