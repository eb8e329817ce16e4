/*
 * Holds an offline snapshot of visits and routes as a single document whose key defaults to 1,
 * together with a Date for the snapshot.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.LocalModel
{
    public class LocalMyVisitOfflineDataModel
    {
        public DateTime Date { get; set; }

        [BsonId]
        public long Id { get; set; } = 1;
        public List<MyVisitsListModel> MyVisitsList { get; set; }
        public List<MyVisitsListModel> RouteList { get; set; }
    }
}
