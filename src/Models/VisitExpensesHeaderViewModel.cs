/*
 * An expense header stored in LiteDB keyed by RouteId rather than Id. It holds nullable amounts,
 * creator and modifier user ids, a status, a remark and a title, plus its list of transport detail
 * rows.
 */
using LiteDB;
using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class VisitExpensesHeaderViewModel
    {
        [BsonId]
        public long RouteId { get; set; }
        /// <summary>
        /// Id is a plain field here; only RouteId is the document key.
        /// </summary>
        public long Id { get; set; }
        public long UserId { get; set; }
        public DateTime? Date { get; set; }
        public decimal? HeadQuarterFare { get; set; }
        public decimal? Ex_HeadQuarterFare { get; set; }
        public decimal? OutStanding { get; set; }
        public decimal? Misc { get; set; }
        public decimal? Phone { get; set; }
        public decimal? Other { get; set; }
        public long? CreatedBy { get; set; }
        public long? ModifiedBy { get; set; }
        public long? StatusId { get; set; }
        public string Remark { get; set; }
        public string ReasonTitle { get; set; }
        public List<VisitExpensesDetailsViewModel> ExpensesDetailsList { get; set; }
    }
    
}
