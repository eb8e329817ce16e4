/*
 * Carries a page number together with optional order and expected dates, a status id, a user id
 * and a client name.
 */
using System;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public partial class OrderRequestModel
    {
        public PagingParameterViewModel pagingParameterViewModel { get; set; }
        public DateTime? OrderDt { get; set; }
        public DateTime? ExpectedDt { get; set; }
        public long StatusId { get; set; }
        public long UserId { get; set; }
        public string clientName { get; set; }
    }
}
