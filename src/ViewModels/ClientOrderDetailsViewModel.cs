/*
 * Backs the details screen of one client order. The constructor copies the chosen order's header
 * fields and the client's name into bindable properties, then starts loading the order's line
 * items. That load is an async void call the constructor does not await, so the page binds to an
 * empty list first and picks up the fetched items when OrderedItemsList is replaced and raises its
 * change event. Online results are written to a local cache keyed by the order id, which the
 * offline path reads back. Two flags switch the view between the item list and a no-data state.
 */
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class ClientOrderDetailsViewModel : BaseViewModel
    {
        /// <summary>
        /// The selected order's header: its Id keys both the API request and the local cache
        /// collection, and its IsDivisionOrder value is sent with the request.
        /// </summary>
        private ClientOrderHeaderViewModel _clientOrderHeaderViewModel;
        private ClientsListModel _clientsListModel;
        public ObservableCollection<ClientOrderDetailsItemListModel> _orderedItemsList;
        /// <summary>
        /// By default the list is shown and the no-data message hidden; only the loading method
        /// changes these, and only toward the no-data state.
        /// </summary>
        public bool _isNoDataFound = false;
        public bool _isOrderedItemVisible = true;

        public string _clientName;
        /// <summary>
        /// The constructor always overwrites this placeholder with the header's SellerName, even
        /// when that is null.
        /// </summary>
        public string _sellerName = "Seller Name is empty";
        public string _createdBy;
        public string _orderedOn;
        public string _expectedDeliveryOn;
        public string _currentStatus;

        public ClientOrderDetailsViewModel(ClientOrderHeaderViewModel clientOrderHeaderViewModel, ClientsListModel clientsListModel)
        {
            this._clientOrderHeaderViewModel = clientOrderHeaderViewModel;
            this._clientsListModel = clientsListModel;
            // Assigned before the load starts, so bindings see an empty collection rather than
            // null while the request is pending.
            OrderedItemsList = new ObservableCollection<ClientOrderDetailsItemListModel>();
            ClientName = clientsListModel.Name;
            SellerName = clientOrderHeaderViewModel.SellerName;
            CreatedBy = clientOrderHeaderViewModel.CreatedBy;
            OrderedOn = clientOrderHeaderViewModel.OrderDate;
            ExpectedDeliveryOn = clientOrderHeaderViewModel.ExpectedDeliveryDate;
            CurrentStatus = clientOrderHeaderViewModel.StatusName;
            // Not awaited: the constructor returns at once, and the items, flags and popup are
            // updated later by the async method.
            GetOrderDetailsByOrderId();
        }



        #region "Private"
        /// <summary>
        /// Online, it fetches the items and replaces this order's offline cache. Offline, it reads
        /// the set last cached for this order, keyed by its id. The loading popup is
        /// pushed first and popped on every path that reaches the end or the catch.
        /// </summary>
        public async void GetOrderDetailsByOrderId()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    // The token comes from the first stored user profile. With no profile or an
                    // empty token nothing is fetched, and the list stays empty with the default
                    // flags.
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        ApiResponseModel<List<ClientOrderDetailsItemListModel>> response = await APIManager.Instance.GetOrderDetailsByOrderIdApi(users[0].Token, _clientOrderHeaderViewModel.Id, Convert.ToBoolean(_clientOrderHeaderViewModel.IsDivisionOrder));
                        if (response != null && response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                // Replacing the whole collection, rather than adding to it, raises
                                // a single OrderedItemsList change for the bound list.
                                OrderedItemsList = new ObservableCollection<ClientOrderDetailsItemListModel>(response.Data);

                                // Clears this order's cache collection before refilling it, so
                                // afterwards it holds only this response's items and none from an
                                // earlier fetch. For example, order 42 uses the collection
                                // "ClientOrderDetailItemList42".
                                LocalManager<LocalClientOrderDetailsItemListModel>.Instance.DeleteCollection("ClientOrderDetailItemList" + _clientOrderHeaderViewModel.Id);
                                foreach (var item in OrderedItemsList)
                                {
                                    // Each item is converted with AutoMapper's static Mapper,
                                    // which needs a mapping between these two types configured
                                    // before this runs.
                                    LocalClientOrderDetailsItemListModel localDataobj = AutoMapper.Mapper.Map<ClientOrderDetailsItemListModel, LocalClientOrderDetailsItemListModel>(item);
                                    LocalManager<LocalClientOrderDetailsItemListModel>.Instance.SaveData(localDataobj, "ClientOrderDetailItemList" + _clientOrderHeaderViewModel.Id);
                                }
                            }
                            else
                            {
                                // A successful call with no items and a failed or null response
                                // both end in the no-data state, and the cached items for the
                                // order are left as they were.
                                IsNoDataFound = true;
                                IsOrderedItemListVisible = false;
                            }
                        }
                        else
                        {
                            IsNoDataFound = true;
                            IsOrderedItemListVisible = false;
                        }
                    }
                }
                else
                {
                    // Offline, a missing or empty cache leaves the empty list and default flags,
                    // so the no-data message is not shown in that case.
                    List<ClientOrderDetailsItemListModel> OrderedItemslocalList = LocalManager<ClientOrderDetailsItemListModel>.Instance.ReadListOfData("ClientOrderDetailItemList" + _clientOrderHeaderViewModel.Id);
                    if (OrderedItemslocalList != null && OrderedItemslocalList.Count > 0)
                    {
                        OrderedItemsList = new ObservableCollection<ClientOrderDetailsItemListModel>(OrderedItemslocalList);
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
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                // After logging, the list keeps whatever it held when the exception was thrown.
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }

        #endregion

        #region "Public Properties"
        /// <summary>
        /// Each setter raises OnPropertyChanged with a literal name, which must match the property
        /// name for bindings to update.
        /// </summary>
        public ObservableCollection<ClientOrderDetailsItemListModel> OrderedItemsList
        {
            get
            {
                return _orderedItemsList;
            }
            set
            {
                _orderedItemsList = value;
                OnPropertyChanged("OrderedItemsList");
            }
        }

        public bool IsNoDataFound
        {
            get
            {
                return _isNoDataFound;
            }
            set
            {
                _isNoDataFound = value;
                OnPropertyChanged("IsNoDataFound");
            }
        }
        public bool IsOrderedItemListVisible
        {
            get
            {
                return _isOrderedItemVisible;
            }
            set
            {
                _isOrderedItemVisible = value;
                OnPropertyChanged("IsOrderedItemListVisible");
            }
        }

        public string ClientName
        {
            get
            {
                return _clientName;
            }
            set
            {
                _clientName = value;
                OnPropertyChanged("ClientName");
            }
        }

        public string SellerName
        {
            get
            {
                return _sellerName;
            }
            set
            {
                _sellerName = value;
                OnPropertyChanged("SellerName");
            }
        }
        public string CreatedBy
        {
            get
            {
                return _createdBy;
            }
            set
            {
                _createdBy = value;
                OnPropertyChanged("CreatedBy");
            }
        }

        public string OrderedOn
        {
            get
            {
                return _orderedOn;
            }
            set
            {
                _orderedOn = value;
                OnPropertyChanged("OrderedOn");
            }
        }

        public string ExpectedDeliveryOn
        {
            get
            {
                return _expectedDeliveryOn;
            }
            set
            {
                _expectedDeliveryOn = value;
                OnPropertyChanged("ExpectedDeliveryOn");
            }
        }

        public string CurrentStatus
        {
            get
            {
                return _currentStatus;
            }
            set
            {
                _currentStatus = value;
                OnPropertyChanged("CurrentStatus");
            }
        }
        #endregion
    }
}
