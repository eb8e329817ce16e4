/*
 * Bundles lookup lists for offline use; specialization and client-type lists reuse
 * ClientListModel, and the sub-type list reuses AlongWithUserList.
 */
using System.Collections.Generic;
using LiteDB;

namespace ZenreVo.Models
{
    public class CommonListOffLineDataModel
    {
        public List<ClientListModel> SpecializationList { get; set; }

        public List<ClientListModel> ClientTypeList { get; set; }

        public List<AlongWithUserList> ClientSubTypeList { get; set; }

        public List<DropDownListModel> ModeOfTransportList { get; set; }

    }
}
