/*
 * Backs a form for recording a payment collection against one of a client's invoices. The
 * constructor starts a background chain that loads modes of payment and then the user's clients.
 * Each list comes from the API when the network is up and is mirrored into local storage, or is
 * read back from that storage when offline; a loading popup covers the chain. Picking a client
 * starts an invoice fetch for that client. UpdateCommand validates the fields in a fixed order,
 * then posts the collection or, offline, stores it locally, pops the page and asks the owning list
 * view model to reload.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Plugin.Media;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Forms;
using AutoMapper;
using System.Text.RegularExpressions;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Form state is exposed as bindable properties, and each setter raises a change notification
    /// naming its property with a string literal, so the literal has to be kept in step when a
    /// property is renamed.
    /// </summary>
    public class NewCollectionViewModel : BindableViewModel
    {
        /// <summary>
        /// The list view model that opened this form. It may be null, and then a successful save
        /// skips the list reload.
        /// </summary>
        CollectionsListViewModel collectionsListViewModel;

        public NewCollectionViewModel(CollectionsListViewModel collectionsListViewModel)
        {
            this.collectionsListViewModel = collectionsListViewModel;
            // Called without await because a constructor cannot await. The properties fill in
            // later through change notifications, so the lists are null until the loads finish.
            GetModeOfPayment();
        }

        /// <summary>
        /// Because this is async void and nothing awaits it, all failures are handled in its own
        /// catch. It pushes the loading popup that GetClientsByUserId pops later. With no stored
        /// user profile, neither list loads and the popup stays.
        /// </summary>
        private async void GetModeOfPayment()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                // The first stored profile supplies the token for the API calls.
                var userModel = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (userModel != null && userModel.Count != 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var _modeOfPayment = await APIManager.Instance.GetModeOfPayment(userModel[0].Token);
                        // If the server returns no Data, the list stays unset and the cached copy
                        // is left as it was.
                        if (_modeOfPayment.Data != null)
                        {
                            ListOfModeOfPayment = _modeOfPayment.Data;
                            // The cache is cleared before resaving so it holds exactly the latest
                            // server list, not old entries plus new ones.
                            LocalManager<ModeOfPaymentModel>.Instance.DeleteCollection("ModeOfPaymentList");
                            foreach (var item in ListOfModeOfPayment)
                            {
                                LocalManager<ModeOfPaymentModel>.Instance.SaveData(item, "ModeOfPaymentList");
                            }
                        }
                    }
                    else
                    {
                        // Offline fallback: uses whatever the last online load stored, which is
                        // empty if no online load has happened yet.
                        ListOfModeOfPayment = LocalManager<ModeOfPaymentModel>.Instance.ReadListOfData("ModeOfPaymentList");
                    }
                    // Chained here so clients load only after payment modes. The popup pushed
                    // above is closed at the end of that method.
                    GetClientsByUserId();
                }
            }
            catch (Exception ex)
            {
                // On failure the loading popup is removed so the form is not left blocked.
                // GetClientsByUserId is then never called.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at target title api" + ex);
            }
        }

        /// <summary>
        /// Same online-or-cache pattern as the payment modes, but the API call also takes the user
        /// id. Its success path ends the loading sequence.
        /// </summary>
        private async void GetClientsByUserId()
        {
            try
            {
                var userModel = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (userModel != null && userModel.Count != 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var _clientLists = await APIManager.Instance.GetDirectClientByUserId(userModel[0].Token, userModel[0].UserId);
                        if (_clientLists.Data != null)
                        {
                            ClientsList = _clientLists.Data;
                            LocalManager<ClientListModel>.Instance.DeleteCollection("ClientList");
                            foreach (var item in ClientsList)
                            {
                                LocalManager<ClientListModel>.Instance.SaveData(item, "ClientList");
                            }
                        }
                    }
                    else
                    {
                        ClientsList = LocalManager<ClientListModel>.Instance.ReadListOfData("ClientList");
                    }
                    // Closes every popup, including the loading popup pushed in GetModeOfPayment.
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
                Console.WriteLine("Error at target title api" + ex);
            }
        }

        #region Properties
        public List<ClientListModel> clientsList;
        public List<ClientListModel> ClientsList
        {
            get { return clientsList; }
            set
            {
                clientsList = value;
                OnPropertyChanged("ClientsList");
            }
        }

        /// <summary>
        /// Placeholder text shown while no client is chosen. The setter restores it on null or
        /// empty input, so ClientName is never empty.
        /// </summary>
        public string _clientName = "Type here..";
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _clientName = value;
                }
                else
                {
                    _clientName = "Type here..";
                }
                OnPropertyChanged("ClientName");
            }
        }

        public ClientListModel clientSelected;
        /// <summary>
        /// Assigning null keeps the earlier client but still raises the notification. A non-null
        /// client updates ClientName, sets ClientSelectedModel (which UpdateCommand validates) and
        /// starts the invoice fetch.
        /// </summary>
        public ClientListModel ClientSelected
        {
            get => clientSelected;
            set
            {
                if (value != null)
                {
                    clientSelected = value;
                    ClientName = value.Text;
                    ClientSelectedModel = value;
                    // Fire-and-forget call; InvoiceNumberList is replaced when the response
                    // arrives. InvoiceNumber is not reset here, so a previously picked invoice
                    // stays selected.
                    GetInvoiceNumber(value);
                }
                OnPropertyChanged("ClientSelected");
            }
        }

        public ClientListModel clientSelectedModel;
        public ClientListModel ClientSelectedModel
        {
            get => clientSelectedModel;
            set
            {
                clientSelectedModel = value;
                OnPropertyChanged("ClientSelectedModel");
            }
        }

        public List<ModeOfPaymentModel> listOfModeOfPayment;
        public List<ModeOfPaymentModel> ListOfModeOfPayment
        {
            get { return listOfModeOfPayment; }
            set
            {
                listOfModeOfPayment = value;
                OnPropertyChanged("ListOfModeOfPayment");
            }
        }


        public ModeOfPaymentModel modeOfPaymentSelected;
        /// <summary>
        /// IsCheque copies the chosen mode's IsClearanceDate flag. A null mode or a false flag
        /// gives false.
        /// </summary>
        public ModeOfPaymentModel ModeOfPaymentSelected
        {
            get => modeOfPaymentSelected;
            set
            {
                modeOfPaymentSelected = value;
                if (value?.IsClearanceDate == true)
                {
                    IsCheque = true;
                }
                else
                {
                    IsCheque = false;
                }
                OnPropertyChanged("ModeOfPaymentSelected");
            }
        }

        public bool isCheque;
        public bool IsCheque
        {
            get => isCheque;
            set
            {
                isCheque = value;
                OnPropertyChanged("IsCheque");
            }
        }

        public ObservableCollection<DropDownListModel> _invoiceNumberList;
        public DropDownListModel invoiceNumber;

        public ObservableCollection<DropDownListModel> InvoiceNumberList
        {
            get { return _invoiceNumberList; }
            set
            {
                _invoiceNumberList = value;
                OnPropertyChanged("InvoiceNumberList");
            }
        }


        /// <summary>
        /// Runs only when online and a profile exists. Offline, or when the response or its Data is
        /// null, InvoiceNumberList keeps its earlier contents, which may belong to the previous
        /// client.
        /// </summary>
        private async void GetInvoiceNumber(ClientListModel _clientListModel)
        {
            try
            {
                var userModel = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (userModel != null && userModel.Count != 0 && Settings.Instance.IsInternetAvailable())
                {
                    var invoicesResponse = await APIManager.Instance.GetInvoicesListByClientIdAPI(userModel[0].Token, _clientListModel.Value);
                    if (invoicesResponse != null && invoicesResponse.Data != null)
                    {
                        // A new ObservableCollection is assigned instead of being filled in place,
                        // so the setter's notification tells bindings to take the whole list.
                        InvoiceNumberList = new ObservableCollection<DropDownListModel>(invoicesResponse.Data);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error at Get invoice number api" + ex);
            }
        }

        public DropDownListModel InvoiceNumber
        {
            get => invoiceNumber;
            set
            {
                invoiceNumber = value;
                OnPropertyChanged("InvoiceNumber");
            }
        }

        /// <summary>
        /// Defaults to one day after construction time. UpdateCommand rejects any received date
        /// later than the current time, so this default fails validation until the user picks a
        /// date. For example, a form opened at 10:00 defaults to 10:00 the next day, which is later
        /// than now and is rejected.
        /// </summary>
        public DateTime? receivedDate = DateTime.Now.AddDays(1);
        public DateTime? ReceivedDate
        {
            get => receivedDate;
            set
            {
                receivedDate = value;
                OnPropertyChanged("ReceivedDate");
            }
        }

        /// <summary>
        /// Upper bound for the received-date picker, fixed one day after construction unless it is
        /// reassigned.
        /// </summary>
        public DateTime _receivedDateMax = DateTime.Now.AddDays(1);
        public DateTime ReceivedDateMax
        {
            get { return _receivedDateMax; }
            set
            {
                _receivedDateMax = value;
                OnPropertyChanged("ReceivedDateMax");
            }
        }


        /// <summary>
        /// Defaults to construction time. It is sent with every collection, whether or not IsCheque
        /// is set.
        /// </summary>
        public DateTime? clearanceDate = DateTime.Now;
        public DateTime? ClearanceDate
        {
            get => clearanceDate;
            set
            {
                clearanceDate = value;
                OnPropertyChanged("ClearanceDate");
            }
        }

        /// <summary>
        /// Lower bound for the clearance-date picker, fixed at construction time.
        /// </summary>
        public DateTime _clearanceDateMin = DateTime.Now;
        public DateTime ClearanceDateMin
        {
            get { return _clearanceDateMin; }
            set
            {
                _clearanceDateMin = value;
                OnPropertyChanged("ClearanceDateMin");
            }
        }

        public string transactionNumber;
        public string TransactionNumber
        {
            get => transactionNumber;
            set
            {
                transactionNumber = value;
                OnPropertyChanged("TransactionNumber");
            }
        }

        public string amount;
        public string Amount
        {
            get => amount;
            set
            {
                amount = value;
                OnPropertyChanged("Amount");
            }
        }

        /// <summary>
        /// Case-insensitive substring filter that returns the matches sorted. For text "ab" and
        /// values {"Cab", "Abe", "x"} it returns ["Abe", "Cab"]. It builds a new list and leaves
        /// the input collection unchanged.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
            (string text, ICollection<string> values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();
        #endregion

        #region UpdateCommand
        /// <summary>
        /// Each read of this property builds a new Command. Validation runs before the try block,
        /// so each failed check only shows an alert and returns without any network call.
        /// </summary>
        public ICommand UpdateCommand
        {
            get
            {
                return new Command(
                    async (s) =>
                    {
                        // TransactionNumber is rejected if this pattern matches any of its
                        // characters. The Regex is rebuilt on every execution.
                        Regex specialCharacters = new Regex(@"[~`!@#$%^&*()-+=|\{}':;.,<>/?]");

                        if (ClientSelectedModel == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Select client", "ok");
                            return;
                        }
                        if (InvoiceNumber == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Select Invoice number", "ok");
                            return;
                        }
                        // The received date must be set and no later than the current moment.
                        if (ReceivedDate == null || ReceivedDate > DateTime.Now)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Select received date", "ok");
                            return;
                        }
                        if (ModeOfPaymentSelected == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Select mode of payment", "ok");
                            return;
                        }
                        if (string.IsNullOrEmpty(TransactionNumber))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Select transaction number", "ok");
                            return;
                        }
                        // Reached only with a non-empty transaction number, because the previous
                        // check returns on empty input.
                        if (string.IsNullOrEmpty(TransactionNumber) || specialCharacters.IsMatch(TransactionNumber))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Special characters are not allowed in transaction number", "ok");
                            return;
                        }
                        if (string.IsNullOrEmpty(Amount))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Enter amount", "ok");
                            return;
                        }
                        // The amount must parse as a decimal under the current culture and be
                        // positive. For example, "0", "-5" and "abc" fail, while "12.50" passes
                        // where '.' is the decimal separator.
                        if (string.IsNullOrEmpty(Amount) || !decimal.TryParse(Amount, out decimal parsedAmount) || parsedAmount <= 0)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation alert", "Amount should be greater than 0", "ok");
                            return;
                        }
                        try
                        {
                            // Shows the loading popup for the save; each save outcome below pops
                            // it.
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                            var userModel = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                            if (userModel != null && userModel.Count != 0)
                            {
                                // Parsing Amount again cannot fail here, because the same string
                                // already passed TryParse above.
                                var newCollection = new AddCollectionModel
                                {
                                    ClientId = ClientSelectedModel.Value,
                                    InvoiceNo = InvoiceNumber.Value,
                                    ReceivedDate = ReceivedDate,
                                    ModeofPaymentId = ModeOfPaymentSelected.Value,
                                    Amount = decimal.Parse(Amount),
                                    ClearanceDate = ClearanceDate,
                                    TransactionNo = TransactionNumber
                                };
                                // The API takes a wrapper list even though only one collection is
                                // sent.
                                var addCollectionModel = new CollectionListModel()
                                {
                                    CollectionList = new List<AddCollectionModel>() { newCollection }
                                };
                                if (Settings.Instance.IsInternetAvailable())
                                {
                                    var response = await APIManager.Instance.AddCollectionAPI(userModel[0].Token, addCollectionModel, userModel[0].UserId);
                                    // Any status other than Success counts as failure and keeps
                                    // the form open with its values.
                                    if (response.StatusCode == (int)StatusCode.Success)
                                    {
                                        await Application.Current.MainPage.DisplayAlert("Alert", "Collection added Successfully", "OK");
                                        // Closes the side menu, turns swipe gestures back on, then
                                        // pops this form from the detail navigation stack.
                                        MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                                        NavigationPage detailNavigationPage = masterDetailPage.Detail as NavigationPage;
                                        masterDetailPage.IsPresented = false;
                                        masterDetailPage.IsGestureEnabled = true;
                                        await detailNavigationPage.PopAsync();

                                        // The loading popup is popped only after the page
                                        // navigation has finished.
                                        if (Settings.Instance.IsPopupStackContains())
                                        {
                                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                                        }
                                        // Reloads the list so the new collection shows up there.
                                        if (collectionsListViewModel != null)
                                        {
                                            collectionsListViewModel.GetCollectionList();
                                        }
                                    }
                                    else
                                    {
                                        if (Settings.Instance.IsPopupStackContains())
                                        {
                                            await Application.Current.MainPage.Navigation.PopPopupAsync();
                                        }
                                        await Application.Current.MainPage.DisplayAlert("Error", "Error while adding new collection", "OK");
                                    }
                                }
                                else
                                {
                                    // Offline: the entry is stored under its own local key and no
                                    // server call is made. The form closes without a success
                                    // alert.
                                    LocalManager<AddCollectionModel>.Instance.SaveData(newCollection, "ListOfCollectionList");
                                    MasterDetailPage masterDetailPage = Application.Current.MainPage as MasterDetailPage;
                                    NavigationPage detailNavigationPage = masterDetailPage.Detail as NavigationPage;
                                    masterDetailPage.IsPresented = false;
                                    masterDetailPage.IsGestureEnabled = true;
                                    await detailNavigationPage.PopAsync();


                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    }

                                    if (collectionsListViewModel != null)
                                    {
                                        collectionsListViewModel.GetCollectionList();
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Any exception from the save, navigation or API call lands here,
                            // closes the loading popup and shows the same error alert as a failed
                            // status.
                            if (Settings.Instance.IsPopupStackContains())
                            {
                                await Application.Current.MainPage.Navigation.PopPopupAsync();
                            }
                            await Application.Current.MainPage.DisplayAlert("Error", "Error while adding new collection", "OK");
                            Console.WriteLine("ERROR IN CHECK API " + ex);
                        }
                    });
            }
        }

        /// <summary>
        /// Opens the suggestion popup and passes it this view model, so the popup works on this
        /// form's state.
        /// </summary>
        public ICommand OpenPopUpCommand
        {
            get
            {
                return new Command(
                    async (s) =>
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this));
                    });
            }
        }
        #endregion

        /// <summary>
        /// Validity is recomputed from the whole Errors collection on each call. The compiler fills
        /// propertyName with the calling member's name, and that name is used when raising
        /// ErrorsChanged.
        /// </summary>
        public override void ValidateProperty([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            IsValid = !Errors.Any();
            RaiseErrorsChanged(propertyName);
        }
    }
}
