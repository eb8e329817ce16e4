using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Backs the order tabs (all, pending, dispatched) and the filtered results page: loads the
    /// user's orders of one status, opens an order's details, the new order page and the filter.
    /// </summary>
    public class AllOrdersViewModel : BaseViewModel
    {
        bool _isRefreshing;
        bool _isListEnable = true;
        public List<OrderModel> ordersList;
        public OrderModel orderSelected;

        /// <summary>
        /// Status of the orders listed; 0 lists orders of every status.
        /// </summary>
        private long _statusId;

        /// <summary>
        /// Used by the tabbed orders page for its toolbar filter button only: loads nothing, each
        /// tab binds its own view model.
        /// </summary>
        public AllOrdersViewModel(bool isOrderPage)
        {
        }

        /// <summary>
        /// Loads the orders of the given status (0 all, 2 pending, 10 dispatched and delivered).
        /// </summary>
        public AllOrdersViewModel(int statusId)
        {
            _statusId = statusId;
            GetOrderList();
        }

        /// <summary>
        /// Shows the orders the filter popup fetched; nothing is loaded until a refresh, which
        /// then lists orders of every status.
        /// </summary>
        public AllOrdersViewModel(List<OrderModel> filteredOrdersList)
        {
            _statusId = 0;
            OrdersList = filteredOrdersList;
        }

        /// <summary>
        /// Online, the first page of the user's orders of this status comes from the server.
        /// Offline, the orders saved on this device ("AllOrdersList") are shown instead.
        /// </summary>
        public async void GetOrderList()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                if (user != null && user.Count != 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        OrderRequestModel requestModel = new OrderRequestModel
                        {
                            UserId = user[0].UserId,
                            StatusId = _statusId,
                            pagingParameterViewModel = new PagingParameterViewModel { pageNumber = 1 }
                        };
                        var response = await APIManager.Instance.GetOrderList(user[0].Token, requestModel);
                        // A failed call (null) or a null Data leaves the previous list in place.
                        if (response != null && response.Data != null)
                        {
                            OrdersList = response.Data;
                        }
                    }
                    else
                    {
                        var localOrders = LocalManager<OrderListModel>.Instance.ReadListOfData("AllOrdersList").FirstOrDefault();
                        if (localOrders != null && localOrders.OrdersList != null)
                        {
                            // An order saved offline has no status yet and counts as pending.
                            OrdersList = _statusId == 0 ? localOrders.OrdersList : localOrders.OrdersList.Where(o => o.StatusId == _statusId || (o.StatusId == null && _statusId == MyVisitStatus.Pending)).ToList();
                        }
                    }
                }

                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at order list " + ex);
            }
        }

        public ICommand RefreshCommandPendingOrder
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    GetOrderList();
                    // GetOrderList cannot be awaited, so the spinner stays on for a fixed second.
                    await Task.Delay(1000);
                    IsRefreshing = false;
                });
            }
        }

        public ICommand OpenNewOrderPageCommand
        {
            get
            {
                return new Command(async s =>
                {
                    // Assumes MainPage is a MasterDetailPage whose Detail is a NavigationPage.
                    var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
                    NavigationPage navigationPage = (NavigationPage)masterDetailPage.Detail;
                    masterDetailPage.IsPresented = false;
                    masterDetailPage.IsGestureEnabled = false;
                    // Blocks a second tap while the page is being pushed.
                    IsListEnable = false;
                    await navigationPage.PushAsync(new NewsOrderPage());
                    IsListEnable = true;
                });
            }
        }

        public ICommand FilterCommand
        {
            get
            {
                return new Command(async s =>
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new OrdersFilterPopup());
                });
            }
        }

        /// <summary>
        /// Assumes MainPage is a MasterDetailPage whose Detail is a NavigationPage; the menu is
        /// closed and its swipe gesture turned off before the push.
        /// </summary>
        async void OpenOrderDetailPage(OrderModel value)
        {
            var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
            NavigationPage navigationPage = (NavigationPage)masterDetailPage.Detail;
            masterDetailPage.IsPresented = false;
            masterDetailPage.IsGestureEnabled = false;
            await navigationPage.PushAsync(new OrderDetailPage(value));
        }

        #region DataBinding Properties

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public bool IsListEnable
        {
            get { return _isListEnable; }
            set
            {
                _isListEnable = value;
                OnPropertyChanged("IsListEnable");
            }
        }

        public List<OrderModel> OrdersList
        {
            get { return ordersList; }
            set
            {
                ordersList = value;
                OnPropertyChanged("OrdersList");
            }
        }

        public OrderModel OrderSelected
        {
            get { return orderSelected; }
            set
            {
                orderSelected = value;
                // Setting null, as the page does to clear the highlight, opens nothing.
                if (value != null)
                    OpenOrderDetailPage(value);
                OnPropertyChanged("OrderSelected");
            }
        }

        #endregion
    }
}
