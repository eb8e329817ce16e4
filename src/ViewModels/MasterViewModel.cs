/*
 * Builds the master page's side menu from the menu list stored in the user profile and exposes it
 * as a ready-made ContentView. The constructor creates one MasterMenuItem per top-level entry,
 * with nested items for any sub-menus. It then stacks one MasterMenuItemView per item in a
 * StackLayout with spacing 15. The profile command closes the menu and, when online, fetches the
 * user's profile, updates UserName, and replaces the detail page with the profile view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.Views;

namespace ZenreVo.ViewModels
{
    class MasterViewModel :BaseViewModel
    {

        /// <summary>
        /// GetMenuList appends to this collection without clearing it; the constructor creates it
        /// empty just before its single call.
        /// </summary>
        ObservableCollection<MasterMenuItem> SideMenuList;
        public MasterViewModel()
        {
            SideMenuList = new ObservableCollection<MasterMenuItem>();
            // GetMenuList contains no await, so despite being async void it runs to completion
            // synchronously inside the constructor, and MasterMenuList is set before the
            // constructor returns.
            GetMenuList();
        }

        /// <summary>
        /// Gets the menu list.
        /// </summary>
        public async void GetMenuList()
        {
            StackLayout stackLayout = new StackLayout
            {
                Spacing = 15
            };

            try
            {
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // This needs a stored profile with at least one entry and a non-null MenuList.
                // Otherwise indexing or enumeration throws, the catch only logs it, and
                // MasterMenuList stays null.
                foreach (var data in user[0].MenuList)
                {
                    // An item with sub-menus gets one child entry per sub-menu.
                    if (data.lstSubMenues != null && data.lstSubMenues.Count != 0)
                    {
                        // In this branch the IsExpandable expression is always true, and the
                        // sub-items are leaves with IsExpandable false; in the else branch the
                        // same expression is always false.
                        SideMenuList.Add(new MasterMenuItem
                        {
                            Title =data.Name,
                            ID = data.Id,
                            IsExpandable = data.lstSubMenues != null && data.lstSubMenues.Count != 0 ? true : false,
                            SubMenuItemList = data.lstSubMenues.Select(sub => new MasterMenuItem()
                            {
                                Title = sub.SubMenuName,
                                ID = sub.Id,
                                IsExpandable = false
                            }).ToList(),
                        });
                    }
                    else
                    {
                        SideMenuList.Add(new MasterMenuItem
                        {
                            Title = data.Name,
                            ID = data.Id,
                            IsExpandable = data.lstSubMenues != null && data.lstSubMenues.Count != 0 ? true : false,
                        });
                    }
                }

                // The ContentView is created only when at least one item exists; with an empty
                // MenuList the property stays null and no change is raised.
                if (SideMenuList != null && SideMenuList.Count > 0)
                {
                    foreach (var item in SideMenuList)
                    {
                        stackLayout.Children.Add(new ContentViews.MasterMenuItemView(item));
                    }

                    MasterMenuList = new ContentView() { Content = stackLayout };
                }

            }
            catch (Exception exp)
            {
                Console.WriteLine(exp);
            }
        }

        Xamarin.Forms.ContentView masterMenuList;
        public Xamarin.Forms.ContentView MasterMenuList
        {
            get { return masterMenuList; }
            set
            {
                masterMenuList = value;
                OnPropertyChanged("MasterMenuList");
            }
        }

        string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public ICommand MyProfileCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // The cast relies on MainPage being the MasterDetailPage installed after
                    // login; the drawer is closed before the network call so the menu does not
                    // stay open while the profile loads.
                    MasterDetailPage mdp = Application.Current.MainPage as MasterDetailPage;
                    mdp.IsPresented = false;

                    List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                    // Without a stored profile or token the command only closes the menu.
                    if (user != null
                        && user.Count != 0
                        && !string.IsNullOrEmpty(user[0].Token))
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            ApiResponseModel<MyProfileModel> model = await APIManager.Instance.GetUserProfile(user[0].Token, user[0].UserId);
                            // A null response, or one whose Data is null, leaves the current
                            // detail page in place.
                            if (model != null && model.Data != null)
                            {
                                // UserName is set only here, from the profile response, so the
                                // header name stays null until the profile is opened once online.
                                UserName = model.Data.Name;
                                mdp.Detail = new NavigationPage(new MyProfileView(model.Data));
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert!!!", "No Internet connection", "ok");
                        }
                    }
                });
            }
        }
    }
}
