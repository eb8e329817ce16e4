/*
 * Collects the data of one visit in one object: the route, the client and the cancel reason; the
 * check-in position; flags for on-time check-in, check-out and their syncs; the along-with users;
 * stock, orders and order details; discussed items, samples and gifts; the minutes text; photos;
 * and the follow-up and check-out times.
 */
using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class OfflineVisitDetailsModel
    {
        public long RouteId { get; set; }
        public long? CancelReasonId { get; set; }
        public long? ClientId { get; set; }
        public string ClientName { get; set; }
        public bool IsTechnicalVisit { get; set; }
        public DateTime? Date { get; set; }
        public List<AlongWithUserList> AlongWithUserList { get; set; }
        /// <summary>
        /// Position is stored as nullable decimals, so a missing fix stays null rather than zero.
        /// </summary>
        public decimal? Lat { get; set; }
        public decimal? Lng { get; set; }
        public bool? IsCheckInOnTime { get; set; }
        public bool? IsSynchOnTime { get; set; }
        public long? CreatedBy { get; set; }
        public long? ModifiedBy { get; set; }
        public bool? IsCheckOutOnTime { get; set; }
        public bool? IsCheckOutSynchOnTime { get; set; }
        public List<StockDetailsViewModel> StockDetailsList { get; set; }
        public List<NewOrderRequestModel> OrderItemsList { get; set; }
        public List<ClientOrderDetailsItemListModel> OrderDetailsList { get; set; }
        public List<DiscussedItemViewModel> DiscussedItemList { get; set; }
        public List<SampleProductViewModel> SampleProductList { get; set; }
        public List<GiftsViewModel> GiftsList { get; set; }
        public string MOM { get; set; }
        public List<UploadPhotosViewModel> UploadPhotos { get; set; }
        public DateTime? FollowUpDate { get; set; }
        public DateTime? CheckOutTime { get; set; }

    }
}
