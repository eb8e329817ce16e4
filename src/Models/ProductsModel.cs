/*
 * Lookup lists tied to one visit, stored in LiteDB with VisitId as the key. They cover products,
 * sellers, and dropdown lists for samples, discussed items, gifts and types.
 */
using LiteDB;
using System.Collections.Generic;

namespace ZenreVo.Models
{
    public class ProductsModel
    {
        [BsonId]
        public long VisitId { get; set; }
        public List<ProductListModel> ProductList { get; set; }
        public List<DropDownListModel> SampleProductList { get; set; }
        public List<DropDownListModel> DiscussedItemList { get; set; }
        public List<DropDownListModel> GiftList { get; set; }
        public List<DropDownListModel> ProductTypeList { get; set; }
        public List<SellerListModel> SellerList { get; set; }
        public List<DropDownListModel> DiscussedItemTypeList { get; set; }
    }
}
