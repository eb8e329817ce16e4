/*
 * Return-order data shapes: a wrapper around a list of return requests, a summary row for listing
 * returns, and a details holder with the returned items.
 */
using System.Collections.Generic;

namespace ZenreVo.Models
{
   public  class ReturnModel
    {
         public List<AddReturnOrderViewModel> lstAddReturnOrderViewModel { get; set; }
    }
    public class ReturnOrderListViewModel
    {
        public long Id { get; set; }
        public string ClientName { get; set; }
        public string ReturnOrderDate { get; set; }
        public string SellerName { get; set; }
        /// <summary>
        /// IsDivisionRequest is nullable, so null is distinct from false.
        /// </summary>
        public bool? IsDivisionRequest { get; set; }
        public string CreatedBy { get; set; }
        public string SalesExecutiveName { get; set; }
        public string StatusName { get; set; }
    }
    public class ReturnOrderDetailsViewModel
    {
        public List<ReturnOrderItemsDetails> ReturnOrderItemsDetails { get; set; }
    }
}
