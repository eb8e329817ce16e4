using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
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
    /// Backs the leads screen: the user's leads, filtered by status, and the form for a new one.
    /// Online the unfiltered list is kept in the "LeadList" collection; offline that collection is
    /// shown, with the leads added offline appended to it.
    /// </summary>
    public class LeadViewModel : BaseViewModel
    {
        bool _isRefreshing;
        public ObservableCollection<LeadsModel> leadsList;
        public List<AlongWithUserList> statusList;
        public AlongWithUserList statusSelected;

        public LeadViewModel()
        {
            GetStatusList();
            GetListOfLeads();
        }

        /// <summary>
        /// Loads the statuses to filter by, after an "All" entry (Value 0) that clears the filter.
        /// Offline the list stays empty.
        /// </summary>
        async void GetStatusList()
        {
            try
            {
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (user != null && user.Count != 0 && Settings.Instance.IsInternetAvailable())
                {
                    var response = await APIManager.Instance.GetStatusList(user[0].Token);
                    if (response != null && response.Data != null)
                    {
                        List<AlongWithUserList> list = new List<AlongWithUserList> { new AlongWithUserList { Value = 0, Text = "All" } };
                        list.AddRange(response.Data);
                        StatusList = list;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error at lead status list " + ex);
            }
        }

        /// <summary>
        /// Loads the first page of the user's leads for the selected status. NewLeadViewModel
        /// calls it after a lead is added.
        /// </summary>
        public async void GetListOfLeads()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (user != null && user.Count != 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        LeadRequestModel requestModel = new LeadRequestModel
                        {
                            UserId = user[0].UserId,
                            StatusId = StatusSelected != null && StatusSelected.Value != 0 ? StatusSelected.Value : (long?)null,
                            pagingParameterViewModel = new PagingParameterViewModel { pageNumber = 1 }
                        };
                        var response = await APIManager.Instance.GetLeadListByUserId(user[0].Token, requestModel);
                        if (response != null && response.Data != null)
                        {
                            LeadsList = new ObservableCollection<LeadsModel>(response.Data);
                            // Only the unfiltered list replaces the offline copy.
                            if (requestModel.StatusId == null)
                            {
                                LocalManager<LeadsModel>.Instance.DeleteCollection("LeadList");
                                foreach (var item in response.Data)
                                {
                                    LocalManager<LeadsModel>.Instance.SaveData(item, "LeadList");
                                }
                            }
                        }
                    }
                    else
                    {
                        LeadsList = new ObservableCollection<LeadsModel>(LocalManager<LeadsModel>.Instance.ReadListOfData("LeadList"));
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
                Console.WriteLine("Error at Lead List api" + ex);
            }
        }

        public ICommand OpenNewLeadPageCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    MasterDetailPage master = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage nav = master.Detail as NavigationPage;
                    master.IsPresented = false;
                    // The menu's swipe stays off while the form is open; NewLeadViewModel turns
                    // it back on when it pops the form.
                    master.IsGestureEnabled = false;
                    await nav.PushAsync(new NewLeadPage(this));
                });
            }
        }

        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    // GetListOfLeads cannot be awaited, so the spinner stays on for a fixed second.
                    GetListOfLeads();
                    await Task.Delay(1000);
                    IsRefreshing = false;
                });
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

        public ObservableCollection<LeadsModel> LeadsList
        {
            get { return leadsList; }
            set
            {
                leadsList = value;
                OnPropertyChanged("LeadsList");
            }
        }

        public List<AlongWithUserList> StatusList
        {
            get { return statusList; }
            set
            {
                statusList = value;
                OnPropertyChanged("StatusList");
            }
        }

        /// <summary>
        /// Picking another status reloads the list for it.
        /// </summary>
        public AlongWithUserList StatusSelected
        {
            get { return statusSelected; }
            set
            {
                bool isChanged = statusSelected != value;
                statusSelected = value;
                OnPropertyChanged("StatusSelected");
                if (isChanged && value != null)
                {
                    GetListOfLeads();
                }
            }
        }
    }
}
