/*
 * Holds a visit being added to a route, along with its client details, as a LiteDB document.
 */
using LiteDB;

namespace ZenreVo.Models
{
    public class AddVisitModel
    {
        /// <summary>
        /// New instances all get id 1, so a collection keeps at most one such record unless the id
        /// is changed.
        /// </summary>
        [BsonId]
        public long bsonId { get; set; } = 1;

        public long VisitId { get; set; }
        public long RouteId { get; set; }

        public long VisiteTypeId { get; set; }
        public long? ClientId { get; set; }
        public string ClientName { get; set; }
        public long? CancelReasonId { get; set; }
        public bool IsTechnicalVisit { get; set; }
        public string ClientAddress { get; set; }
        public long? CreatedBy { get; set; }
        public long? ModifiedBy { get; set; }


    }
}
