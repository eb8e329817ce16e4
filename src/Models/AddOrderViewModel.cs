/*
 * Holds one order as a model that mixes header fields (client, depot, seller, chain, status) with
 * the fields of a single order line, and AddNewOrder posts it. The id properties go through
 * BaseViewModel.SetProperty, while names and amounts are plain auto-properties. TaxAmount and
 * TotalPrice are not stored; TransactionCalc recomputes them on every read from price, Quantity,
 * AppliedDiscount and TaxPercetage.
 */
using System;
using ZenreVo.Services;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public partial class AddOrderViewModel : BaseViewModel
    {
        long orderId;
        public long OrderId { get => orderId; set => SetProperty(ref orderId, value); }
        long clientid;
        public long ClientId { get => clientid; set => SetProperty(ref clientid, value); }

        public string ClientName { get; set; }
        long depoid;
        public long DepoId { get => depoid; set => SetProperty(ref depoid, value); }
        public string DepoName { get; set; }

        long editOrderId;
        public long EditOrderId { get => editOrderId; set => SetProperty(ref editOrderId, value); }
        long sellerid;
        public long SellerId { get => sellerid; set => SetProperty(ref sellerid, value); }
        public string SellerName { get; set; }
        long chainid;
        public long ChainId { get => chainid; set => SetProperty(ref chainid, value); }
        public string ChainName { get; set; }
        long statusid;
        public long StatusId { get => statusid; set => SetProperty(ref statusid, value); }
        public string StatusName { get; set; }
        public string CreatedBy { get; set; }

        public string PlaceofSupply { get; set; }
        public string LocationPlaceOfSupply { get; set; }
        public DateTime? CreatedDate { get; set; }
        public decimal TotalAmount { get; set; }
        public decimal? TotalTaxAmount { get; set; }
        public decimal Quantity { get; set; }
        public decimal FreeQuantity { get; set; }
        public string ProductName { get; set; }
        public string Specialization { get; set; }

        //-------Order item details---------
        public long OrderItemId { get; set; }
        public long ProductBatchId { get; set; }
        public decimal MRPPrice { get; set; }
        public decimal AppliedDiscount { get; set; }
        public bool IsFree { get; set; }
        public decimal TaxPercetage { get; set; }
        public DateTime ExpirtyDate { get; set; }
        /// <summary>
        /// Computed on each read, with nothing cached. For example, Price 100 and Quantity 3 give
        /// GetGST a base of 300, along with AppliedDiscount and TaxPercetage.
        /// </summary>
        public decimal TaxAmount
        {
            get { return TransactionCalc.GetGST(price * Quantity, AppliedDiscount, TaxPercetage); }
        }
        decimal price;
        public decimal Price
        {
            get { return price; }
            // The field is stored before TaxAmount is announced, because TaxAmount reads price.
            // Only TaxAmount is announced here, and setting Quantity, AppliedDiscount or
            // TaxPercetage announces nothing.
            set
            {
                SetProperty(ref price, value);
                OnPropertyChanged(nameof(TaxAmount));
            }
        }
        /// <summary>
        /// Uses the same base of price times Quantity as TaxAmount, but passes it to GetTotalGST
        /// instead.
        /// </summary>
        public decimal TotalPrice
        {
            get { return TransactionCalc.GetTotalGST(price * Quantity, AppliedDiscount, TaxPercetage); }
        }

        public bool IsDivision { get; set; }
    }

    public partial class OrderRequestModel
    {
        /// <summary>
        /// These fields page the OrderRequestModel body of GetOrderListByUserIdAndStatusId, and
        /// PageSize and PageNumber stay 0 unless they are set.
        /// </summary>
        public int PageSize { get; set; }
        public int PageNumber { get; set; }
        public string Keyword { get; set; }
    }
}
