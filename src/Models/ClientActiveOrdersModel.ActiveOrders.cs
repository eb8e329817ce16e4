using System;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    /// <summary>
    /// This wraps the active-order list that GetOrdersByClientId returns for one client.
    /// </summary>
    public partial class ClientActiveOrdersModel
    {
        public List<ActiveOrderListViewModel> OrderList { get; set; }
    }

    /// <summary>
    /// One active order of a client; nothing reads its members.
    /// </summary>
    public class ActiveOrderListViewModel
    {
    }

    public partial class ClientOrderDetailsItemListModel
    {
        public string ProductName { get; set; }
        public string BatchNo { get; set; }
        public DateTime ExpirtyDate { get; set; }

    }
}
