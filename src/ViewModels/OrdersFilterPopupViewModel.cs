/*
 * Backs the orders filter popup. The client name and the two dates entered in it are copied into
 * one OrderRequestModel as they are set, and SubmitOrderFilter sends that request to the order
 * list API. On a non-null result it opens AllOrdersPage with the returned orders on the detail
 * navigation stack, then closes every popup, including the loading popup it pushed first.
 * CancelClicked closes every popup without sending anything.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class OrdersFilterPopupViewModel : BaseViewModel
    {

        public List<OrderModel> ordersList;
        public string clientNametxt;

        /// <summary>
        /// These starting values are not copied into the request. ExpectedDt and OrderDt are set
        /// only when the ExpectedDate and OrderedDate setters run.
        /// </summary>
        public DateTime expectedDate = DateTime.Now;
        public DateTime orderedDate = DateTime.Now;
        /// <summary>
        /// Created once in the constructor and kept for the view model's lifetime, so each submit
        /// reuses every filter value set so far.
        /// </summary>
        private OrderRequestModel filterorders;

        public OrdersFilterPopupViewModel()
        {
            filterorders = new OrderRequestModel();
        }

        public ICommand CancelClicked
        {
            get
            {
                return new Command(async s =>
                {
                    if (Settings.Instance.IsPopupStackContains())
                    {

                        // Pops all popups, not only this one.
                        await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                    }
                });
            }
        }
        public ICommand SubmitOrderFilter
        {
            get
            {
                return new Command(async s =>
                {
                    try
                    {
                        await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new LoadingPopup());

                        List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                        if (list != null)
                        {
                            if (list.Count != 0)
                            {
                                if (Settings.Instance.IsInternetAvailable())
                                {
                                    // UserId, StatusId 0 and page 1 are written on every submit,
                                    // so each request asks for the first page with status 0,
                                    // whatever it held before.
                                    filterorders.UserId = list[0].UserId;
                                    filterorders.StatusId = 0;
                                    filterorders.pagingParameterViewModel = new PagingParameterViewModel() { pageNumber = 1 };

                                    var ordersResponse = await APIManager.Instance.GetOrderList(list[0].Token, filterorders);
                                    if (ordersResponse.Data != null)
                                    {
                                        OrdersList = ordersResponse.Data;
                                        // A MainPage that is not a MasterDetailPage, or a Detail
                                        // that is not a NavigationPage, gives null here. The
                                        // resulting null reference lands in the catch, which
                                        // clears the popups.
                                        var _mainPage = Application.Current.MainPage as MasterDetailPage;
                                        var navigationPage = _mainPage.Detail as NavigationPage;

                                        // The side menu is closed and its swipe gesture turned off
                                        // before AllOrdersPage is pushed. The popups are still
                                        // open at that point and are removed only after the push.
                                        _mainPage.IsPresented = false;
                                        _mainPage.IsGestureEnabled = false;
                                        await navigationPage.PushAsync(new AllOrdersPage(OrdersList));
                                    }

                                }
                            }
                        }
                        // Also reached when no profile is stored, the device is offline or Data is
                        // null. In those cases the popups close and no page opens.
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
                        Console.WriteLine("Errrrorrr : " + ex);
                    }
                });
            }
        }

        public List<OrderModel> OrdersList
        {
            get
            {

                return ordersList;
            }
            set
            {
                ordersList = value;
                OnPropertyChanged("OrdersList");
            }
        }

        public string ClientNametxt
        {
            get
            {

                return clientNametxt;
            }
            set
            {
                clientNametxt = value;
                // A null or empty name is written as none, so clearing the box drops the earlier
                // name from the request.
                if (!string.IsNullOrEmpty(value))
                {
                    filterorders.clientName = value;
                }
                else
                {
                    filterorders.clientName = null;
                }
                OnPropertyChanged("ClientNametxt");
            }
        }

        public DateTime ExpectedDate
        {
            get
            {


                return expectedDate;
            }
            set
            {
                expectedDate = value;
                filterorders.ExpectedDt = value;
                OnPropertyChanged("ExpectedDate");
            }
        }
        public DateTime OrderedDate
        {
            get
            {
                return orderedDate;
            }
            set
            {
                orderedDate = value;
                filterorders.OrderDt = value;
                OnPropertyChanged("OrderedDate");
            }
        }
    }
}
