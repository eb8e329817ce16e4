/*
 * Drives the new-order screen. On construction it reads the cached user profile, product model and
 * user area-depot list, then loads data in a chain: GetClientByUserId, then GetSellerByUserId,
 * then GetProductItems. Clients and sellers come from the API when online and are cached for
 * offline use; products always come from the cached product model. A loading popup is pushed at
 * the start of the chain and popped at its end or on any error. The user picks a client, seller,
 * item and, for direct clients, a depot through SuggetionListPopup; each setter resets the choices
 * that depend on it and fetches stock where it applies. AddItemAddCommand collects order lines,
 * and NewOrderSubmitCommand either posts them or stores them locally for later sync, then shows
 * AllOrdersPage.
 */
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AutoMapper;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// OnPropertyChanged, Errors, IsValid and RaiseErrorsChanged come from BindableViewModel, so
    /// every bound property here raises change notification through the base class.
    /// </summary>
    public class NewOrderViewModel : BindableViewModel
    {
        /// <summary>
        /// The first "userprofile" record read in the constructor. Its Token and UserId go on the
        /// client, seller and stock calls; when it is null, the load chain stops after
        /// GetClientByUserId.
        /// </summary>
        public UserModel userdata;

        /// <summary>
        /// A copy of the locally stored user area-depot pairs, read once in the constructor and
        /// intersected with a direct client's area divisions.
        /// </summary>
        public List<AreaDepoModel> UserAreaDepoList;
        // The chosen direct client's depots (the intersection below), which each item filters by its division.
        public List<AreaDepoModel> ClientAreaDepoList;

        /// <summary>
        /// Backing for SelectedClient. The ClientForNewOrderSelected setter always assigns it, null
        /// included, and submission refuses to run while it is null.
        /// </summary>
        public ClientListModel selectedClient;

        public List<ClientListModel> listOfClients;

        /// <summary>
        /// Backing for the chosen client. The name field next to it holds placeholder text until a
        /// non-null client replaces it with that client's Text.
        /// </summary>
        public ClientListModel clientForNewOrderSelected;
        public string clientNameForNewOrder = "Select client..";

        public ObservableCollection<SellerListModel> listOfSellerSelection;

        /// <summary>
        /// The seller used on each added line and on the order header. sellerNameSelected is the
        /// copy that the SellerNameSelected setter checks against the client.
        /// </summary>
        public SellerListModel sellerForNewOrderSelected;
        public string sellerNameForNewOrder = "Select seller";
        public SellerListModel sellerNameSelected;

        public ObservableCollection<ProductListModel> listOfItemSelection;
        /// <summary>
        /// The item picked in the item popup. addItemsItemSelected mirrors it for the duplicate
        /// check and is reset to an empty ProductListModel after each add.
        /// </summary>
        public ProductListModel itemForNewOrderSelected;
        public string itemNameForNewOrder = "Select item";
        public ProductListModel addItemsItemSelected;

        /// <summary>
        /// Label text for the depot picker; it is reset to a placeholder whenever the item changes
        /// or a line is added.
        /// </summary>
        public string _selectItemNameForDepo = "Select depot";
        public AreaDepoModel _selectedItemForDepo;
        /// <summary>
        /// Setting a depot updates its label with DepoCode and, when online, starts a depot stock
        /// request for that depot and the current item. Setting null, as the item setter and
        /// AddItemAddCommand do, only clears the selection and makes no request.
        /// </summary>
        public AreaDepoModel SelectedItemForDepo
        {
            get { return _selectedItemForDepo; }
            set
            {
                if (value != null)
                {
                    SelectItemNameForDepot = value.DepoCode;
                    if (Settings.Instance.IsInternetAvailable())
                        this.GetDepotStock(value.DepotId);
                }
                // The backing field is written after the stock request starts; GetDepotStock takes
                // the depot id as an argument, so it does not depend on this field.
                _selectedItemForDepo = value;
                OnPropertyChanged(nameof(SelectedItemForDepo));
            }
        }

        /// <summary>
        /// The lines of the last submission after mapping; the offline path reuses them for the
        /// locally shown OrderModel.
        /// </summary>
        private List<ProductOrder> productOrders { get; set; }
        /// <summary>
        /// Request envelope created in the constructor. On submit its OrderList is replaced with a
        /// one-element list; offline, it also gets a bsonId and is queued in "NewOrdersSync".
        /// </summary>
        private AddOrderViewModel addOrderViewModel { get; set; }
        private NewOrderRequestModel newOrderRequestModel { get; set; }
        /// <summary>
        /// The cached "VisitDetailListModel" record. It supplies ProductList and the offline
        /// SellerList, and gets a fresh SellerList written back when sellers load online.
        /// </summary>
        public ProductsModel productModel { get; set; }

        private bool _isDepotVisible;
        /// <summary>
        /// Backing for the lines added so far. It can be replaced by a new collection when the
        /// first line is added, which is why every check also tests for null.
        /// </summary>
        public ObservableCollection<ItemViewModel> addedItemsList;

        /// <summary>
        /// Raw quantity text, parsed with decimal.Parse when a line is added. Both stock strings
        /// start at "0" and go back to "0" after each add.
        /// </summary>
        public string quantityForAddItem;
        public string sellerStockForAddItem = "0";
        public string depotStockForAddItem = "0";
        /// <summary>
        /// The height given to the added-items list: 50 per line plus 74.
        /// </summary>
        int addItemListHeight;
        private bool isAddItemSelectedListVisible;
        private bool _isOnlyQuantityVisible = true;


        /// <summary>
        /// Both dates are taken when the view model is built. ExpectedDeliveryDate becomes the
        /// request's DeliveryDate.
        /// </summary>
        DateTime? expectedDeliveryDate = DateTime.Now;
        DateTime minimumExpectedDate = DateTime.Now;


        /// <summary>
        /// A getter-only property with an initializer, so every read returns the same delegate. It
        /// keeps the values that contain the text, ignoring case, and sorts them with the default
        /// string order. For example, "ab" over {"Cab", "abc", "XY"} gives ["abc", "Cab"].
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
        (text, values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();
        /// <summary>
        /// GetClientByUserId is async void, so it runs only until its first await that does not
        /// finish at once. The remaining constructor lines may then run while loading continues,
        /// which is why userdata and productModel must be read before the call.
        /// </summary>
        public NewOrderViewModel()
        {
            userdata = Manager.LocalManager<UserModel>.Instance.ReadListOfData("userprofile").FirstOrDefault();
            productModel = Manager.LocalManager<ProductsModel>.Instance.ReadListOfData("VisitDetailListModel").FirstOrDefault();

            GetClientByUserId();
            addOrderViewModel = new AddOrderViewModel();

            UserAreaDepoList = new List<AreaDepoModel>(Manager.LocalManager<AreaDepoModel>.Instance.ReadListOfData("UserAreaDepoList"));

            AddedItemsList = new ObservableCollection<ItemViewModel>();
        }
        /// <summary>
        /// This method gets the clients list by user. 
        /// </summary>
        private async void GetClientByUserId()
        {
            try
            {
                // This popup stays up across the whole chain. GetProductItems pops it at the end;
                // the catch blocks, or the null-user branch, pop it otherwise.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());

                if (userdata != null) 
                {
                    if (Settings.Instance.IsInternetAvailable()) 
                    {
                        // A response with null Data leaves ListOfClients and the cached
                        // "ClientList" as they were.
                        var apiResponse = await APIManager.Instance.GetClientByUserIdForOrders(userdata.Token, userdata.UserId);

                        if (apiResponse.Data != null) 
                        {
                            ListOfClients = apiResponse.Data;
                            // The cached collection is deleted and rewritten client by client, so
                            // the offline branch reads exactly the last list the API returned.
                            LocalManager<ClientListModel>.Instance.DeleteCollection("ClientList");
                            foreach (var item in ListOfClients) 
                            {
                                LocalManager<ClientListModel>.Instance.SaveData(item, "ClientList");
                            }
                        }
                    }
                    else //set daat from local db
                    {
                        // Offline, the clients come from the last list saved above.
                        ListOfClients = LocalManager<ClientListModel>.Instance.ReadListOfData("ClientList");
                    }

                    // The next step is started without awaiting, so exceptions inside it reach its
                    // own catch and not the one here.
                    GetSellerByUserId();
                }
                else if (Settings.Instance.IsPopupStackContains())
                {
                    // With no user profile the chain never reaches GetProductItems, so the loading
                    // popup has to be removed here.
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
            }
            catch (Exception ex)
            {
                // Any failure pops all popups so the loading popup does not stay up. The error is
                // only written to the console, and the lists keep whatever they held.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at Lead List api" + ex);
            }
        }

        private async void GetSellerByUserId()
        {
            try
            {
                if (userdata != null)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var apiResponse = await APIManager.Instance.GetSellerList(userdata.Token, userdata.UserId);

                        if (apiResponse.Data != null)
                        {
                            // The API list is shown and also stored in productModel.SellerList.
                            // The whole product model is then saved back to
                            // "VisitDetailListModel", so an offline start can read these sellers.
                            ListOfSellerSelection = new ObservableCollection<SellerListModel>(apiResponse.Data);
                            if(productModel != null)
                                productModel.SellerList = apiResponse.Data;

                            LocalManager<ProductsModel>.Instance.SaveData(productModel, "VisitDetailListModel");
                        }
                    }
                    else   //set seller info from local db
                    {
                        // Offline, sellers come from the cached product model; with no cached
                        // model, ListOfSellerSelection stays null.
                        if(productModel != null)
                            ListOfSellerSelection = new ObservableCollection<SellerListModel>(productModel.SellerList);
                    }
                    // This is reached on both the online and offline paths, including when the API
                    // returned null Data.
                    GetProductItems();
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at Lead List api" + ex);
            }
        }
        private async void GetProductItems()
        {
            try
            {
                if (userdata != null)
                {
                    // Products are never fetched here; they come only from the cached product
                    // model's ProductList.
                    if(productModel != null)
                        ListOfItemSelection = new ObservableCollection<ProductListModel>(productModel.ProductList);

                    // This is the last step of the load chain, so it closes the loading popup
                    // pushed in GetClientByUserId.
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at Lead List api" + ex);
            }
        }
        public ICommand AddItemAddCommand
        {
            get
            {
                // A new Command is built on each read of the property. A non-numeric quantity
                // makes decimal.Parse throw; the catch below logs it and no line is added.
                return new Command(async (s) =>
                {
                    try {
                        // Quantity text, seller and item are all required. For example, "0.00"
                        // passes this check but parses to zero, so it is rejected by the next
                        // branch.
                        if (string.IsNullOrEmpty(QuantityForAddItem) || (SellerForNewOrderSelected == null || ItemForNewOrderSelected == null))
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "ok");
                            return;
                        }else if (!string.IsNullOrEmpty(QuantityForAddItem) && decimal.Parse(QuantityForAddItem) == decimal.Zero)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Quantity cannot be zero", "ok");
                            return;
                        }

                        if (AddedItemsList != null && AddedItemsList.Count > 0)
                        {
                            ItemViewModel existingItem;
                            // For IsWellalor clients a product counts as a duplicate only when its
                            // division matches too. Otherwise one line per product is allowed. The
                            // match uses AddItemsItemSelected, which the item setter keeps in step
                            // with ItemForNewOrderSelected.
                            if (Convert.ToBoolean(SelectedClient.IsWellalor))
                                existingItem = AddedItemsList.Where(d => d.ProductId == AddItemsItemSelected.Value && d.DivisionId == AddItemsItemSelected.DivisionId).FirstOrDefault();
                            else
                                existingItem = AddedItemsList.Where(d => d.ProductId == AddItemsItemSelected.Value).FirstOrDefault();

                            // Depot and division are null-propagated, because a line can be added
                            // with no depot chosen; for a non-direct client the depot picker is
                            // hidden.
                            if (existingItem == null)
                                AddedItemsList.Add(new ItemViewModel()
                                {
                                    SellerId = SellerForNewOrderSelected.Value,
                                    SellerName = SellerForNewOrderSelected.Text,
                                    ProductId = ItemForNewOrderSelected.Value, // value of items scelted from seller
                                    ProductName = ItemForNewOrderSelected.Text,
                                    Quantity = decimal.Parse(QuantityForAddItem),
                                    DepotId = SelectedItemForDepo?.DepotId,
                                    DivisionId = SelectedItemForDepo?.DivisionId
                                });
                            else
                                await Application.Current.MainPage.DisplayAlert("Alert", "Product already added", "ok");
                        }
                        else
                        {
                            // The first line replaces the collection instead of adding to it. The
                            // AddedItemsList setter raises change notification for the new
                            // instance.
                            AddedItemsList = new ObservableCollection<ItemViewModel>
                            {
                                new ItemViewModel()
                                {
                                    SellerId = SellerForNewOrderSelected.Value,
                                    SellerName = SellerForNewOrderSelected.Text,
                                    ProductId = ItemForNewOrderSelected.Value,
                                    ProductName = ItemForNewOrderSelected.Text,
                                    Quantity = decimal.Parse(QuantityForAddItem),
                                    DepotId = SelectedItemForDepo?.DepotId,
                                    DivisionId = SelectedItemForDepo?.DivisionId
                                }
                            };

                        }
                        // Example: after the second line the height is 2 × 50 + 74 = 174.
                        AddItemListHeight = AddedItemsList.Count * 50 + 74;
                        IsAddItemSelectedListVisible = true;
                        // Only the item-side inputs are reset. The seller stays selected, so later
                        // lines share it, and the seller picker refuses to change it while lines
                        // exist.
                        AddItemsItemSelected = new ProductListModel();
                        // Setting the item to null also resets the item label through its setter.
                        ItemForNewOrderSelected = null;
                        SelectedItemForDepo = null;
                        DepotStockForAddItem = "0";
                        SelectItemNameForDepot = "Selected depo";
                        QuantityForAddItem = string.Empty;
                        ItemNameForNewOrder = "Select item";
                        SellerStockForAddItem = "0";

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error at Lead List api" + ex);
                    }
                });
            }
        }

        public ICommand OnRemoveStockFromAddItemListTapped
        {
            get
            {
                // The command parameter is the tapped row. Anything that is not an ItemViewModel
                // in the list leaves the list unchanged.
                return new Command((s) =>
                {
                    ItemViewModel item = s as ItemViewModel;

                    if (AddedItemsList != null && AddedItemsList.Count > 0)
                    {
                        if (AddedItemsList.Contains(item))
                        {
                            AddedItemsList.Remove(item);
                            // Example: removing one of three lines leaves 2 × 50 + 74 = 174.
                            AddItemListHeight = AddedItemsList.Count * 50 + 74;
                            IsAddItemSelectedListVisible = true;
                        }
                        // After the last line is removed, the branch above first sets 74 and
                        // visible, then this branch sets the height to 0 and hides the list.
                        if (AddedItemsList == null || AddedItemsList.Count == 0)
                        {
                            AddItemListHeight = 0;
                            IsAddItemSelectedListVisible = false;

                        }
                    }
                });
            }
        }

        public ICommand NewOrderSubmitCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // Client and at least one line are checked before the loading popup is shown,
                    // so a failed check leaves no popup to close.
                    if (SelectedClient == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Validation alert", "Select client", "ok");
                        return;
                    }
                    else if (AddedItemsList == null || AddedItemsList.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Validation alert", "Minimum one item need to be added", "ok");
                        return;
                    }

                    try
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        // The user is read again from local storage instead of using userdata.
                        // With no stored user nothing is sent, and the popup is closed further
                        // down.
                        var userList = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                        if (userList != null && userList.Count != 0)
                        {
                            // AutoMapper converts each ItemViewModel line into a ProductOrder; the
                            // result is copied into a List for the request.
                            productOrders = new List<ProductOrder>(Mapper.Map<ObservableCollection<ItemViewModel>, ObservableCollection<ProductOrder>>(AddedItemsList));

                            // The seller and its IsWellalor flag come from the current seller
                            // selection; AddItemAddCommand required a seller for every line that
                            // was added.
                            newOrderRequestModel = new NewOrderRequestModel()
                            {
                                UserId = userList[0].UserId,
                                ClientId = SelectedClient.Value,
                                OrderDate = DateTime.Now,
                                DeliveryDate = this.ExpectedDeliveryDate,
                                Details = productOrders,
                                Createdby = userList[0].UserId,
                                SellerId = SellerForNewOrderSelected.Value,
                                IsWellalor = SellerForNewOrderSelected.IsWellalor
                            };

                            // Each submission sends exactly one order, wrapped in a fresh
                            // one-element OrderList.
                            addOrderViewModel.OrderList = new List<NewOrderRequestModel>();
                            addOrderViewModel.OrderList.Add(newOrderRequestModel);


                            if (Settings.Instance.IsInternetAvailable())
                            {
                                var response = await APIManager.Instance.AddNewOrder(userList[0].Token, addOrderViewModel);
                                // Only a success status navigates away. Any other status falls
                                // through to the popup cleanup below, with no message shown.
                                if (response.StatusCode == (int)StatusCode.Success)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Order added successfully", "ok");
                                    // This closes the side menu, re-enables its gesture, pops the
                                    // loading popup and the current page, then replaces the detail
                                    // with a new AllOrdersPage.
                                    var mdp = Application.Current.MainPage as MasterDetailPage;
                                    var navPage = mdp.Detail as NavigationPage;
                                    mdp.IsPresented = false;
                                    mdp.IsGestureEnabled = true;
                                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    await navPage.PopAsync();
                                    mdp.Detail = new NavigationPage(new AllOrdersPage());

                                }
                            }
                            else  //save data in local db
                            {
                                // Offline, the order is added to the cached "AllOrdersList" record
                                // so it shows in the order list. Dates are formatted as a
                                // two-digit day, full month name and four-digit year, or as empty
                                // text when null.
                                var orderListValidate = LocalManager<OrderListModel>.Instance.ReadListOfData("AllOrdersList").FirstOrDefault();

                                OrderModel orderData = new OrderModel();
                                orderData.ClientName = SelectedClient.Text;
                                orderData.SellerName = SellerForNewOrderSelected.Text;
                                orderData.OrderDate = newOrderRequestModel.OrderDate.HasValue ? Convert.ToDateTime(newOrderRequestModel.OrderDate).ToString("dd MMMM yyyy") : string.Empty;
                                orderData.ExpectedDeliveryDate = newOrderRequestModel.DeliveryDate.HasValue ? Convert.ToDateTime(newOrderRequestModel.DeliveryDate).ToString("dd MMMM yyyy") : string.Empty;
                                orderData.StatusId = newOrderRequestModel.StatusId;
                                orderData.StatusName = newOrderRequestModel.Status;
                                orderData.ProductOrders = this.productOrders;

                                // With no cached order list yet, a new one is created holding only
                                // this order.
                                if (orderListValidate != null)
                                {
                                    orderListValidate.OrdersList.Add(orderData);
                                }
                                else
                                {
                                    orderListValidate = new OrderListModel()
                                    {
                                        OrdersList = new List<OrderModel>()
                                        {
                                            orderData
                                        }
                                    };
                                }

                                LocalManager<OrderListModel>.Instance.SaveData(orderListValidate, "AllOrdersList");

                                //set data for offline sync for new orders
                                var newOrdersSyncList = LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync");
                                // The sync id is one more than the last queued record's id, or 1
                                // for an empty queue; for example, a last id of 4 gives 5.
                                this.addOrderViewModel.bsonId = newOrdersSyncList.Count != 0 ? newOrdersSyncList.LastOrDefault().bsonId + 1 : 1;
                                LocalManager<AddOrderViewModel>.Instance.SaveData(addOrderViewModel, "NewOrdersSync");


                                await Application.Current.MainPage.DisplayAlert("Alert", "Order added successfully", "ok");
                                var mdp = Application.Current.MainPage as MasterDetailPage;
                                var navPage = mdp.Detail as NavigationPage;
                                mdp.IsPresented = false;
                                mdp.IsGestureEnabled = true;
                                await Application.Current.MainPage.Navigation.PopPopupAsync();
                                await navPage.PopAsync();
                                mdp.Detail = new NavigationPage(new AllOrdersPage());
                            }
                        }

                        // This runs after both paths and removes any popup still open, such as the
                        // loading popup after a non-success online response.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors, including from the mapping and the API call, only close popups
                        // and are logged; the page and the added lines stay as they were.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error at Lead List api" + ex);
                    }

                });
            }

        }

        //Client seletion

        public ClientListModel SelectedClient
        {
            // Read by the submit command and by the seller check in SellerNameSelected.
            get { return selectedClient; }
            set
            {
                selectedClient = value;
                OnPropertyChanged(nameof(SelectedClient));
            }
        }


        public ICommand OpenPopUpCommand
        {
            get
            {
                // Each command here opens SuggetionListPopup with a different one of its four
                // flags set; this one sets the first, for client choice. The client can be changed
                // only while no lines exist.
                return new Command(async (s) =>
                {
                    if (AddedItemsList == null || AddedItemsList.Count == 0)
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, true, false, false, false));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Remove selected item first", "ok");
                    }


                });
            }
        }
        public List<ClientListModel> ListOfClients
        {
            get { return listOfClients; }
            set
            {
                listOfClients = value;
                OnPropertyChanged(nameof(ListOfClients));
            }
        }
        public string ClientNameForNewOrder
        {
            get { return clientNameForNewOrder; }
            set
            {
                clientNameForNewOrder = value;
                OnPropertyChanged(nameof(ClientNameForNewOrder));
            }
        }


        public ClientListModel ClientForNewOrderSelected
        {
            get
            {
                return clientForNewOrderSelected;
            }
            set
            {
                // A null value skips this block, so the stored client and its label stay unchanged
                // even though SelectedClient becomes null.
                if (value != null)
                {
                    // A direct client shows the depot picker and preselects the first seller
                    // flagged IsWellalor. When there is no such seller, the seller is cleared
                    // instead.
                    if (Convert.ToBoolean(value.IsDirectClient))
                    {
                        IsDepotVisible = true;
                        IsOnlyQuantityVisible = false;
                        // The full client record is looked up by Value in ListOfClients to get its
                        // AreaDivisionList.
                        ClientListModel clientData = ListOfClients.Where(z => z.Value == value.Value).FirstOrDefault();
                        //seller that select when evtera
                        var evteraSeller = ListOfSellerSelection.Where(s => s.IsWellalor == true).FirstOrDefault();

                        if (evteraSeller != null)
                        {
                            this.SellerNameForNewOrder = evteraSeller.Text;
                            this.SellerNameSelected = evteraSeller;
                            this.SellerForNewOrderSelected = evteraSeller;
                        }
                        else
                        {
                            this.SellerNameForNewOrder = "Select seller";
                            this.SellerForNewOrderSelected = null;
                        }

                        // Intersect yields elements from UserAreaDepoList, so the result keeps the
                        // user's depot data, matched by VisitDetailViewModel.AreaDivisionComparer.
                        // The same list is stored in ClientAreaDepoList for filtering by item
                        // division later.
                        if (clientData.AreaDivisionList != null && clientData.AreaDivisionList.Count() > 0 && UserAreaDepoList != null && UserAreaDepoList.Count() > 0)
                            AreaDepoIntersectedList = new ObservableCollection<AreaDepoModel>(ClientAreaDepoList = UserAreaDepoList.Intersect(clientData.AreaDivisionList.Select(s => new AreaDepoModel()
                            {
                                AreaId = s.AreaId,
                                DivisionId = s.DivisionId
                            }), new VisitDetailViewModel.AreaDivisionComparer()).ToList());
                    }
                    else
                    {
                        // A non-direct client hides the depot picker and clears the seller and
                        // item, so both must be chosen again.
                        IsDepotVisible = false;
                        IsOnlyQuantityVisible = true;
                        this.SellerForNewOrderSelected = null;
                        this.ItemForNewOrderSelected = null;
                    }
                    clientForNewOrderSelected = value;
                    ClientNameForNewOrder = value.Text;
                }
                this.SelectedClient = value;
                OnPropertyChanged(nameof(ClientForNewOrderSelected));
            }
        }
        //Seller seletion

        public ICommand OpenPopUpCommandForSellerSeletion
        {
            // The seller label always holds text, so for any direct client the first condition
            // fails and the picker never opens. With a seller and at least one line already
            // chosen, a tap does nothing.
            get
            {
                return new Command(async (s) =>
                {
                    // For a direct client the seller is fixed by the client choice, so the picker
                    // does not open; with no client yet, it asks for one.
                    if (ClientForNewOrderSelected != null && !(!string.IsNullOrEmpty(SellerNameForNewOrder) && ClientForNewOrderSelected.IsDirectClient == true))
                    {
                        //if client is selected for under client but seller selected and any item is there already for order then it cant be changed and opeing thid popup not allowed
                        if (SellerForNewOrderSelected == null || AddedItemsList == null || AddedItemsList.Count == 0)
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, true, false, false));
                    }
                    else if (ClientForNewOrderSelected == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please select Client first", "ok");
                    }
                });
            }
        }

        public ObservableCollection<SellerListModel> ListOfSellerSelection
        {
            get { return listOfSellerSelection; }
            set
            {
                listOfSellerSelection = value;
                OnPropertyChanged(nameof(ListOfSellerSelection));
            }
        }

        public string SellerNameForNewOrder
        {
            get { return sellerNameForNewOrder; }
            set
            {
                sellerNameForNewOrder = value;
                OnPropertyChanged(nameof(SellerNameForNewOrder));
            }
        }

        public SellerListModel SellerForNewOrderSelected
        {
            get
            {
                return sellerForNewOrderSelected;
            }
            set
            {
                // The field is written before SellerNameSelected runs its client check. If that
                // check fails, the error handler clears it back to null.
                sellerForNewOrderSelected = value;
                if (value != null)
                {
                    SellerNameForNewOrder = value.Text;
                    this.SellerNameSelected = value;
                }
                else
                {
                    SellerNameForNewOrder = "Select seller";
                }
                OnPropertyChanged(nameof(SellerForNewOrderSelected));
            }
        }
        /// <summary>
        /// Rejects a seller whose Value equals the selected client's Value. For example, client 12
        /// with seller 12 shows the alert and clears the seller. A null value, or no client yet,
        /// leaves the field unchanged.
        /// </summary>
        public SellerListModel SellerNameSelected
        {
            get { return sellerNameSelected; }
            set
            {
                if (value != null && this.SelectedClient != null)
                {
                    if (value.Value == this.SelectedClient.Value)
                    {
                        this.DisplayAlertForErrorInSellerSelection();
                        return;
                    }

                    sellerNameSelected = value;
                    OnPropertyChanged(nameof(SellerNameSelected));
                }
            }
        }

        async void DisplayAlertForErrorInSellerSelection()
        {
            // Setting an empty SellerListModel first replaces the rejected seller, and clearing
            // SellerForNewOrderSelected then resets its label through that setter.
            this.SellerNameSelected = new SellerListModel();
            this.SellerForNewOrderSelected = null;
            this.SellerNameForNewOrder = "Select seller";
            await Application.Current.MainPage.DisplayAlert("Alert", "Client and Seller cannot be the same", "ok");
        }

        //ITem seletion
        public ICommand OpenPopUpCommandForItemSeletion
        {
            get
            {
                return new Command(async (s) =>
                {
                    // Items can only be picked after a seller, because the seller stock request
                    // uses the seller's Value.
                    if (SellerForNewOrderSelected != null && !string.IsNullOrEmpty(SellerNameForNewOrder))
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, false, true, false));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please select Seller first", "ok");
                    }

                });
            }
        }


        public ObservableCollection<ProductListModel> ListOfItemSelection
        {
            get { return listOfItemSelection; }
            set
            {
                listOfItemSelection = value;
                OnPropertyChanged(nameof(ListOfItemSelection));
            }
        }

        public string ItemNameForNewOrder
        {
            get { return itemNameForNewOrder; }
            set
            {
                itemNameForNewOrder = value;
                OnPropertyChanged(nameof(ItemNameForNewOrder));
            }
        }

        public ProductListModel ItemForNewOrderSelected
        {
            get
            {
                return itemForNewOrderSelected;
            }
            set
            {
                itemForNewOrderSelected = value;
                if (value != null)
                {
                    // The depot choices are rebuilt for each item. ClientAreaDepoList is only set
                    // for direct clients, so for other clients this list is left as it was.
                    if (this.ClientAreaDepoList != null)
                    {
                        // The depot choices are the client's depots of this item's division.
                        AreaDepoIntersectedList = new ObservableCollection<AreaDepoModel>(this.ClientAreaDepoList.Where(s => s.DivisionId == value.DivisionId));
                    }
                    // Seller stock is fetched only online and only for non-direct clients. Direct
                    // clients see depot stock after choosing a depot.
                    if (Settings.Instance.IsInternetAvailable() && !Convert.ToBoolean(this.ClientForNewOrderSelected.IsDirectClient))
                        GetSellerStock(value.Value);
                    ItemNameForNewOrder = value.Text;
                    AddItemsItemSelected = value;
                    // The previous depot and its stock belonged to the old item, so they are
                    // cleared. Setting null here does not start a depot request.
                    SelectedItemForDepo = null;
                    SelectItemNameForDepot = "Select depot";
                    DepotStockForAddItem = "0";
                }
                else
                {
                    ItemNameForNewOrder = "Select item";
                }
                OnPropertyChanged(nameof(ItemForNewOrderSelected));
            }
        }

        /// <summary>
        /// Kept equal to the chosen item by the item setter. AddItemAddCommand reads its Value and
        /// DivisionId for the duplicate check.
        /// </summary>
        public ProductListModel AddItemsItemSelected
        {
            get { return addItemsItemSelected; }
            set
            {
                addItemsItemSelected = value;
                OnPropertyChanged(nameof(AddItemsItemSelected));
            }
        }

        public ICommand OpenSelectDepotPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // A depot needs an item first, because depot choices are filtered by the
                    // item's division and the depot stock request uses the item's Value.
                    if (ItemForNewOrderSelected != null)
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, false, false, true));
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please select Product first", "ok");
                    }

                });
            }
        }

        public string SelectItemNameForDepot
        {
            get { return _selectItemNameForDepo; }
            set
            {
                _selectItemNameForDepo = value;
                OnPropertyChanged(nameof(SelectItemNameForDepot));
            }
        }
        public string SellerStockForAddItem
        {
            get { return sellerStockForAddItem; }
            set
            {
                sellerStockForAddItem = value;
                OnPropertyChanged(nameof(SellerStockForAddItem));
            }
        }

        public string DepotStockForAddItem
        {
            get { return depotStockForAddItem; }
            set
            {
                depotStockForAddItem = value;
                OnPropertyChanged(nameof(DepotStockForAddItem));
            }
        }
        /// <summary>
        /// True only after a direct client is chosen; IsOnlyQuantityVisible is always set to the
        /// opposite value by the client setter.
        /// </summary>
        public bool IsDepotVisible
        {
            get { return _isDepotVisible; }
            set
            {
                _isDepotVisible = value;
                OnPropertyChanged(nameof(IsDepotVisible));
            }
        }
        public bool IsOnlyQuantityVisible
        {
            get { return _isOnlyQuantityVisible; }
            set
            {
                _isOnlyQuantityVisible = value;
                OnPropertyChanged(nameof(IsOnlyQuantityVisible));
            }
        }
        /// <summary>
        /// A plain auto-property with no change notification. The client and item setters replace
        /// it with a new collection instead of changing its contents.
        /// </summary>
        public ObservableCollection<AreaDepoModel> AreaDepoIntersectedList { get; set; }
        /// <summary>
        /// The seller stock label shows the raw API value as text; a failed request leaves it as it
        /// was.
        /// </summary>
        async void GetSellerStock(long productId)
        {
            // The request uses the current seller and the product id passed in by the item setter.
            var apiResponse = await APIManager.Instance.GetSellerProductStockApi(userdata.Token, this.SellerForNewOrderSelected.Value, productId);
            if (apiResponse == null)
                return;

            SellerStockForAddItem = apiResponse.Data.ToString();
        }
        async void GetDepotStock(long? depotId)
        {
            // Called only from the depot setter when online, with that depot and the current item.
            // A null response keeps the previous label.
            var apiResponse = await APIManager.Instance.GetDepoStockApi(userdata.Token, depotId, this.ItemForNewOrderSelected.Value);
            if (apiResponse == null)
                return;

            DepotStockForAddItem = apiResponse.Data.ToString();
        }


        //Others
        public ObservableCollection<ItemViewModel> AddedItemsList
        {
            // Replaced by AddItemAddCommand on the first add and changed in place afterwards; the
            // remove command and the submit command read it.
            get { return addedItemsList; }
            set
            {
                addedItemsList = value;
                OnPropertyChanged(nameof(AddedItemsList));
            }
        }


        /// <summary>
        /// Bound text for the quantity; cleared to empty after each successful add.
        /// </summary>
        public string QuantityForAddItem
        {
            get { return quantityForAddItem; }
            set
            {
                quantityForAddItem = value;
                OnPropertyChanged(nameof(QuantityForAddItem));
            }
        }
        /// <summary>
        /// Set by the add and remove commands from the line count (50 per line plus 74), or 0 when
        /// the list is empty.
        /// </summary>
        public int AddItemListHeight
        {
            get { return addItemListHeight; }
            set
            {
                addItemListHeight = value;
                OnPropertyChanged(nameof(AddItemListHeight));
            }
        }

        public bool IsAddItemSelectedListVisible
        {
            get
            {
                return isAddItemSelectedListVisible;
            }
            set
            {
                isAddItemSelectedListVisible = value;
                OnPropertyChanged(nameof(IsAddItemSelectedListVisible));
            }
        }
        /// <summary>
        /// A null value makes DeliveryDate null and, offline, an empty delivery date string.
        /// </summary>
        public DateTime? ExpectedDeliveryDate
        {
            get
            {
                return expectedDeliveryDate;
            }
            set
            {
                expectedDeliveryDate = value;
                OnPropertyChanged(nameof(ExpectedDeliveryDate));
            }
        }
        public DateTime MinimumExpectedDate
        {
            get
            {
                return minimumExpectedDate;
            }
            set
            {
                minimumExpectedDate = value;
                OnPropertyChanged(nameof(MinimumExpectedDate));
            }
        }
        /// <summary>
        /// To validate every property data.
        /// </summary>
        /// <param name="propertyName"></param>
        public override void ValidateProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // IsValid is true only when the base class holds no errors; listeners are then told
            // that the errors for propertyName may have changed.
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }
    }
}
