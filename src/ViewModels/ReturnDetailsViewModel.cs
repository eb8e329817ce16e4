/*
 * Shows one return order. The header values come from the ReturnOrderListViewModel passed in, and
 * the item rows come from the return-order details API. The constructor stores that row and starts
 * GetReturnDetails without awaiting it, but only when online. GetReturnDetails covers the call
 * with a loading popup and copies the header fields only after a response arrives, so the page
 * shows nothing until then.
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
    public class ReturnDetailsViewModel : BaseViewModel

    {
        ReturnOrderListViewModel returnOrder;
        public List<ReturnOrderItemsDetails> listOfReturns;
        public string clientName;
        public string sellerName;
        public string salesExecutiveName;
        public string createdBy;
        public string returneOrderDate;
        public string status;


        /// <summary>
        /// Offline, returnOrder stays null and no property is ever set, so every header value and
        /// ListOfReturns stay null.
        /// </summary>
        public ReturnDetailsViewModel(ReturnOrderListViewModel _returnOrderListViewModel)
        {
            if (Settings.Instance.IsInternetAvailable())
            {
                returnOrder = _returnOrderListViewModel;
                GetReturnDetails();
            }
        }


        async void GetReturnDetails()
        {
            try
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new LoadingPopup());

                List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (list != null)
                {
                    if (list.Count != 0)
                    {
                        // A null or empty token skips the call, and the header is then not filled
                        // either.
                        if (!string.IsNullOrEmpty(list[0].Token))
                        {
                            if (Settings.Instance.IsInternetAvailable())
                            {
                                // IsDivisionRequest.Value throws when the flag is null, which
                                // lands in the catch and clears every popup.
                                var detailsResponse = await APIManager.Instance.GetReturnOrderDetailsByReturnOrderId(list[0].Token, returnOrder.Id, returnOrder.IsDivisionRequest.Value);
                                // Only the response itself is checked, not Data, so the header can
                                // be filled while ListOfReturns is set to null.
                                if (detailsResponse != null)
                                {
                                    ClientName = returnOrder.ClientName;
                                    SellerName = returnOrder.SellerName;
                                    SalesExecutiveName = returnOrder.SalesExecutiveName;
                                    CreatedBy = returnOrder.CreatedBy;
                                    ReturneOrderDate = returnOrder.ReturnOrderDate;
                                    Status = returnOrder.StatusName;

                                    ListOfReturns = detailsResponse.Data;
                                }
                            }
                        }
                    }
                }
                // Pops all popups rather than one, so any popup beneath the loading popup closes
                // too.
                if (Settings.Instance.IsPopupStackContains())
                {

                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }

                // Writes two console lines with no newline between them; only the second carries
                // the exception.
                Console.Write("ERROR AT ListOfExpensesPageViewModel");

                Console.Write("ERROR AT ListOfExpensesPageViewModel" + ex);
            }
        }

        public List<ReturnOrderItemsDetails> ListOfReturns
        {
            get
            {
                return listOfReturns;
            }
            set
            {
                listOfReturns = value;
                OnPropertyChanged("ListOfReturns");
            }
        }

        public string ClientName
        {
            get
            {
                return clientName;
            }
            set
            {
                clientName = value;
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

        public string SalesExecutiveName
        {
            get
            {
                return salesExecutiveName;
            }
            set
            {
                salesExecutiveName = value;
                OnPropertyChanged("SalesExecutiveName");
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

        public string ReturneOrderDate
        {
            get
            {
                return returneOrderDate;
            }
            set
            {
                returneOrderDate = value;
                OnPropertyChanged("ReturneOrderDate");
            }
        }

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
                OnPropertyChanged("Status");
            }
        }
    }
}
