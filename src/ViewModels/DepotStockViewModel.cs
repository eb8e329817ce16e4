using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Depot stock lookup: pick one of the user's depots, then one of that depot's products, then
    /// show the stock rows for that pair.
    /// </summary>
    public class DepotStockViewModel : BaseViewModel
    {
        bool _isNoDataFound;
        bool _isDepoStockVisible = true;
        public List<Grouping<int, StockModel>> stockGroupingList;
        /// <summary>
        /// Placeholder texts shown until a pick is made. Choosing a depot resets the product text
        /// back to its placeholder.
        /// </summary>
        public string _depotName = "Select depot";
        public string _productName = "Select product";
        public AlongWithUserList depotSelected;
        public AlongWithUserList productSelected;

        /// <summary>
        /// Offline, nothing is fetched: the pickers are hidden and the no-connection text shown.
        /// </summary>
        public DepotStockViewModel()
        {
            StockGroupingList = new List<Grouping<int, StockModel>>();
            if (Settings.Instance.IsInternetAvailable())
            {
                IsDepoStockVisible = true;
                IsNoDataFound = false;
                GetDepotList();
            }
            else
            {
                IsDepoStockVisible = false;
                IsNoDataFound = true;
            }
        }

        /// <summary>
        /// Loads the depots of the stored user into DepotList.
        /// </summary>
        async void GetDepotList()
        {
            try
            {
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (user != null && user.Count != 0)
                {
                    var response = await APIManager.Instance.GetDepoListByUserId(user[0].Token, user[0].UserId);
                    if (response != null && response.Data != null)
                    {
                        DepotList = response.Data;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error at depot list api" + ex);
            }
        }

        /// <summary>
        /// Loads the products of the picked depot into ProductList, behind the loading popup.
        /// </summary>
        async void GetProductList(int depotId)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (user != null && user.Count != 0)
                    {
                        var response = await APIManager.Instance.GetProductListByDepoId(user[0].Token, depotId);
                        if (response != null && response.Data != null)
                        {
                            ProductList = response.Data;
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
                Console.WriteLine("Error at depot product list api" + ex);
            }
        }

        /// <summary>
        /// Loads the stock rows of the picked product in the picked depot, shades every other row
        /// and shows them as one group.
        /// </summary>
        async void GetStockList(int productId, int depotId)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (user != null && user.Count != 0)
                    {
                        var response = await APIManager.Instance.GetDepoProductStockByProductIdAndDepoId(user[0].Token, productId, depotId);
                        if (response != null && response.Data != null)
                        {
                            var stockList = new ObservableCollection<StockModel>(response.Data);
                            // Rows 0, 2, 4... are tinted, odd rows are transparent.
                            int count = 0;
                            foreach (var item in stockList)
                            {
                                item.GridBackgroundColor = count % 2 == 0 ? Color.FromHex("#EFF6F6") : Color.Transparent;
                                count += 1;
                            }

                            // The group is filled before it is set, so the list sees the rows.
                            StockGroupingList = new List<Grouping<int, StockModel>>
                            {
                                new Grouping<int, StockModel>(0, stockList)
                            };
                        }
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "No internet connection available", "ok");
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
                Console.WriteLine("Error at depot stock api" + ex);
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

        public bool IsDepoStockVisible
        {
            get
            {
                return _isDepoStockVisible;
            }
            set
            {
                _isDepoStockVisible = value;
                OnPropertyChanged("IsDepoStockVisible");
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

        /// <summary>
        /// Opens the suggestion list over DepotList; the pick is set to DepotSelected.
        /// </summary>
        public ICommand OpenPopUpSelectDepoCommand
        {
            get
            {
                return new Command(async s =>
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, true, false));
                });
            }
        }

        /// <summary>
        /// Depots the suggestion list offers.
        /// </summary>
        public List<AlongWithUserList> DepotList
        {
            get;
            set;
        }

        /// <summary>
        /// Picking a depot shows its name, clears the product and the stock rows, and loads the
        /// depot's products.
        /// </summary>
        public AlongWithUserList DepotSelected
        {
            get
            {
                return depotSelected;
            }
            set
            {
                depotSelected = value;
                if (value != null)
                {
                    DepotName = value.Text;
                    ProductName = "Select product";
                    StockGroupingList = new List<Grouping<int, StockModel>>();
                    GetProductList(value.Value);
                }
                else
                {
                    ProductList = null;
                }
                OnPropertyChanged("DepotSelected");
            }
        }

        public string DepotName
        {
            get
            {
                return _depotName;
            }
            set
            {
                _depotName = value;
                OnPropertyChanged("DepotName");
            }
        }

        /// <summary>
        /// Opens the suggestion list over ProductList once a depot is picked; the pick is set to
        /// ProductSelected.
        /// </summary>
        public ICommand OpenPopUpSelectProductCommand
        {
            get
            {
                return new Command(async s =>
                {
                    if (DepotSelected != null)
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, true));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please select depot first", "ok");
                    }
                });
            }
        }

        /// <summary>
        /// Products of the picked depot that the suggestion list offers.
        /// </summary>
        public List<AlongWithUserList> ProductList
        {
            get;
            set;
        }

        /// <summary>
        /// Picking a product shows its name and loads its stock in the picked depot.
        /// </summary>
        public AlongWithUserList ProductSelected
        {
            get
            {
                return productSelected;
            }
            set
            {
                productSelected = value;
                if (value != null && DepotSelected != null)
                {
                    ProductName = value.Text;
                    GetStockList(value.Value, DepotSelected.Value);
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
    }
}
