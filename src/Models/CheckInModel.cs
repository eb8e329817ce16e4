/*
 * LiteDB models for check-ins: each CheckInModel holds a date, time, optional coordinates, on-time
 * and sync flags and the users along, and ListCheckInModel wraps the list together with a
 * start-route flag.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public partial class CheckInModel
    {
        [BsonId]
        public long Id { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }
        public List<AlongWithUserList> AlongWithUserList { get; set; }
        public decimal? Lat { get; set; }
        public decimal? Lng { get; set; }
        public bool? IsCheckInOnTime { get; set; }
        public bool? IsSynchOnTime { get; set; }
        public long? ModifiedBy { get; set; }
    }

    public class AlongWithUserList
    {
        [BsonId]
        public int Value { get; set; }
        public string Text { get; set; }
    }

    public partial class ListCheckInModel
    {
        /// <summary>
        /// Defaults to 1, so new wrappers share one id and a collection keeps one such document.
        /// </summary>
        [BsonId]
        public long bsonId { get; set; } = 1;
        public List<CheckInModel> ListOfCheckInModel { get; set; }

        public bool? IsStartRoute { get; set; }
    }
}
