/*
 * Drives a primary stock lookup in three dependent steps. The constructor loads the user's direct
 * clients, choosing a client loads that client's products, and choosing a product loads the stock
 * rows for that product and client. The ClientSelected and ProductSelected setters start these
 * loads, and the two popup commands hand this view model to SuggetionListPopup for the choices.
 * Stock rows get alternating colours and are wrapped in one group, and the list height is computed
 * from the row count. Offline, only the empty-state flags are set.
 */
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class PrimaryStockViewModel : BindableViewModel
    {
        bool _isNoDataFound;
        public double _stockListViewHeight;
        public ObservableCollection<StockModel> stockList;
        public List<Grouping<int, StockModel>> stockGroupingList;
        /// <summary>
        /// Keeps the values that contain text, ignoring case, and sorts the matches with the
        /// default string comparer. Example: text "ab" over "Cab", "xyz" and "Abc" gives "Abc",
        /// "Cab".
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
         (text, values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();
        private bool _isPrimaryStockVisible = true;
        /// <summary>
        /// Both name fields start as placeholder labels and are replaced by the chosen item's Text.
        /// </summary>
        public string _clientName = "Select client";
        public string _productName = "Select product";
        public AlongWithUserList clientSelected;
        public AlongWithUserList productSelected;

        public PrimaryStockViewModel()
        {
            // Set before the connectivity check, so the grouped list has an empty source even
            // offline.
            StockGroupingList = new List<Grouping<int, StockModel>>();
            if (Settings.Instance.IsInternetAvailable())
            {
                IsPrimaryStockVisible = true;
                IsNoDataFound = false;

                GetClientList();

            }
            else
            {
                IsPrimaryStockVisible = false;
                IsNoDataFound = true;
            }
        }
        /// <summary>
        /// Unlike the other two loaders, it pushes no loading popup, yet its catch still clears
        /// every popup. Nothing is set when no profile is stored or Data is null.
        /// </summary>
        async void GetClientList()
        {
            try
            {
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (list != null)
                    {
                        if (list.Count != 0)
                        {
                            var clientsResponse = await APIManager.Instance.GetDirectClientByUserId(list[0].Token, list[0].UserId);
                            if (clientsResponse.Data != null)
                            {
                                // Converts each ClientListModel into an AlongWithUserList, the
                                // item type used by ClientSelected. Its Value is later passed on
                                // as the client id.
                                ClientList = AutoMapper.Mapper.Map<List<ClientListModel>, List<AlongWithUserList>>(clientsResponse.Data);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }
                Console.WriteLine("Error at stock title api" + ex);
            }
        }
        /// <summary>
        /// Pushes a loading popup, fetches the products of clientid with the first profile's token,
        /// and pops one popup at the end. Offline, it only shows and removes the loading popup. Any
        /// failure clears all popups.
        /// </summary>
        async void GetProductList(int clientid)
        {
            try
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (list != null)
                    {
                        if (list.Count != 0)
                        {
                            var productsResponse = await APIManager.Instance.GetProductListByClientId(list[0].Token, clientid);
                            if (productsResponse.Data != null)
                            {
                                ProductList = productsResponse.Data;
                            }
                        }
                    }
                }
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Application.Current.MainPage.Navigation);
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }
                Console.WriteLine("Error at stock title api" + ex);
            }
        }
        /// <summary>
        /// Loads the stock rows for one product of one client. A missing profile, a null Data or no
        /// connection leaves StockList as it was; after a client change, that is the empty
        /// collection set by ClientSelected.
        /// </summary>
        async void GetStockList(int productId, int clientId)
        {
            try
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (list != null)
                    {
                        if (list.Count != 0)
                        {
                            var stockResponse = await APIManager.Instance.GetClientProductStockByProductIdAndClientId(list[0].Token, productId, clientId);
                            if (stockResponse.Data != null)
                            {
                                StockList = new ObservableCollection<StockModel>(stockResponse.Data);
                                int count = 0;
                                foreach (var item in StockList)
                                {
                                    // Even positions get the tint and odd positions are
                                    // transparent, so rows 0, 1 and 2 come out tinted, clear,
                                    // tinted.
                                    if (count % 2 == 0)
                                    {
                                        item.GridBackgroundColor = Color.FromHex("#EFF6F6");
                                    }
                                    else
                                    {
                                        item.GridBackgroundColor = Color.Transparent;
                                    }

                                    count += 1;
                                }

                                // All rows go into a single group keyed 0, filled before it is
                                // set so the list sees the rows.
                                StockGroupingList = new List<Grouping<int, StockModel>> { new Grouping<int, StockModel>(0, StockList) };
                            }
                        }
                    }
                }
                else
                {
                    // Offline, the alert is shown and awaited before the height is recomputed from
                    // the current StockList.
                    await Application.Current.MainPage.DisplayAlert("Alert", "No internet connection available", "");
                }
                // Each row takes 41.5 plus 8, that is 49.5 units. Example: four rows give 4 × 41.5
                // + 8 × 4 = 198.
                StockListViewHeight = (StockList.Count) * 41.5 + (8 * StockList.Count);
                if (Settings.Instance.IsPopupStackContains())
                {
                    // Pops one popup, the loading popup pushed at the start of this method.
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Application.Current.MainPage.Navigation);
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Application.Current.MainPage.Navigation);
                }
                Console.WriteLine("Error at stock title api" + ex);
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

        public bool IsPrimaryStockVisible
        {
            get
            {
                return _isPrimaryStockVisible;
            }
            set
            {
                _isPrimaryStockVisible = value;
                OnPropertyChanged("IsPrimaryStockVisible");
            }
        }

        public double StockListViewHeight
        {
            get
            {
                return _stockListViewHeight;
            }
            set
            {
                _stockListViewHeight = value;
                OnPropertyChanged("StockListViewHeight");
            }
        }

        public ObservableCollection<StockModel> StockList
        {
            get
            {

                return stockList;
            }
            set
            {
                stockList = value;
                OnPropertyChanged("StockList");
            }
        }

        public List<Grouping<int, StockModel>> StockGroupingList
        {
            get
            {

                return stockGroupingList;
            }
            set
            {
                stockGroupingList = value;
                OnPropertyChanged("StockGroupingList");
            }
        }
        public ICommand OpenPopUpSelectClientCommand
        {
            get
            {
                return new Command(async s =>
                {
                    // Passes this view model to the popup with true and false. The product command
                    // passes the same popup false and true.
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new SuggetionListPopup(this, true, false));
                });
            }
        }
        public AlongWithUserList ClientSelected
        {
            get
            {
                return clientSelected;
            }
            set
            {
                // A new client sets the client label, resets the product label, clears the stock
                // rows, and sets the height to 0 (0 rows × 49.5). It then starts the product load
                // for value.Value. The earlier ProductSelected is not cleared. A null client only
                // sets ProductList to null.
                clientSelected = value;
                if (value != null)
                {
                    ClientName = value.Text;
                    ProductName = "Select product";
                    StockList = new ObservableCollection<StockModel>();
                    StockListViewHeight = (StockList.Count) * 41.5 + (8 * StockList.Count);
                    GetProductList(value.Value);
                }
                else
                {
                    ProductList = null;
                }
                OnPropertyChanged("ClientSelected");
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

        /// <summary>
        /// ClientList and ProductList are plain auto-properties that raise no change notification,
        /// so a view sees a new list only when it reads the property again.
        /// </summary>
        public List<AlongWithUserList> ClientList
        {
            get;
            set;
        }
        public ICommand OpenPopUpSelectProductCommand
        {
            get
            {
                return new Command(async s =>
                {
                    // Products are fetched per client, so without a selected client an alert is
                    // shown instead of the popup.
                    if (ClientSelected != null)
                    {
                        await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Application.Current.MainPage.Navigation, new SuggetionListPopup(this, false, true));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please select Client first", "ok");
                    }
                });
            }
        }

        public AlongWithUserList ProductSelected
        {
            get
            {
                return productSelected;
            }
            set
            {
                productSelected = value;
                // Stock is loaded only when both a product and a client are set. The ids go in
                // product-then-client order to match GetStockList. A null product leaves the label
                // and the rows as they are.
                if (value != null)
                {
                    if (ClientSelected != null)
                    {
                        ProductName = value.Text;
                        GetStockList(value.Value, ClientSelected.Value);
                    }
                }
                OnPropertyChanged("ProductSelected");
            }
        }

        public string ProductName
        {
            get
            {

                return _productName;
            }
            set
            {

                _productName = value;
                OnPropertyChanged("ProductName");
            }
        }

        public List<AlongWithUserList> ProductList
        {
            get;
            set;
        }

        /// <summary>
        /// Validity is recomputed from the whole Errors collection on every call, and listeners are
        /// told which property changed. No rule for a single property is applied here.
        /// </summary>
        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }
    }
}
