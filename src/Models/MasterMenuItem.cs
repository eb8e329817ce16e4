/*
 * Models one entry of the side menu and runs what a tap on it does. NavigationCommand switches on
 * ID. Most cases close the menu and replace the MasterDetailPage's Detail with a new
 * NavigationPage wrapping a fresh page. ID 15 instead toggles its own submenu and arrow, 22
 * fetches the profile before opening it, 26 logs out, and 28 calls SyncingOfflineData to refresh
 * the local store from three server calls. Setting SubMenuItemList builds the submenu view from
 * its items, and IsSubMenuShow, DropDownArrow, menuItemSelectedBackground and MasterSubMenuList
 * raise change notice so the menu redraws.
 */
using LiteDB;
using Refit;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ZenreVo.ContentViews;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.PopUpViews;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using ZenreVo.Views;

namespace ZenreVo.Models
{
    public class MasterMenuItem : BaseViewModel
    {
        public MasterMenuItem()
        {

        }

        /// <summary>
        /// Backing list for SubMenuItemList. Because it is public, assigning it directly skips
        /// building the submenu view and skips the change notice.
        /// </summary>
        public List<MasterMenuItem> subMenuItemList;
        bool _IsSubMenuShow;
        /// <summary>
        /// Starts at -90, the value case 15 uses while the submenu is hidden; 0 is used while it is
        /// shown.
        /// </summary>
        int dropDownArrow = -90;
        Color _menuItemSelectedBackground;
        /// <summary>
        /// Submenu view built by the SubMenuItemList setter; it stays null until a non-empty list
        /// is set.
        /// </summary>
        ContentView mastersubMenuList;

