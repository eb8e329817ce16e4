/*
 * Stores a whole list of leads as one LiteDB document whose key defaults to 1.
 */
using System.Collections.Generic;
using LiteDB;
using ZenreVo.Helper;

namespace ZenreVo.Models
{
    public class LeadListModel
    {
        [BsonId]
        public long bsonId { get; set; } = 1;
        public List<LeadsModel> lstLeadViewApiModel { get; set; }
    }
}
