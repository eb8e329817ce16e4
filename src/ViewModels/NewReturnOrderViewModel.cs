/*
 * A Xamarin.Forms view model that backs a new return order form. The constructor starts a chain of
 * loads: clients, then sellers, then return reasons, then products when offline. Each load uses
 * APIManager when online and falls back to local collections when offline. Picks cascade through
 * property setters. A client picks or clears a seller, a seller loads invoices, an invoice loads
 * products, an item loads batches, and a batch sets how much can still be returned.
 * AddItemAddCommand checks each line and appends it to AddedItemsList. SubmitCommand posts the
 * order, or stores it locally when offline, and then refreshes the ReturnPendingViewModel given to
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Most state sits in public fields next to a property of the same name. Only the property
    /// setters raise OnPropertyChanged, and several of them also start fetches or reset later
    /// picks. Writes must go through the properties, or the view and the cascade will not follow.
    /// </summary>
    public class NewReturnOrderViewModel : BindableViewModel
    {
        /// <summary>
        /// The pending-returns view model. Its GetListOfReturnData is called after an online submit
        /// succeeds.
        /// </summary>
        ReturnPendingViewModel returnPendingViewModel;
        public NewReturnOrderViewModel(ReturnPendingViewModel _returnPendingViewModel)
        {
            returnPendingViewModel = _returnPendingViewModel;
            ReturnOrderItemsDetails = new List<ProductDetails>();
            // GetClientByUserId is async void and is not awaited. The constructor returns at its
            // first await, and the lists stay null until each step of the chain assigns them.
            GetClientByUserId();
        }


        public List<ClientListModel> listOfClients;
        async void GetClientByUserId()
        {
            try
            {
                // This loading popup covers the whole startup chain. It is closed in
                // GetReturnReasonList or GetProductsByUserId, in any step's catch, or here when
                // no profile is stored.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);

                // Each step reads the stored "userprofile" again. Entry 0 supplies the Token and
                // UserId for every API call.
                var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (UserData != null && UserData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        ApiResponseModel<List<ClientListModel>> response = await APIManager.Instance.GetClientByUserIdForOrders(UserData[0].Token, UserData[0].UserId);

                        if (response.Data != null)
                        {
                            ListOfClients = response.Data;

                            // The cache is replaced as a whole: the collection is deleted and
                            // every client is saved again, so offline reads get the last online
                            // list. A null response.Data leaves both ListOfClients and the cache
                            // untouched.
                            LocalManager<ClientListModel>.Instance.DeleteCollection("ReturnOrdersClientList");

                            foreach (var item in response.Data)
                            {
                                LocalManager<ClientListModel>.Instance.SaveData(item, "ReturnOrdersClientList");
                            }
                        }
                    }
                    else
                    {
                        ListOfClients = LocalManager<ClientListModel>.Instance.ReadListOfData("ReturnOrdersClientList");
                    }

                    // This runs only after the client request has finished, so sellers, reasons
                    // and products load one after another. A missing profile or any exception
                    // stops the chain at that step.
                    GetSellerByUserId();
                }
                else if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }

        public List<ClientListModel> ListOfClients
        {
            get
            {
                return listOfClients;
            }
            set { listOfClients = value; OnPropertyChanged("ListOfClients"); }
        }


        /// <summary>
        /// Placeholder text shown until a client is picked. The ClientSelected setter replaces it
        /// with the client's Text.
        /// </summary>
        public string clientName = "Select client";
        public string ClientName
        {
            get { return clientName; }
            set { clientName = value; OnPropertyChanged("ClientName"); }
        }

        public ClientListModel clientSelected;
        public ClientListModel ClientSelected
        {
            get { return clientSelected; }
            set
            {

                clientSelected = value;
                // Picking null only stores it and notifies. The seller, invoice and lists keep
                // their current values.
                if (value != null)
                {
                    ClientName = value.Text;

                    if (Convert.ToBoolean(value.IsDirectClient))
                    {
                        // A direct client gets the seller flagged IsWellalor. Setting
                        // SellerSelected then starts the invoice fetch. If no seller has the flag,
                        // nothing is selected. The previous client's invoice is dropped.
                        SelectedInvoice = null;
                        SellerSelected = ListOfSellerName.Where(x => x.IsWellalor == true).FirstOrDefault();
                    }
                    else
                    {
                        // For any other client the seller is picked by hand. SellerName is reset
                        // here because setting SellerSelected to null does not change the text.
                        // The invoice list and invoice are cleared so nothing from the previous
                        // client carries over.
                        SellerName = "Select seller";
                        SellerSelected = null;

                        InvoiceList = new List<ClientListModel>();
                        SelectedInvoice = null;
                    }
                }
                OnPropertyChanged("ClientSelected");
            }
        }

        public ICommand OpenClientPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // The popup receives this view model and four flags. This command sets only
                    // the first flag. The seller, item and batch commands set only the second,
                    // third and fourth.
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, true, false, false, false), true);
                    return;
                });
            }
        }


        public ObservableCollection<SellerListModel> listOfSellerName;
        public SellerListModel sellerSelected;

        async void GetSellerByUserId()
        {
            try
            {
                var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (UserData != null && UserData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        ApiResponseModel<List<SellerListModel>> response = await APIManager.Instance.GetSellerList(UserData[0].Token, UserData[0].UserId);

                        if (response.Data != null)
                        {
                            // A null response.Data leaves ListOfSellerName as it was, which is
                            // null on the first load.
                            ListOfSellerName = new ObservableCollection<SellerListModel>(response.Data);
                        }
                    }
                    else
                    {
                        // Offline, the sellers come from the catalog kept in "VisitDetailListModel".
                        ListOfSellerName = new ObservableCollection<SellerListModel>(LocalManager<ProductsModel>.Instance.ReadListOfData("VisitDetailListModel").FirstOrDefault()?.SellerList ?? new List<SellerListModel>());
                    }
                    // The next link of the startup chain. It is reached only once the sellers have
                    // been assigned or the request has returned.
                    GetReturnReasonList();
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }

        public ICommand OpenPopUpForSellerNameCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // In effect the seller popup opens only for a client that is not direct. With
                    // no client an alert is shown. A direct client already has its seller set by
                    // ClientSelected, so the command does nothing visible for it.
                    if (ClientSelected != null && !Convert.ToBoolean(ClientSelected.IsDirectClient))
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, true, false, false), true);
                    }
                    else
                    {
                        if (ClientSelected != null)
                        {
                            if (!Convert.ToBoolean(ClientSelected.IsDirectClient))
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert", "Please select client first", "ok");
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "Please select client first", "ok");
                        }
                    }
                    return;
                });
            }
        }

        public ObservableCollection<SellerListModel> ListOfSellerName
        {
            get
            {
                return listOfSellerName;
            }
            set { listOfSellerName = value; OnPropertyChanged("ListOfSellerName"); }
        }

        public string sellerName = "Select seller";
        public string SellerName
        {
            get { return sellerName; }
            set { sellerName = value; OnPropertyChanged("SellerName"); }
        }

        public SellerListModel SellerSelected
        {
            get { return sellerSelected; }
            set
            {
                sellerSelected = value;
                if (value != null)
                {
                    // The invoice list needs both a client and a seller. A seller picked before
                    // any client only updates SellerName.
                    SellerName = value.Text;
                    if (value != null && ClientSelected != null)
                    {
                        GetInvoiceListByClientIdAndSellerId();
                    }
                }
                OnPropertyChanged("SellerSelected");
            }
        }
        public ObservableCollection<ProductListModel> listOfItemName;
        public ProductListModel itemSelected;
        public ICommand OpenPopUpForItemNameCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // Items can be chosen only once a seller is set. When online, the item list
                    // itself comes from the chosen invoice.
                    if (SellerSelected != null && !string.IsNullOrEmpty(SellerName))
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, false, true, false), true);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert!!!", " Please select Seller first ", "ok");
                    }
                    return;
                });
            }
        }


        public ObservableCollection<ProductListModel> ListOfItemName
        {
            get
            {
                return listOfItemName;
            }
            set { listOfItemName = value; OnPropertyChanged("ListOfItemName"); }
        }

        public string itemName = "Select";
        public string ItemName
        {
            get { return itemName; }
            set { itemName = value; OnPropertyChanged("ItemName"); }
        }

        public ProductListModel ItemSelected
        {
            get { return itemSelected; }
            set
            {
                itemSelected = value;
                if (value != null)
                {
                    ItemName = value.Text;
                    // Batches are fetched for the item together with the chosen invoice. Without
                    // an invoice, the batch pick is only cleared below.
                    if (SelectedInvoice != null)
                    {
                        GetProductBatchesByProductIdAndInvoiceId();
                    }

                    // The fetch above runs on until its first awaited call, the loading popup, and
                    // then returns. This clearing therefore normally happens before the fetched
                    // batches are assigned, and does not wipe them.
                    BatchList = new List<BatchListModel>();
                    SelectedBatch = null;
                    SelectedBatchText = "Select batch";
                }
                OnPropertyChanged("ItemSelected");
            }
        }

        public List<ClientListModel> returnReasonList;
        public ClientListModel selectedReturnReason;
        public string selectedReturnReasonText;

        public List<ClientListModel> ReturnReasonList
        {
            get { return returnReasonList; }
            set { returnReasonList = value; OnPropertyChanged("ReturnReasonList"); }
        }

        public ClientListModel SelectedReturnReason
        {
            get { return selectedReturnReason; }
            set { selectedReturnReason = value; OnPropertyChanged("SelectedReturnReason"); }
        }

        public string SelectedReturnReasonText
        {
            get { return selectedReturnReasonText; }
            set { selectedReturnReasonText = value; OnPropertyChanged("SelectedReturnReasonText"); }
        }

        async void GetReturnReasonList()
        {
            try
            {
                var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (UserData != null && UserData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        // Return reasons need only the token. Like clients, they are cached by
                        // deleting and re-saving the whole "ReturnReasonList" collection.
                        ApiResponseModel<List<ClientListModel>> response = await APIManager.Instance.GetReturnReasonList(UserData[0].Token);

                        if (response.Data != null)
                        {
                            ReturnReasonList = response.Data;

                            LocalManager<ClientListModel>.Instance.DeleteCollection("ReturnReasonList");

                            foreach (var item in response.Data)
                            {
                                LocalManager<ClientListModel>.Instance.SaveData(item, "ReturnReasonList");
                            }
                        }
                    }
                    else
                    {
                        ReturnReasonList = LocalManager<ClientListModel>.Instance.ReadListOfData("ReturnReasonList");
                    }
                    // Products load last. The loading popup pushed by GetClientByUserId is then
                    // closed here.
                    GetProductsByUserId();
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }

        public ICommand OpenPopUpForBatchCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // The batch popup has no guard. It shows whatever BatchList holds, which is
                    // empty right after an item change.
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, false, false, true), true);

                    return;
                });
            }
        }

        public ICommand AddItemAddCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (AddedItemsList != null && AddedItemsList.Count > 0 && SelectedBatch != null)
                    {
                        // Rebuilds the running total for the selected batch from the lines already
                        // added. The lines are grouped by BatchNo, each group's Quantity is
                        // summed, and the group for this batch is taken. Example: two lines on
                        // batch 7 with 2 and 3 give 5. If no line uses the batch, the total keeps
                        // its value, which is 0 right after a batch is picked.
                        var previousItem = AddedItemsList.GroupBy(x => x.BatchNo).Select(grp => new { ID = grp.Key, Value = grp.Sum(u => u.Quantity) }).ToList().Where(x => x.ID == SelectedBatch.Value).FirstOrDefault();
                        if (previousItem != null)
                        {
                            ReturnOrderAddedItemsQuantity = Convert.ToDecimal(previousItem.Value);
                        }
                    }
                    // Quantity, seller, item, batch and reason are required. An invoice is not
                    // checked here. QuantityForAddItem must parse as a decimal for the checks
                    // below.
                    if (string.IsNullOrEmpty(QuantityForAddItem) || SellerSelected == null || ItemSelected == null || SelectedBatch == null || SelectedReturnReason == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "ok");
                    }
                    else if (ReturnOrderRemaningItems < decimal.Parse(QuantityForAddItem) || ReturnOrderRemaningItems < ReturnOrderAddedItemsQuantity + decimal.Parse(QuantityForAddItem))
                    {
                        // Shown when the new quantity, alone or added to the batch's running
                        // total, exceeds what remains for the batch. Example: 7 remaining with 4
                        // already added. Entering 5 gives 9 > 7, so the alert shows. Entering 3
                        // gives exactly 7, which passes.
                        await Application.Current.MainPage.DisplayAlert("Alert", "Return quantity can't be greater than " + Constants.RemainingQuantity + " ( " + ReturnOrderRemaningItems.ToString() + " ) ", "ok");

                    }
                    else
                    {
                        if (AddedItemsList != null && AddedItemsList.Count > 0)
                        {
                            // A product may appear only once per seller, whatever its batch or
                            // reason. A second attempt shows "Product already added".
                            var FoundItem = AddedItemsList.Where(d => d.SellerId == SellerSelected.Value && d.ProductId == ItemSelected.Value).FirstOrDefault();
                            if (FoundItem == null)
                            {
                                ProductDetails newItem = new ProductDetails();
                                newItem.SellerId = SellerSelected.Value;
                                newItem.ProductId = ItemSelected.Value;
                                newItem.ProductName = ItemSelected.Text;
                                newItem.ReasonOfReturn = SelectedReturnReason.Text;
                                newItem.ReasonOfReturnId = SelectedReturnReason.Value;
                                newItem.Quantity = decimal.Parse(QuantityForAddItem);
                                newItem.BatchNo = SelectedBatch.Value;

                                if (SelectedBatch != null)
                                {
                                    newItem.BatchNo = SelectedBatch.Value;
                                }
                                AddedItemsList.Add(newItem);
                                // Keeps the running total in step, so the next add on the same
                                // batch is checked against it.
                                ReturnOrderAddedItemsQuantity += Convert.ToDecimal(newItem.Quantity);

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Alert", "Product already added", "ok");
                            }
                        }
                        else
                        {
                            // Reached when the list is null or has been emptied by removals. A new
                            // collection is assigned through the setter so the view rebinds to it.
                            AddedItemsList = new ObservableCollection<ProductDetails>();
                            ProductDetails newItem = new ProductDetails
                            {
                                SellerId = SellerSelected.Value,
                                ProductId = ItemSelected.Value,
                                ProductName = ItemSelected.Text,
                                ReasonOfReturn = SelectedReturnReason.Text,
                                ReasonOfReturnId = SelectedReturnReason.Value,
                                Quantity = decimal.Parse(QuantityForAddItem),
                                BatchNo = SelectedBatch != null ? SelectedBatch.Value : 0
                            };


                            if (SelectedBatch != null)
                            {
                                newItem.BatchNo = SelectedBatch.Value;
                            }
                            AddedItemsList.Add(newItem);
                            ReturnOrderAddedItemsQuantity += Convert.ToDecimal(newItem.Quantity);
                        }
                        // Each line adds 51 * 2 + 10 = 112 to the height, so 3 lines give 336.
                        // This reset also runs after the "Product already added" alert.
                        AddItemListHeight = (AddedItemsList.Count) * 51 * 2 + 10 * AddedItemsList.Count;

                        // Clears the per-line picks for the next entry. ItemSelected set to null
                        // only notifies. The seller, the invoice and ReturnOrderRemaningItems stay
                        // as they were.
                        ItemSelected = null;
                        SelectedReturnReason = null;
                        QuantityForAddItem = string.Empty;

                        // clear the values
                        ItemName = "Select";
                        SelectedBatch = null;
                        SelectedBatchText = "Select batch";

                    }
                    return;
                });
            }
        }

        public ICommand SubmitCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // Checks run in order: client, seller, then at least one line. The first
                    // failure shows its alert and stops the command.
                    if (ClientSelected == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Select client", "ok");
                        return;
                    }
                    if (SellerSelected == null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Select seller", "ok");
                        return;
                    }
                    if (AddedItemsList == null || AddedItemsList.Count == 0)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Minimum one item need to be added", "ok");
                        return;
                    }

                    // DistributorId and SellerId both take the selected seller. IsWellalor comes
                    // from the client's IsDirectClient; a null one counts as not direct.
                    AddReturnOrderViewModel viewModel = new AddReturnOrderViewModel
                    {
                        ClientId = ClientSelected.Value,
                        SellerId = SellerSelected.Value,
                        IsWellalor = Convert.ToBoolean(ClientSelected.IsDirectClient),
                        ProductList = AddedItemsList.ToList(),
                        DistributorId = SellerSelected.Value
                    };

                    // Without a stored profile, SalesRepresentativeId and CreatedBy stay unset,
                    // and the branch below that sends the order is skipped.
                    var userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (userdata != null && userdata.Count > 0)
                    {
                        viewModel.SalesRepresentativeId = userdata[0].UserId;

                        viewModel.CreatedBy = userdata[0].UserId;
                    }
                    // The invoice is optional. Its Value goes into both InvoiceId and InvoiceNo.
                    if (SelectedInvoice != null)
                    {
                        viewModel.InvoiceId = SelectedInvoice.Value;
                        viewModel.InvoiceNo = SelectedInvoice.Value;
                    }
                    try
                    {
                        // Each branch below closes this loading popup, or the catch closes all
                        // popups.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);
                        if (userdata != null && userdata.Count > 0)
                        {
                            if (Settings.Instance.IsInternetAvailable())
                            {
                                var response = await APIManager.Instance.AddReturnOrder(userdata[0].Token, viewModel);

                                // Success is judged only by the StatusCode compared with
                                // StatusCode.Success as an int.
                                if (response.StatusCode == (int)StatusCode.Success)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Return order added successfully", "ok");

                                    // This requires MainPage to be a MasterDetailPage whose Detail
                                    // is a NavigationPage. It closes the flyout and pops this form
                                    // off the detail stack.
                                    var rootPage = Application.Current.MainPage as MasterDetailPage;
                                    var detail_navigation_page = rootPage.Detail as NavigationPage;
                                    rootPage.IsPresented = false;
                                    rootPage.IsEnabled = true;
                                    await detail_navigation_page.PopAsync();

                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                                    }
                                    // Reloads the pending-returns list so the new order shows
                                    // there.
                                    returnPendingViewModel.GetListOfReturnData();
                                }
                                else
                                {
                                    // On a failed response the form stays open with its lines, so
                                    // the user can submit again.
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Issue while submitting return order", "ok");
                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                                    }
                                }
                            }
                            else
                            {
                                // Offline, the whole order is stored in the local
                                // "ReturnOrderSyncList" collection. No alert is shown and the form
                                // stays open.
                                LocalManager<AddReturnOrderViewModel>.Instance.SaveData(viewModel, "ReturnOrderSyncList");

                                if (Settings.Instance.IsPopupStackContains())
                                {
                                    await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        // Covers failures from the API call and from the navigation above. All
                        // popups are closed and a generic alert is shown.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                        await Application.Current.MainPage.DisplayAlert("Alert", "Issue while submitting return order", "ok");
                        Console.WriteLine("Error at Lead List api" + e);
                    }
                });
            }
        }

        public List<ClientListModel> invoiceList;
        public ClientListModel selectedInvoice;


        async void GetInvoiceListByClientIdAndSellerId()
        {
            try
            {
                // Both picks are needed. The SellerSelected setter calls this only when a client
                // is also set.
                if (ClientSelected != null && SellerSelected != null)
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);

                    var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (UserData != null && UserData.Count > 0)
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            // A null IsWellalor on the seller throws on this cast, and the catch
                            // closes the popups without changing InvoiceList.
                            ApiResponseModel<List<ClientListModel>> response = await APIManager.Instance.GetInvoiceListByClientIdAndSellerId(UserData[0].Token, ClientSelected.Value, SellerSelected.Value, (bool)SellerSelected.IsWellalor);

                            if (response.Data != null)
                            {
                                // Offline, or when response.Data is null, InvoiceList is left as
                                // it was. For a client that is not direct, ClientSelected has
                                // already reset it to an empty list.
                                InvoiceList = response.Data;
                            }
                        }
                    }
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        // Closes only the top popup, the loading popup pushed above.
                        await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }

        public ObservableCollection<ProductDetails> addedItemsList;

        public List<ClientListModel> InvoiceList
        {
            get
            {
                return invoiceList;
            }
            set { invoiceList = value; OnPropertyChanged("InvoiceList"); }
        }

        public ClientListModel SelectedInvoice
        {
            get { return selectedInvoice; }
            set
            {
                selectedInvoice = value;
                // A null invoice, as set when the client changes, starts no fetch and leaves
                // ListOfItemName as it was.
                if (value != null)
                {
                    GetProductListByInvoiceId(value.Value);
                }
                OnPropertyChanged("SelectedInvoice");
            }
        }

        async void GetProductsByUserId()
        {
            try
            {
                var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (UserData != null && UserData.Count > 0)
                {

                    // Online, this step does nothing but close the loading popup.
                    if (!Settings.Instance.IsInternetAvailable())
                    {
                        // Offline, products are read from the local "VisitDetailListModel"
                        // collection; online they come with the chosen invoice. If that collection
                        // is empty, the null result throws and the catch closes the popups.
                        var storedProducts = LocalManager<ProductsModel>.Instance.ReadListOfData("VisitDetailListModel").FirstOrDefault();

                        // A catalog with a null ProductList gives an empty item list, not null.
                        ListOfItemName = (storedProducts.ProductList != null) ? new ObservableCollection<ProductListModel>(storedProducts.ProductList) : new ObservableCollection<ProductListModel>();
                    }
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }

        public BatchListModel selectedBatch;
        public List<BatchListModel> batchList;
        public string _selectedBatchText = "Select batch";

        async void GetProductBatchesByProductIdAndInvoiceId()
        {
            try
            {
                // The call below also reads SelectedInvoice. ItemSelected calls this only when an
                // invoice is set.
                if (ItemSelected != null && SellerSelected != null)
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);

                    var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (UserData != null && UserData.Count > 0)
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            // A null IsWellalor on the seller makes .Value throw. The catch then
                            // closes the popups and leaves BatchList as cleared by ItemSelected.
                            ApiResponseModel<List<BatchListModel>> response = await APIManager.Instance.GetProductBatchesByProductIdAndInvoiceId(UserData[0].Token, ItemSelected.Value, SelectedInvoice.Value, SellerSelected.IsWellalor.Value);

                            if (response.Data != null)
                            {
                                BatchList = response.Data;
                            }
                        }
                    }
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        // Closes every popup, not only the one pushed above.
                        await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                    }
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }
        async void GetProductListByInvoiceId(long invoiceId)
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);

                var UserData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (UserData != null && UserData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        // SellerSelected must be set and have a non-null IsWellalor. Otherwise
                        // this throws, the catch closes all popups, and ListOfItemName keeps its
                        // old items.
                        ApiResponseModel<List<ProductListModel>> response = await APIManager.Instance.GetProductListByInvoiceIdApi(UserData[0].Token, invoiceId, SellerSelected.IsWellalor.Value);

                        if (response.Data != null)
                        {
                            ListOfItemName = new ObservableCollection<ProductListModel>(response.Data);
                        }
                    }
                }
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.WriteLine("Error at Lead List api" + e);
            }
        }
        private List<ProductDetails> ReturnOrderItemsDetails { get; set; }


        public ICommand OnRemoveStockFromAddItemListTapped
        {
            get
            {
                return new Command((s) =>
                {
                    // The tapped line arrives as the command parameter. Anything that is not a
                    // ProductDetails becomes null and matches no line.
                    var tappedItem = s as ProductDetails;

                    if (AddedItemsList != null && AddedItemsList.Count > 0)
                    {
                        if (AddedItemsList.Contains(tappedItem))
                        {
                            // The line's quantity is taken off the running total, whichever batch
                            // the line used.
                            ReturnOrderAddedItemsQuantity -= Convert.ToDecimal(tappedItem.Quantity);
                            AddedItemsList.Remove(tappedItem);
                            // After a removal the height is 50 per line plus 74, so 2 lines left
                            // give 174. With no lines left, the check below sets it to 0 instead
                            // of 74.
                            AddItemListHeight = (AddedItemsList.Count) * 50 + 74;
                        }
                        if (AddedItemsList == null || AddedItemsList.Count == 0)
                        {
                            AddItemListHeight = 0;
                        }

                    }
                    return;
                });
            }
        }

        public ObservableCollection<ProductDetails> AddedItemsList
        {
            get { return addedItemsList; }
            set { addedItemsList = value; OnPropertyChanged("AddedItemsList"); }
        }
        public List<BatchListModel> BatchList
        {
            get
            {
                return batchList;
            }
            set { batchList = value; OnPropertyChanged("BatchList"); }
        }

        public string quantityForAddItem;
        public string QuantityForAddItem
        {
            get { return quantityForAddItem; }
            set { quantityForAddItem = value; OnPropertyChanged("QuantityForAddItem"); }
        }
        /// <summary>
        /// Zero while no lines exist. The add and remove commands recompute it from the line count.
        /// </summary>
        private int addItemListHeight = 0;
        public int AddItemListHeight
        {
            get { return addItemListHeight; }
            set { addItemListHeight = value; OnPropertyChanged("AddItemListHeight"); }
        }

        /// <summary>
        /// How much of the selected batch can still be returned. It is set only by the
        /// SelectedBatch setter.
        /// </summary>
        public decimal _returnOrderRemaningItems = 0;
        public decimal ReturnOrderRemaningItems
        {
            get { return _returnOrderRemaningItems; }
            set { _returnOrderRemaningItems = value; OnPropertyChanged("ReturnOrderRemaningItems"); }
        }

        /// <summary>
        /// Total quantity already added for the selected batch. Picking a batch resets it to 0,
        /// AddItemAddCommand rebuilds it and adds to it, and removal subtracts from it.
        /// </summary>
        public decimal _returnOrderAddedItemsQuantity = 0;

        public decimal ReturnOrderAddedItemsQuantity
        {
            get { return _returnOrderAddedItemsQuantity; }
            set { _returnOrderAddedItemsQuantity = value; OnPropertyChanged("ReturnOrderAddedItemsQuantity"); }
        }
        public BatchListModel SelectedBatch
        {
            get { return selectedBatch; }
            set
            {
                selectedBatch = value;
                if (value != null)
                {
                    SelectedBatchText = value.Text;

                    // Replaces the stored batch with the matching entry from BatchList by Value.
                    // The getter then returns that entry, not the object passed in.
                    selectedBatch = BatchList.Where(s => s.Value == value.Value).FirstOrDefault();
                    // Example: 12 dispatched and 5 already returned leave 7 that can still be
                    // returned.
                    ReturnOrderRemaningItems = Convert.ToDecimal(selectedBatch.DispatchedQuantity - selectedBatch.ReturnQuantity);
                    // Reset for the new batch. AddItemAddCommand then rebuilds it from any lines
                    // already on this batch.
                    ReturnOrderAddedItemsQuantity = 0;
                }
                OnPropertyChanged("SelectedBatch");
            }
        }

        public string SelectedBatchText
        {
            get { return _selectedBatchText; }
            set { _selectedBatchText = value; OnPropertyChanged("SelectedBatchText"); }
        }
        private bool _isBatchTextChangedPickerVisible;

        public bool IsBatchTextChangedPickerVisible
        {
            get { return _isBatchTextChangedPickerVisible; }
            set { _isBatchTextChangedPickerVisible = value; OnPropertyChanged("IsBatchTextChangedPickerVisible"); }
        }
        /// <summary>
        /// Keeps values that contain the text, ignoring case, and sorts them with the default
        /// string order. Example: "ab" over "xyz", "Cab" and "abc" gives "abc", "Cab". Empty text
        /// keeps every value.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } = (text, values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();

        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {
            // IsValid is recomputed from the whole Errors collection, not just this property.
            // RaiseErrorsChanged is then called with the property name, which is the caller's
            // member name when none is passed.
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }
    }
}
