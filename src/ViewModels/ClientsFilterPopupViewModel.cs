/*
 * Drives the client filter popup. The constructor starts two independent, unawaited loads that
 * fill the client type and client sub type dropdowns. The submit command pushes the chosen filter
 * into the ClientsViewModel that opened the popup and asks it to reload. When online, each load
 * fetches its list from the API with the stored user token and overwrites its local cache
 * collection; when offline, it reads that cache instead. The two loads share no state beyond the
 * user profile they read, so either can finish first, and the selections and typed name live only
 * here until submit copies them over.
 */
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Services;
using ZenreVo.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class ClientsFilterPopupViewModel : BaseViewModel
    {
        /// <summary>
        /// The list view model this popup filters. Submit writes its ClientTypeId, ClientSubTypeId,
        /// ClientName and PageNumber, then calls its GetAllClients.
        /// </summary>
        private ClientsViewModel _clientsViewModel;
        public ObservableCollection<DropDownListModel> _clientTypesList;
        public ObservableCollection<DropDownListModel> _clientSubTypeList;
        /// <summary>
        /// Starts as an empty string, so submitting without typing still sends string.Empty as the
        /// client name.
        /// </summary>
        public string _clientNametxt = string.Empty;
        public DropDownListModel _selectedClientType;
        public DropDownListModel _selectedClientSubType;

        public ClientsFilterPopupViewModel(ClientsViewModel clientsViewModel)
        {
            this._clientsViewModel = clientsViewModel;
            // Both lists exist before the loads start, so the pickers bind to empty collections
            // until data arrives.
            ClientTypesList = new ObservableCollection<DropDownListModel>();
            ClientSubTypeList = new ObservableCollection<DropDownListModel>();
            // Neither call is awaited; each is async void and updates its own list independently.
            GetClientTypes();
            GetClientSubType();
        }

        #region "Private" 

        public async void GetClientTypes()
        {
            try
            {
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    // With no stored profile or no token, nothing is fetched and the dropdown
                    // stays empty, with no alert for this case.
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        ApiResponseModel<List<DropDownListModel>> response = await APIManager.Instance.GetClientTypeListApi(users[0].Token);
                        if (response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                // The whole collection is replaced, so the bound picker receives
                                // one change notification.
                                ClientTypesList = new ObservableCollection<DropDownListModel>(response.Data);

                                // The cached collection is cleared before each item is saved under
                                // the same name, so it ends up holding only this response's types.
                                LocalManager<LocalDropDownListModel>.Instance.DeleteCollection("ClientTypeList");
                                foreach (var item in ClientTypesList)
                                {
                                    LocalDropDownListModel localDataobj = AutoMapper.Mapper.Map<DropDownListModel, LocalDropDownListModel>(item);
                                    LocalManager<LocalDropDownListModel>.Instance.SaveData(localDataobj, "ClientTypeList");
                                }
                            }
                            else
                            {
                                // An empty successful response and a non-success status each show
                                // an alert and leave both the list and the cache unchanged.
                                await Application.Current.MainPage.DisplayAlert("Error", "No clients found", "OK");
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to get client list", "OK");
                        }
                    }
                }
                else
                {
                    // Offline, the dropdown is filled from the last cached set; a missing or empty
                    // cache leaves it empty without any alert.
                    List<DropDownListModel> clientTypelocalList = LocalManager<DropDownListModel>.Instance.ReadListOfData("ClientTypeList");
                    if (clientTypelocalList != null && clientTypelocalList.Count > 0)
                    {
                        ClientTypesList = new ObservableCollection<DropDownListModel>(clientTypelocalList);
                    }
                }
            }
            catch (Exception ex)
            {
                // This method pushes no popup, so only a loading popup left on top is removed, not
                // the filter popup itself.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is LoadingPopup)
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }

        public async void GetClientSubType()
        {
            try
            {
                if (Settings.Instance.IsInternetAvailable())
                {
                    List<UserModel> users = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                    if (users != null && users.Count > 0 && !string.IsNullOrEmpty(users[0].Token))
                    {
                        ApiResponseModel<List<DropDownListModel>> response = await APIManager.Instance.GetClientSubTypesApi(users[0].Token);
                        if (response.StatusCode == (int)StatusCode.Success)
                        {
                            if (response.Data != null && response.Data.Count > 0)
                            {
                                // Same flow as GetClientTypes, but against the sub type API and
                                // the ClientSubTypeList cache collection.
                                ClientSubTypeList = new ObservableCollection<DropDownListModel>(response.Data);

                                // Clearing first means the cache afterwards mirrors only this
                                // response's sub types.
                                LocalManager<LocalDropDownListModel>.Instance.DeleteCollection("ClientSubTypeList");
                                foreach (var item in ClientSubTypeList)
                                {
                                    LocalDropDownListModel localDataobj = AutoMapper.Mapper.Map<DropDownListModel, LocalDropDownListModel>(item);
                                    LocalManager<LocalDropDownListModel>.Instance.SaveData(localDataobj, "ClientSubTypeList");
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Error", "No clients found", "OK");
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error", "Unable to get client list", "OK");
                        }
                    }
                }
                else
                {
                    // Offline fallback reads the sub type cache; an empty or missing cache keeps
                    // the empty list.
                    List<DropDownListModel> ClientSubTypelocalList = LocalManager<DropDownListModel>.Instance.ReadListOfData("ClientSubTypeList");
                    if (ClientSubTypelocalList != null && ClientSubTypelocalList.Count > 0)
                    {
                        ClientSubTypeList = new ObservableCollection<DropDownListModel>(ClientSubTypelocalList);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is LoadingPopup)
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                // Exceptions are logged, and the sub type list keeps its earlier contents.
                Console.Write("ERROR CLIENT VIEW MODEL");
                Console.Write("ERROR CLIENT VIEW MODEL" + ex);
            }
        }
        #endregion

        #region "Commands"
        /// <summary>
        /// The getter builds a new Command on each read. PopAllPopupAsync removes every popup on
        /// the stack, so this closes the filter and anything stacked above it without changing the
        /// ClientsViewModel.
        /// </summary>
        public ICommand CancelClicked
        {
            get
            {
                return new Command(async s =>
                {
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                    }
                    return;
                });
            }
        }

        public ICommand SubmitClientFilter
        {
            get
            {
                return new Command(async s =>
                {
                    // A null selection skips the assignment, so leaving a dropdown unselected
                    // keeps whatever id the ClientsViewModel already had; the name below, by
                    // contrast, is always overwritten.
                    if (SelectedClientType != null)
                    {
                        _clientsViewModel.ClientTypeId = SelectedClientType.Value;
                    }
                    if (SelectedClientSubType != null)
                    {
                        _clientsViewModel.ClientSubTypeId = SelectedClientSubType.Value;
                    }
                    _clientsViewModel.ClientName = ClientNametxt;
                    // Resets paging so the filtered results start from the first page. For
                    // example, after scrolling to page 3, a new filter loads page 1.
                    _clientsViewModel.PageNumber = 1;
                    // GetAllClients is called without awaiting, and this command itself pops no
                    // popup.
                    _clientsViewModel.GetAllClients();
                    return;
                });
            }
        }
        #endregion

        #region "Public Properties"
        /// <summary>
        /// Setters raise OnPropertyChanged with a literal name, which must match the bound
        /// property.
        /// </summary>
        public ObservableCollection<DropDownListModel> ClientTypesList
        {
            get
            {
                return _clientTypesList;
            }
            set
            {
                _clientTypesList = value;
                OnPropertyChanged("ClientTypesList");
            }
        }

        public ObservableCollection<DropDownListModel> ClientSubTypeList
        {
            get
            {
                return _clientSubTypeList;
            }
            set
            {
                _clientSubTypeList = value;
                OnPropertyChanged("ClientSubTypeList");
            }
        }

        public string ClientNametxt
        {
            get
            {
                return _clientNametxt;
            }
            set
            {
                _clientNametxt = value;
                OnPropertyChanged("ClientNametxt");
            }
        }

        public DropDownListModel SelectedClientType
        {
            get
            {
                return _selectedClientType;
            }
            set
            {
                _selectedClientType = value;
                OnPropertyChanged("SelectedClientType");
            }
        }

        public DropDownListModel SelectedClientSubType
        {
            get
            {
                return _selectedClientSubType;
            }
            set
            {
                _selectedClientSubType = value;
                OnPropertyChanged("SelectedClientSubType");
            }
        }
        #endregion
    }
}
