/*
 * Shows one order. Six header strings are copied from the OrderModel the constructor receives, and
 * the item rows are loaded by GetOrderDetailsOrderedItems, which the constructor starts without
 * awaiting. Online, the rows come from the order-details API, keyed by the parsed SubOrderId and
 * the division flag. Offline, the order's own ProductOrders are mapped to the same row type with
 * AutoMapper. A loading popup covers the load and is removed on both the normal path and the
 * failure path.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class OrderDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing field for OrderDetails. The public fields below back the header properties;
        /// being fields, they raise no change notification when written directly.
        /// </summary>
        public List<ClientOrderDetailsItemListModel> _orderDetails;
        public string clientname;
        public string sellerName;
        public string createdBy;
        public string orderDate;
        public string expectedDeliveryDate;
        public string statusName;

        /// <summary>
        /// The header properties are set synchronously, so they are filled before the page binds.
        /// OrderDetails stays null until the load sets it.
        /// </summary>
        public OrderDetailViewModel(OrderModel orderdetail)
        {
            ClientName = orderdetail.ClientName;
            SellerName = orderdetail.SellerName;
            CreatedBy = orderdetail.CreatedBy;
            OrderDate = orderdetail.OrderDate;
            ExpectedDeliveryDate = orderdetail.ExpectedDeliveryDate;
            StatusName = orderdetail.StatusName;
            GetOrderDetailsOrderedItems(orderdetail);
        }


        private async void GetOrderDetailsOrderedItems(OrderModel orderdetail)
        {
            try
            {
                // The loading popup is pushed before any check and popped below once the rows are
                // set, or once no profile is found.
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new LoadingPopup());

                List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                if (list != null)
                {
                    if (list.Count != 0)
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            // long.Parse throws on a null or non-numeric SubOrderId, and
                            // IsDivisionOrder.Value throws when the flag is null. Either case
                            // lands in the catch.
                            var detailsResponse = await APIManager.Instance.GetOrderDetailsByOrderIdApi(list[0].Token, long.Parse(orderdetail.SubOrderId), orderdetail.IsDivisionOrder.Value);
                            // A null Data leaves OrderDetails null, so no rows are shown.
                            if (detailsResponse.Data != null)
                            {
                                OrderDetails = detailsResponse.Data;
                            }
                        }
                        else
                        {
                            // This offline branch runs only when a profile is stored. A null
                            // ProductOrders leaves OrderDetails null.
                            if (orderdetail.ProductOrders != null)
                            {

                                OrderDetails = AutoMapper.Mapper.Map<List<ProductOrder>, List<ClientOrderDetailsItemListModel>>(orderdetail.ProductOrders);
                            }
                        }
                    }
                }
                // Pops just one popup, the loading popup pushed above, with or without a stored
                // profile.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Application.Current.MainPage.Navigation);
                }
            }
            catch (Exception ex)
            {
                // On failure every popup is popped, not only the loading one.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }
                Console.WriteLine("Error at Collection list " + ex);
            }
        }
        public List<ClientOrderDetailsItemListModel> OrderDetails
        {
            get
            {

                return _orderDetails;
            }
            set
            {
                _orderDetails = value;
                OnPropertyChanged("OrderDetails");
            }
        }


        public string ClientName
        {
            get
            {

                return clientname;
            }
            set
            {
                clientname = value;
                OnPropertyChanged("ClientName");
            }
        }

        public string SellerName
        {
            get
            {

                return sellerName;
            }
            set
            {
                sellerName = value;
                OnPropertyChanged("SellerName");
            }
        }

        public string CreatedBy
        {
            get
            {

                return createdBy;
            }
            set
            {
                createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }

        public string OrderDate
        {
            get
            {

                return orderDate;
            }
            set
            {
                orderDate = value;
                OnPropertyChanged("OrderDate");
            }
        }

        public string ExpectedDeliveryDate
        {
            get
            {

                return expectedDeliveryDate;
            }
            set
            {
                expectedDeliveryDate = value;
                OnPropertyChanged("ExpectedDeliveryDate");
            }
        }

        public string StatusName
        {
            get
            {

                return statusName;
            }
            set
            {
                statusName = value;
                OnPropertyChanged("StatusName");
            }
        }
    }
}
