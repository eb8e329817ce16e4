/*
 * A seller choice as a value and text pair, with its areas and divisions. AreaDivisionViewModel
 * links one area id to an optional division.
 */
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class SellerListModel
    {
        public long Value { get; set; }
        public string Text { get; set; }
        public bool? IsWellalor { get; set; }
        public List<AreaDivisionViewModel> AreaDivisionList { get; set; }
        public long? DivisionId { get; set; }
    }
    public class AreaDivisionViewModel
    {
        public long AreaId { get; set; }
        public long? DivisionId { get; set; }
    }
}
