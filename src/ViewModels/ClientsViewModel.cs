/*
 * Loads a page of clients for the signed-in user from the API and exposes them to a bound view,
 * along with a pair of flags for the list and no-data states. The constructor checks connectivity
 * and either starts a load or shows the no-data state. GetAllClients reads the stored user profile
 * and builds a request from the current filter properties and page number. On success it replaces
 * ClientsList. The filter popup is given this instance, which lets it reach the filter properties
 * that the next GetAllClients call reads. Every load runs under a loading popup that is removed
 * when the load ends or when an exception is caught.
 */
namespace ZenreVo.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Rg.Plugins.Popup.Extensions;
    using ZenreVo.Helper;
    using ZenreVo.Manager;
    using ZenreVo.Models;
    using ZenreVo.PopUpViews;
    using Xamarin.Forms;

    public class ClientsViewModel : BaseViewModel
    {
        /// <summary>
        /// This is the public backing field of ClientsList; assigning it directly skips the change
        /// notification that the property setter raises.
        /// </summary>
        public ObservableCollection<ClientsListModel> _clientsList;
        string _clientName = string.Empty;
        bool _isRefreshing;
        /// <summary>
        /// The type and subtype ids sent as filters; zero is the value they are reset to after a
        /// load that the server answers with success.
        /// </summary>
        long _clientTypeId;

        long _clientSubTypeId;
        bool _isNoDataFound;
        /// <summary>
        /// The page number starts at 1 and is sent as pageNumber; nothing in this class changes it.
        /// </summary>
        int _pageNumber = 1;
        bool _isClientvisible = true;


        /// <summary>
        /// When online, an empty collection is assigned before the load starts, so the view binds
        /// to a non-null list while the request runs. When offline, the list stays null and only
        /// the no-data state is shown.
        /// </summary>
        public ClientsViewModel()
        {
            if (Settings.Instance.IsInternetAvailable())
            {

                IsClientvisible = true;
                IsNoDataFound = false;

                ClientsList = new ObservableCollection<ClientsListModel>();
                GetAllClients();
            }
            else
            {
                IsClientvisible = false;
                IsNoDataFound = true;
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await it: it returns at its first await, and
        /// any exception is handled inside instead of reaching the caller.
        /// </summary>
        public async void GetAllClients()
        {
            try
            {


                // The loading popup is pushed before the connectivity check, so the offline path
                // also pushes it and then removes it further down.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());

                if (Settings.Instance.IsInternetAvailable())
                {
                    // Only the first cached profile entry is used. Without a token no request is
                    // made, and the method just removes the popup.
                    var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (user != null && user.Count != 0 && !string.IsNullOrEmpty(user[0].Token))
                    {
                        ClientRequestModel clientRequestModel = new ClientRequestModel();
                        clientRequestModel.UserId = user[0].UserId;
                        // The filter values come from the bound properties as they are at call
                        // time, so anything the filter popup set is sent here.
                        clientRequestModel.ClientTypeId = ClientTypeId;
                        clientRequestModel.ClientSubTypeId = ClientSubTypeId;
                        clientRequestModel.clientName = ClientName;
                        clientRequestModel.pagingParameterViewModel = new PagingParameterViewModel { pageNumber = PageNumber };

                        var response = await APIManager.Instance.GetAllClientsByUserIdApi(user[0].Token, clientRequestModel);

                        // On a non-success status, a generic error is shown and the filters are
                        // left as they were, so a retry sends the same filter again.
                        if (response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.Count > 0)
                            {

                                // The whole collection is replaced, not cleared and refilled, so
                                // the view gets one ClientsList change notification.
                                ClientsList = new ObservableCollection<ClientsListModel>(response.Data);
                                IsClientvisible = true;
                                IsNoDataFound = false;

                                //resetting the values

                                ClientTypeId = 0;
                                // Together with the type id above, the subtype and name are
                                // cleared, so the next refresh asks for the unfiltered list.
                                ClientSubTypeId = 0;
                                ClientName = string.Empty;
                                clientRequestModel.pagingParameterViewModel = new PagingParameterViewModel { };

                            }
                            else
                            {

                                // On success with no rows, the server's message is shown, the
                                // previous ClientsList stays on screen, and the filters are still
                                // reset.
                                await Application.Current.MainPage.DisplayAlert("Alert!!", response.Message, "OK");
                                ClientTypeId = 0;
                                ClientSubTypeId = 0;
                                ClientName = string.Empty;
                                clientRequestModel.pagingParameterViewModel = new PagingParameterViewModel { };
                            }

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to get client list", "OK");
                        }
                    }

                }
                // Only the top popup is popped here, which is expected to be the loading popup
                // pushed at the start.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
            }
            catch (Exception e)
            {
                // After a failure, all popups are popped, because it is unknown how many are
                // stacked at that point.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + e);



            }


        }
        /// <summary>
        /// Each read of this property builds a new Command around GetAllClients.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        IsRefreshing = true;

                        GetAllClients();

                        IsRefreshing = false;
                    }
                    catch (Exception)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                    }

                });
            }
        }

        /// <summary>
        /// The filter popup opens only when online; offline, the command does nothing and shows no
        /// message.
        /// </summary>
        public ICommand FilterCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            // The popup gets this view model so it can set filters and start a
                            // reload through it.
                            await Application.Current.MainPage.Navigation.PushPopupAsync(new ClientsFilterPopup(this));

                        }

                    }
                    catch (Exception)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                    }
                });
            }
        }



        public ObservableCollection<ClientsListModel> ClientsList
        {
            get { return _clientsList; }
            set
            {
                _clientsList = value;
                OnPropertyChanged("ClientsList");
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public long ClientTypeId
        {
            get { return _clientTypeId; }
            set
            {
                _clientTypeId = value;
                OnPropertyChanged("ClientTypeId");
            }
        }

        public long ClientSubTypeId
        {
            get { return _clientSubTypeId; }
            set
            {
                _clientSubTypeId = value;
                OnPropertyChanged("ClientSubTypeId");
            }
        }
        public string ClientName
        {
            get { return _clientName; }
            set
            {
                _clientName = value;
                OnPropertyChanged("ClientName");
            }
        }

        public int PageNumber
        {
            get { return _pageNumber; }
            set
            {
                _pageNumber = value;
                OnPropertyChanged("PageNumber");
            }
        }


        /// <summary>
        /// IsNoDataFound and IsClientvisible are always set together, to opposite values.
        /// </summary>
        public bool IsNoDataFound
        {
            get { return _isNoDataFound; }
            set
            {
                _isNoDataFound = value;
                OnPropertyChanged("IsNoDataFound");
            }
        }


        public bool IsClientvisible
        {
            get { return _isClientvisible; }
            set
            {
                _isClientvisible = value;
                OnPropertyChanged("IsClientvisible");
            }
        }
    }
}
