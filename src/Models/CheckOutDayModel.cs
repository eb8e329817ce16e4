/*
 * LiteDB record for ending a day's trip, holding the route and detail ids, checkout time, remark,
 * optional coordinates and flags for on-time checkout and sync.
 */
using LiteDB;
using System;

namespace ZenreVo.Models
{
    public class CheckOutDayModel
    {
        [BsonId]
        public int basonId { get; set; }
        public long MTPDetailId { get; set; }
        public long RouteId { get; set; }
        public bool? IsCheckOutOnTime { get; set; }
        public bool? IsCheckOutSynchOnTime { get; set; }
        public string EndTripRemark { get; set; }
        public DateTime? CheckOutTime { get; set; }
        public long? ModifiedBy { get; set; }
        public decimal? Lat { get; set; }
        public decimal? Lng { get; set; }
    }
}