        /// <summary>
        /// Each read returns a new Command. The outer try catches failures, such as mdp being null
        /// when the main page is not a MasterDetailPage, and writes them to the console.
        /// </summary>
        public ICommand NavigationCommand
        {
            get
            {
                return new Command(async s =>
                {
					try
					{
                        MasterDetailPage mdp = Application.Current.MainPage as MasterDetailPage;
                        var detailPage = mdp.Detail;
                        // ID is a long and the int case labels are compared as longs. An ID with
                        // no matching case does nothing and leaves IsPresented as it was.
                        switch(ID)
                        {
                            case 23:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new Dashboard());
                                    break;
                            case 14:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new MyVisitsView());
                                    break;
                            case 15:
                                    // This entry keeps the menu open because it only expands or
                                    // collapses its own submenu. Each tap flips IsSubMenuShow and
                                    // sets the arrow to 0 when shown or -90 when hidden.
                                    mdp.IsPresented = true;
                                    IsSubMenuShow = !IsSubMenuShow;

                                    if (IsSubMenuShow)
                                    {
                                        DropDownArrow = 0;
                                    }
                                    else
                                    {
                                        DropDownArrow = -90;
                                    }
                                    break;
                            case 41:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new NewsOrderPage());
                                    break;
                            case 42:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new OrderPage(false));
                                    break;
                            case 24:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new ReturnPendingPage());
                                    break;
                            case 16:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new StocksTabbedPage());
                                    break;
                            case 19:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new ListOfExpensesPage());
                                    break;
                            case 17:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new LeadsDetailPage());
                                    break;
                            case 18:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new CollectionsListPage());
                                    break;
                            case 20:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new TargetPage());
                                    break;
                            case 25:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new ClientsPage());
                                    break;
                            case 21:
                                    mdp.IsPresented = false;
                                    mdp.Detail = new NavigationPage(new Notifications("",null));
                                    break;
                            case 22:
                                    mdp.IsPresented = false;
                                    try
                                    {
                                        // The profile comes from the local "userprofile"
                                        // collection. Only its first entry is used, and that entry
                                        // must have a non-empty Token; without one nothing happens
                                        // beyond closing the menu.
                                        List<UserModel> userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                                        if (userdata != null && userdata.Count > 0 && !string.IsNullOrEmpty(userdata[0].Token))
                                        {
                                            if (Settings.Instance.IsInternetAvailable())
                                            {
                                                // Detail is replaced only when the API returns a
                                                // response; a null result leaves the current page in
                                                // place with no message.
                                                var profileData = await APIManager.Instance.GetUserProfile(userdata[0].Token, userdata[0].UserId);
                                                if (profileData != null)
                                                {
                                                    mdp.Detail = new NavigationPage(new MyProfileView(profileData.Data));
                                                }
                                            }
                                            else
                                            {
                                                await Application.Current.MainPage.DisplayAlert("Alert!!!", "No Internet connection", "ok");
                                            }
                                        }
                                    }
                                    catch(Exception e)
                                    {
                                        // Errors in this case are logged here and the case still
                                        // reaches its break, so the outer catch is not involved.
                                        Console.WriteLine(e);
                                    }
                                    break;
                            case 28:
                                    mdp.IsPresented = false;
                                    // SyncingOfflineData is async void, so it runs on without
                                    // being awaited and the command finishes at once.
                                    SyncingOfflineData();
                                    break;
                            case 26:
                                    mdp.IsPresented = false;
                                    try
                                    {
                                        if (Settings.Instance.IsInternetAvailable())
                                        {
                                            // The loading popup pushed here is cleared below by
                                            // PopAllPopupAsync.
                                            await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);
                                            List<UserModel> plist = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                                            // With no stored profile nothing is sent and no
                                            // message is shown, though the popup is still removed
                                            // below.
                                            if (plist != null && plist.Count > 0)
                                            {
                                                var logOut = await APIManager.Instance.LogoutApi(plist[0].Token, plist[0].UserId);
                                                // The local profile is deleted only after the server
                                                // answers with 200. Any other status, or no answer,
                                                // keeps the user logged in.
                                                if (logOut != null && logOut.StatusCode == (int)StatusCode.Success)
                                                {
                                                    LocalManager<UserModel>.Instance.DeleteCollection("userprofile");
                                                    mdp.IsPresented = false;
                                                    // MainPage itself is replaced, so the
                                                    // MasterDetailPage and its menu are dropped and
                                                    // LoginView starts a new navigation stack.
                                                    Application.Current.MainPage = new NavigationPage(new LoginView());
                                                }
                                                else
                                                {
                                                    await Application.Current.MainPage.DisplayAlert("Error", "Unable to logout", "OK");
                                                }
                                            }
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.DisplayAlert("Alert!!", "Please check internet connection", "OK");
                                        }
                                        // This runs after both the no-internet alert and the
                                        // logout attempt, so the loading popup does not stay on
                                        // screen after an alert or a failed logout.
                                        if (Settings.Instance.IsPopupStackContains())
                                        {
                                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Console.WriteLine(e);
                                    }
                                    break;
                    }
                    }
                    catch(Exception e)
					{
                        Console.WriteLine(e);
					}
                });
                
            }
        }
        /// <summary>
        /// The setter stores the list first. For a non-empty list it then builds a StackLayout with
        /// spacing 5, holding one MasterSubMenuItemView per item, and wraps it in a new ContentView
        /// as MasterSubMenuList. A null or empty list leaves MasterSubMenuList as it was.
        /// </summary>
        public List<MasterMenuItem> SubMenuItemList
        {
            get
            {
                return subMenuItemList;
            }
            set
            {
                StackLayout subMenusStackLayout = new StackLayout { Spacing = 5 };
                subMenuItemList = value;
                if (value != null && value.Count > 0)
                {
                    foreach (MasterMenuItem menuItem in SubMenuItemList)
                    {
                        subMenusStackLayout.Children.Add(new MasterSubMenuItemView(menuItem));
                    }
                    MasterSubMenuList = new ContentView() { Content = subMenusStackLayout };
                }
                OnPropertyChanged(nameof(SubMenuItemList));
            }
        }
        /// <summary>
        /// Title, ID, TargetType and IsExpandable raise no change notice, so a bound view does not
        /// see changes made after binding.
        /// </summary>
        public string Title { get; set; }
        public long ID { get; set; }
        public Type TargetType { get; set; }
        public bool IsExpandable { get; set; }
        public bool IsSubMenuShow
        {
            get { return _IsSubMenuShow; }
            set
            {
                _IsSubMenuShow = value;
                OnPropertyChanged(nameof(IsSubMenuShow));
            }
        }
        public Color menuItemSelectedBackground
        {
            get { return _menuItemSelectedBackground; }
            set
            {
                _menuItemSelectedBackground = value;
                OnPropertyChanged(nameof(menuItemSelectedBackground));
            }
        }
        public int DropDownArrow
        {
            get { return dropDownArrow; }
            set
            {
                dropDownArrow = value;
                OnPropertyChanged(nameof(DropDownArrow));
            }
        }
        public ContentView MasterSubMenuList
        {
            get { return mastersubMenuList; }
            set
            {
                mastersubMenuList = value;
                OnPropertyChanged(nameof(MasterSubMenuList));
            }
        }

        /// <summary>
        /// Refreshes the local offline store. It shows a sync popup, then calls three APIs in turn
        /// for visit data, visit common data and common lists. Each call uses the token and user id
        /// of the first stored profile. For each list that comes back non-null, the matching local
        /// collection is deleted and refilled. A null response or null Data leaves those
        /// collections untouched, so the earlier offline data stays.
        /// </summary>
        public async void SyncingOfflineData()
        {
            UserModel _userData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").FirstOrDefault();

            // Without a stored profile the method returns before the popup is shown, so there is
            // nothing to remove.
            if (_userData == null)
            {
                return;
            }
            await Application.Current.MainPage.Navigation.PushPopupAsync(new OfflineSyncLoadingPopUp(), true);

            var myvisitoffliinedata = await APIManager.Instance.GetMyisitOffLineDataApi(_userData.Token, _userData.UserId);
            if (myvisitoffliinedata != null && myvisitoffliinedata.Data != null)
            {
                // The collection is cleared before the AutoMapper-converted
                // LocalMyVisitOfflineDataModel is saved, so only this response's copy is written
                // under Constants.MY_VISITLIST.
                LocalManager<LocalMyVisitOfflineDataModel>.Instance.DeleteCollection(Constants.MY_VISITLIST);
                var MyVisitList = AutoMapper.Mapper.Map<MyVisitOfflineDataModel, LocalMyVisitOfflineDataModel>(myvisitoffliinedata.Data);
                LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(MyVisitList, Constants.MY_VISITLIST);
                var localdata = LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST);
            }
            var visitcommondata = await APIManager.Instance.GetVisitCommonOffLineDataByUserIdApi(_userData.Token, _userData.UserId);
            if (visitcommondata != null && visitcommondata.Data != null)
            {
                if (visitcommondata.Data.CancellationReasonList != null)
                {
                    // Each list collection is cleared and then its items are saved one by one. An
                    // empty but non-null list therefore leaves the collection empty.
                    LocalManager<DropDownListModel>.Instance.DeleteCollection("CancellationReasonsList");
                    foreach (var cancelReason in visitcommondata.Data.CancellationReasonList)
                    {
                        LocalManager<DropDownListModel>.Instance.SaveData(cancelReason, "CancellationReasonsList");
                    }
                }

                if (visitcommondata.Data.AlongWithUserList != null)
                {
                    LocalManager<AlongWithUserList>.Instance.DeleteCollection("AlongWithUserList");
                    foreach (var alongwithlist in visitcommondata.Data.AlongWithUserList)
                    {
                        LocalManager<AlongWithUserList>.Instance.SaveData(alongwithlist, "AlongWithUserList");
                    }
                }

                if (visitcommondata.Data.ProductsData != null)
                {
                    // ProductsData and WarningMessages are single objects, saved whole rather than
                    // item by item.
                    LocalManager<ProductsModel>.Instance.DeleteCollection("VisitDetailListModel");
                    LocalManager<ProductsModel>.Instance.SaveData(visitcommondata.Data.ProductsData, "VisitDetailListModel");
                }


                if (visitcommondata.Data.WarningMessages != null)
                {
                    LocalManager<WarningMessagesOfflineModel>.Instance.DeleteCollection("WarningMessageModel");
                    LocalManager<WarningMessagesOfflineModel>.Instance.SaveData(visitcommondata.Data.WarningMessages, "WarningMessageModel");
                }

                if (visitcommondata.Data.ClientList != null)
                {
                    LocalManager<ClientListModel>.Instance.DeleteCollection("ClientList");
                    foreach (var clientlist in visitcommondata.Data.ClientList)
                    {
                        LocalManager<ClientListModel>.Instance.SaveData(clientlist, "ClientList");
                    }
                }

                if(visitcommondata.Data.AreaDepoList != null)
                {
                    LocalManager<AreaDepoModel>.Instance.DeleteCollection("UserAreaDepoList");
                    foreach (var UserAreaDepo in visitcommondata.Data.AreaDepoList)
                    {
                        LocalManager<AreaDepoModel>.Instance.SaveData(UserAreaDepo, "UserAreaDepoList");
                    }
                }
            }
            var commonlistdata = await APIManager.Instance.GetCommonListOffLineDataByUserIdApi(_userData.Token, _userData.UserId);
            if (commonlistdata != null && commonlistdata.Data != null)
            {
                if (commonlistdata.Data.ModeOfTransportList != null)
                {
                    LocalManager<DropDownListModel>.Instance.DeleteCollection("ModeOfTransportList");
                    foreach (var modelist in commonlistdata.Data.ModeOfTransportList)
                    {
                        LocalManager<DropDownListModel>.Instance.SaveData(modelist, "ModeOfTransportList");
                    }
                }

                if (commonlistdata.Data.ClientTypeList != null)
                {
                    // Client types are stored under "LeadTypeList" and client subtypes under
                    // "LeadSubTypeList". Readers must use these collection names and the model
                    // types used here.
                    LocalManager<ClientListModel>.Instance.DeleteCollection("LeadTypeList");
                    foreach (var leadtypelist in commonlistdata.Data.ClientTypeList)
                    {
                        LocalManager<ClientListModel>.Instance.SaveData(leadtypelist, "LeadTypeList");
                    }
                }
                if (commonlistdata.Data.ClientSubTypeList != null)
                {
                    LocalManager<AlongWithUserList>.Instance.DeleteCollection("LeadSubTypeList");
                    foreach (var leadstypelist in commonlistdata.Data.ClientSubTypeList)
                    {
                        LocalManager<AlongWithUserList>.Instance.SaveData(leadstypelist, "LeadSubTypeList");
                    }
                }
                if (commonlistdata.Data.SpecializationList != null)
                {
                    LocalManager<ClientListModel>.Instance.DeleteCollection("SpecializationList");
                    foreach (var specialization in commonlistdata.Data.SpecializationList)
                    {
                        LocalManager<ClientListModel>.Instance.SaveData(specialization, "SpecializationList");
                    }
                }

            }
            // Only the top popup is popped here. That is the sync popup when nothing else was
            // pushed since.
            if (Settings.Instance.IsPopupStackContains())
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync(true);
            }
        }
    }
}
