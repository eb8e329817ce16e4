/*
 * Stores the whole expense header list as one LiteDB document, keyed 1 by default.
 */
using LiteDB;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class VisitExpensesViewModel
    {
        [BsonId]
        public long bsonId { get; set; } = 1;
        public List<VisitExpensesHeaderViewModel> VisitExpensesList { get; set; }
    }
}
