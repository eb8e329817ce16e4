/*
 * Defines the offline visit payloads. The first is one bundle of shared lists and single objects,
 * which SyncingOfflineData splits into separate local collections. The second is one visit
 * document, keyed 1 by default, holding a date plus visit and route lists of the same item type.
 */
using LiteDB;
using System;
using System.Collections.Generic;
using ZenreVo.Helper;

namespace ZenreVo.Models
{
    public class MyVisitOfflineCommonDataModel
    {
        public WarningMessagesOfflineModel WarningMessages { get; set; }
        public List<DropDownListModel> CancellationReasonList{ get; set; }
        public List<AlongWithUserList> AlongWithUserList { get; set; }
        public ProductsModel ProductsData { get; set; }
        public List<ClientListModel> ClientList { get; set; }
        public List<AreaDepoModel> AreaDepoList { get; set; }
    }

    public class MyVisitOfflineDataModel
    {
        [BsonId]
        public long Id { get; set; } = 1;
        public DateTime Date { get; set; }

        public List<MyVisitsListModel> MyVisitsList { get; set; }
        public List<MyVisitsListModel> RouteList { get; set; }

    }

}
