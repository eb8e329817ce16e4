/*
 * Models for checking out of a visit and the details captured during it.
 * CheckOutVisitViewModelMain keeps a list of visit checkouts under one fixed LiteDB id. Each
 * CheckOutVisitViewModel bundles timing flags with stock, ordered, discussed, sampled and gifted
 * products, meeting notes, photos and a follow-up date. ItemViewModel and UploadPhotosViewModel
 * raise change notifications through BaseViewModel, while the other item types use plain
 * properties.
 */
using System;
using System.Collections.Generic;
using LiteDB;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public class CheckOutVisitViewModelMain
    {
        /// <summary>
        /// Defaults to 1, so new instances share one id and a collection holds at most one such
        /// document.
        /// </summary>
        [BsonId]
        public long BsonId { get; set; } = 1;
        public List<CheckOutVisitViewModel> checkOutVisitDetail { get; set; }
    }
    public class CheckOutVisitViewModel
    {
        public long VisitId { get; set; }
        public DateTime Date { get; set; }
        public TimeSpan Time { get; set; }
        public bool? IsCheckOutOnTime { get; set; }
        public bool? IsCheckOutSynchOnTime { get; set; }

        public List<StockDetailsViewModel> StockDetailsList { get; set; }
        public List<ItemViewModel> ItemsList { get; set; }
        public List<NewOrderRequestModel> OrderItemsList { get; set; }
        public List<ClientOrderDetailsItemListModel> OrderDetailsList { get; set; }
        public List<DiscussedItemViewModel> DiscussedItemList { get; set; }
        public List<SampleProductViewModel> SampleProductList { get; set; }
        public List<GiftsViewModel> GiftsList { get; set; }
        /// <summary>
        /// Notes are kept as a plain string here, not as the MOMViewModel type below.
        /// </summary>
        public String MOM { get; set; }
        public List<UploadPhotosViewModel> UploadPhotos { get; set; }
        public DateTime? FollowUpDate { get; set; }

        public long? CreatedBy { get; set; }
        public long? ModifiedBy { get; set; }

        public DateTime? CheckOutTime { get; set; }
    }

    /// <summary>
    /// IsAddVisible here is a plain auto-property, so changing it sends no change notification; the
    /// same holds for the discussed, sample and gift models.
    /// </summary>
    public class StockDetailsViewModel
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Stock { get; set; }
        public bool IsAddVisible { get; set; }
    }

    public class ItemViewModel : BaseViewModel
    {
        public long SellerId { get; set; }
        public string SellerName { get; set; }
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        public decimal Price { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Starts true, unlike the photo model's flag, which starts false.
        /// </summary>
        bool _isAddVisible = true;
        public bool IsAddVisible
        {
            get { return _isAddVisible; }
            // Stores the value, then calls OnPropertyChanged with the property name so bound views
            // can refresh.
            set { _isAddVisible = value; OnPropertyChanged(nameof(IsAddVisible)); }
        }
        public long? DepotId { get; set; }
        public long? DivisionId { get; set; }
    }

    public class DiscussedItemViewModel
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public long DiscussedItemTypeId { get; set; }
        public string DiscussedItemType { get; set; }
        public bool IsAddVisible { get; set; }
    }

    public class SampleProductViewModel
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// BatchId is optional, so a sample can be recorded without a batch.
        /// </summary>
        public long? BatchId { get; set; }
        public bool IsAddVisible { get; set; }
    }

    public class GiftsViewModel
    {
        public long ProductId { get; set; }
        public string ProductName { get; set; }
        public decimal Quantity { get; set; }
        public long? BatchId { get; set; }
        public bool IsAddVisible { get; set; }
    }


    public class MOMViewModel
    {
        public string Comments { get; set; }
    }

    public class UploadPhotosViewModel : BaseViewModel
    {
        string _image;
        /// <summary>
        /// File name and URL are plain properties; only Image and IsAddVisible notify on change.
        /// </summary>
        public string ImageFileName { get; set; }
        public string ImageURL { get; set; }
        public string Image { get { return _image; } set { _image = value; OnPropertyChanged(nameof(Image)); } }
        bool _isAddVisible;
        public bool IsAddVisible { get { return _isAddVisible; } set { _isAddVisible = value; OnPropertyChanged(nameof(IsAddVisible)); } }
    }
}
