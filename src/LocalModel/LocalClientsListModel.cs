/*
 * A locally stored client list entry, keyed by client id, with its type, active order count and an
 * optional direct-client flag.
 */
using LiteDB;
using ZenreVo.Models;
namespace ZenreVo.LocalModel
{
    public class LocalClientsListModel
    {
        [BsonId]
        public long Id { get; set; }
        public string Name { get; set; }

        public string ClientType { get; set; }

        public int ActiveOrders { get; set; }

        public bool? IsDirectClient { get; set; }
    }
}
