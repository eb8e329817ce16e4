/*
 * Backs the tabbed order screen for one client. The constructor always loads active orders, then,
 * based on the client's IsDirectClient flag, loads either pending payments (direct clients) or
 * order history (others). These are unawaited async void calls that run side by side. Active
 * orders and order history come from the same API with different status arguments, and both write
 * the shared _clientActiveOrdersModel and the HQ, Division and CurrentOutStanding summary, so
 * whichever finishes last sets those. Each tab has a visible/no-data flag pair. Selecting an
 * active order opens its details page, and two commands open new order and new payment pages.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ZenreVo.Models;
using ZenreVo.Helper;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.Manager;
using AutoMapper;
using ZenreVo.LocalModel;

namespace ZenreVo.ViewModels
{
    public class ClientsOrdersTabbedPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The client whose orders are shown. Its Id is sent to the order and payment APIs, and the
        /// model itself is passed on to the details page.
        /// </summary>
        ClientsListModel _clientsListModel;
        /// <summary>
        /// Holds the last successful active-order or history response. It starts as an empty model,
        /// so it is not null before a load succeeds.
        /// </summary>
        ClientActiveOrdersModel _clientActiveOrdersModel;

        public ClientOrderHeaderViewModel _selectedActiveOrder;

        public ObservableCollection<ClientOrderHeaderViewModel> _activeOrdersList;
        public ObservableCollection<ClientPendingPaymentModel> _pendingPaymentsList;
        public ObservableCollection<ClientOrderHeaderViewModel> _orderHistoryList;

        /// <summary>
        /// Summary fields start as empty strings and zero, and keep those values when offline or
        /// when no orders are returned.
        /// </summary>
        public string _HQ = string.Empty;
        public string _division = string.Empty;
        public decimal? _currentOutStanding = 0;

        /// <summary>
        /// Each visible flag starts true and each no-data flag false; the load methods only ever
        /// flip them to hidden and no-data.
        /// </summary>
        public bool _isActiveOrderListVisible = true;
        public bool _isNoDataFoundActive = false;

        public bool _isOrderHistoryListVisible = true;
        public bool _isNoDataFoundOrderHistory = false;

        public bool _isPendingPaymentListVisible = true;
        public bool _isNoDataFoundPendingPayment = false;


        public ClientsOrdersTabbedPageViewModel(ClientsListModel clientsListModel, string callingFrom)
        {
            _clientsListModel = clientsListModel;
            // Collections are created before any load starts, so every tab binds to an empty list
            // instead of null.
            ActiveOrdersList = new ObservableCollection<ClientOrderHeaderViewModel>();
            PendingPaymentsList = new ObservableCollection<ClientPendingPaymentModel>();
            OrderHistoryList = new ObservableCollection<ClientOrderHeaderViewModel>();
            _clientActiveOrdersModel = new ClientActiveOrdersModel();

            // Both branches call GetActiveOrders first, but since neither call is awaited, the two
            // requests overlap.
            if (Convert.ToBoolean(clientsListModel.IsDirectClient))
            {
                GetActiveOrders();
                GetPendingPayments();
            }
            else
            {
                GetActiveOrders();
                GetOrderHistory();
            }
        }

        #region "Private"

        public async void GetActiveOrders()
        {
            try
            {
                // GetActiveOrders and GetPendingPayments each push their own LoadingPopup and pop
                // one at the end. When both run, two popups are stacked, and both are gone once
                // both loads finish.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    // Without a stored profile token the request is skipped, and the tab keeps the
                    // empty list with its default flags.
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        // Passes the client id, the user's UserId and a status of 0;
                        // GetOrderHistory calls the same API with
                        // MyVisitStatus.DispatchedAndDelivered instead.
                        ApiResponseModel<ClientActiveOrdersModel> response = await APIManager.Instance.GetActiveOrdersByClientIdApi(users[0].Token, _clientsListModel.Id, users[0].UserId, 0);
                        if (response != null && response.StatusCode == (int)StatusCode.Success)
                        {
                            // A null ClientOrderList counts as no data.
                            if (response.Data != null && response.Data.ClientOrderList?.Count > 0)
                            {
                                // Stores the whole response so its ClientOrderList feeds the tab,
                                // then copies the summary: HQ and Division come from the
                                // response's HQList and DivisionList.
                                _clientActiveOrdersModel = response.Data;
                                ActiveOrdersList = new ObservableCollection<ClientOrderHeaderViewModel>(_clientActiveOrdersModel.ClientOrderList);
                                HQ = response.Data.HQList;
                                Division = response.Data.DivisionList;
                                CurrentOutStanding = response.Data.CurrentOutStanding;
                            }
                            else
                            {
                                // Both an empty list and a failed or null response show the
                                // no-data state, for this tab only.
                                IsActiveOrderListVisible = false;
                                IsNoDataFoundActive = true;
                            }
                        }
                        else
                        {
                            IsActiveOrderListVisible = false;
                            IsNoDataFoundActive = true;
                        }
                    }
                }

                // Offline, nothing is loaded, so only the popup is removed and the tab shows the
                // empty list with default flags.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    // On an exception every popup is cleared, including a loading popup pushed by
                    // the other concurrent load.
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }



        public async void GetOrderHistory()
        {
            try
            {
                // Unlike the other two loads, this one pushes and pops no LoadingPopup on its
                // normal path.
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        ApiResponseModel<ClientActiveOrdersModel> response = await APIManager.Instance.GetActiveOrdersByClientIdApi(users[0].Token, _clientsListModel.Id, users[0].UserId, MyVisitStatus.DispatchedAndDelivered);
                        if (response != null && response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.ClientOrderList?.Count > 0)
                            {
                                // Overwrites the same shared model and summary fields that
                                // GetActiveOrders sets. The HQ, Division and outstanding amount
                                // shown therefore come from whichever of the two responses arrives
                                // last.
                                _clientActiveOrdersModel = response.Data;
                                OrderHistoryList = new ObservableCollection<ClientOrderHeaderViewModel>(_clientActiveOrdersModel.ClientOrderList);
                                HQ = response.Data.HQList;
                                Division = response.Data.DivisionList;
                                CurrentOutStanding = response.Data.CurrentOutStanding;
                            }
                            else
                            {
                                // Empty history and a failed or null response both switch only the
                                // history tab to no-data.
                                IsOrderHistoryListVisible = false;
                                IsNoDataFoundOrderHistory = true;
                            }
                        }
                        else
                        {
                            IsOrderHistoryListVisible = false;
                            IsNoDataFoundOrderHistory = true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Its catch still clears all popups, which can close the loading popup of an
                // active-orders load that is still running.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }

        public async void GetPendingPayments()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        // Pending payments are requested by client id alone, with no user id or
                        // status.
                        ApiResponseModel<List<ClientPendingPaymentModel>> response = await APIManager.Instance.GetPendingPaymentByClientIdApi(users[0].Token, _clientsListModel.Id);
                        if (response != null && response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                // Unlike the order loads, this does not touch the HQ, Division or
                                // CurrentOutStanding summary.
                                PendingPaymentsList = new ObservableCollection<ClientPendingPaymentModel>(response.Data);
                            }
                            else
                            {
                                IsPendingPaymentListVisible = false;
                                IsNoDataFoundPendingPayment = true;
                            }
                        }
                        else
                        {
                            IsPendingPaymentListVisible = false;
                            IsNoDataFoundPendingPayment = true;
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
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }
        #endregion

        #region "public Commands"

        /// <summary>
        /// The getter creates a new Command on each read. The command closes the master menu,
        /// disables its swipe gesture and pushes the new order page on the detail NavigationPage.
        /// The casts expect MainPage to be a MasterDetailPage whose Detail is a NavigationPage.
        /// </summary>
        public ICommand OpenAddNewOrderPageCommand
        {
            get
            {
                return new Command(async s =>
                {
                    var mainPage = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage curnavPage = mainPage.Detail as NavigationPage;
                    mainPage.IsPresented = false;
                    mainPage.IsGestureEnabled = false;
                    await curnavPage.PushAsync(new Views.NewsOrderPage());
                });
            }
        }

        public ICommand OpenAddNewPaymentPageCommand
        {
            get
            {
                return new Command(async s =>
                {
                    var mainPage = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage curnavPage = mainPage.Detail as NavigationPage;
                    mainPage.IsPresented = false;
                    mainPage.IsGestureEnabled = false;
                    // Passes null to NewCollectionPage; the current client is not handed on.
                    await curnavPage.PushAsync(new Views.NewCollectionPage(null));
                });
            }
        }


        #endregion

        #region "PublicProperties" 

        /// <summary>
        /// The setter opens the details page before storing the value; assigning null only stores
        /// it and opens nothing.
        /// </summary>
        public ClientOrderHeaderViewModel SelectedActiveOrder
        {
            get
            {
                return _selectedActiveOrder;
            }
            set
            {

                if (value != null)
                {
                    // OrderDetails is async void and not awaited, so the value is stored and the
                    // change raised while navigation is still under way.
                    OrderDetails(value);
                }
                _selectedActiveOrder = value;
                OnPropertyChanged("SelectedActiveOrder");
            }
        }

        /// <summary>
        /// Pushes ClientOrderDetailsPage for the chosen order with this client, after closing the
        /// master menu and disabling its gesture. Any exception, such as a failed cast of MainPage
        /// or Detail leaving a null, is caught by the empty catch, and no page opens.
        /// </summary>
        public async void OrderDetails(ClientOrderHeaderViewModel selectedItem)
        {
            try
            {
                var mainPage = Application.Current.MainPage as MasterDetailPage;
                NavigationPage curnavPage = mainPage.Detail as NavigationPage;
                mainPage.IsPresented = false;
                mainPage.IsGestureEnabled = false;
                await curnavPage.PushAsync(new Views.ClientOrderDetailsPage(selectedItem, _clientsListModel) { Title = "Order Details" });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Each setter raises OnPropertyChanged with a literal name matching the property, and
        /// bindings depend on those strings.
        /// </summary>
        public ObservableCollection<ClientOrderHeaderViewModel> ActiveOrdersList
        {
            get
            {
                return _activeOrdersList;
            }
            set
            {
                _activeOrdersList = value;
                OnPropertyChanged("ActiveOrdersList");
            }
        }

        public ObservableCollection<ClientPendingPaymentModel> PendingPaymentsList
        {
            get
            {
                return _pendingPaymentsList;
            }
            set
            {
                _pendingPaymentsList = value;
                OnPropertyChanged("PendingPaymentsList");
            }
        }

        public ObservableCollection<ClientOrderHeaderViewModel> OrderHistoryList
        {
            get
            {
                return _orderHistoryList;
            }
            set
            {
                _orderHistoryList = value;
                OnPropertyChanged("OrderHistoryList");
            }
        }

        public string HQ
        {
            get
            {
                return _HQ;
            }
            set
            {
                _HQ = value;
                OnPropertyChanged("HQ");
            }
        }

        public string Division
        {
            get
            {
                return _division;
            }
            set
            {
                _division = value;
                OnPropertyChanged("Division");
            }
        }

        /// <summary>
        /// Nullable: a response can set it to null, replacing the initial 0.
        /// </summary>
        public decimal? CurrentOutStanding
        {
            get
            {
                return _currentOutStanding;
            }
            set
            {
                _currentOutStanding = value;
                OnPropertyChanged("CurrentOutStanding");
            }
        }

        public bool IsActiveOrderListVisible
        {
            get
            {
                return _isActiveOrderListVisible;
            }
            set
            {
                _isActiveOrderListVisible = value;
                OnPropertyChanged("IsActiveOrderListVisible");
            }
        }

        public bool IsNoDataFoundActive
        {
            get
            {
                return _isNoDataFoundActive;
            }
            set
            {
                _isNoDataFoundActive = value;
                OnPropertyChanged("IsNoDataFoundActive");
            }
        }


        public bool IsOrderHistoryListVisible
        {
            get
            {
                return _isOrderHistoryListVisible;
            }
            set
            {
                _isOrderHistoryListVisible = value;
                OnPropertyChanged("IsOrderHistoryListVisible");
            }
        }

        public bool IsNoDataFoundOrderHistory
        {
            get
            {
                return _isNoDataFoundOrderHistory;
            }
            set
            {
                _isNoDataFoundOrderHistory = value;
                OnPropertyChanged("IsNoDataFoundOrderHistory");
            }
        }

        public bool IsPendingPaymentListVisible
        {
            get
            {
                return _isPendingPaymentListVisible;
            }
            set
            {
                _isPendingPaymentListVisible = value;
                OnPropertyChanged("IsPendingPaymentListVisible");
            }
        }

        /// <summary>
        /// Like the other flag pairs, these are set only by the loader for their own tab, here
        /// GetPendingPayments.
        /// </summary>
        public bool IsNoDataFoundPendingPayment
        {
            get
            {
                return _isNoDataFoundPendingPayment;
            }
            set
            {
                _isNoDataFoundPendingPayment = value;
                OnPropertyChanged("IsNoDataFoundPendingPayment");
            }
        }
        #endregion
    }
}
