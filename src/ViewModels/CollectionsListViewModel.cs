/*
 * Fetches the first page of collections for the signed-in user and exposes it to a bound list,
 * with flags for the list and no-data states. The constructor starts a load only when online.
 * GetCollectionList wraps the request in a loading popup and removes it afterwards.
 * OpenNewCollectionPageCommand pushes NewCollectionPage with this instance, and RefreshCommand
 * runs the load again.
 */
namespace ZenreVo.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Rg.Plugins.Popup.Extensions;
    using ZenreVo.Helper;
    using ZenreVo.Manager;
    using ZenreVo.Models;
    using ZenreVo.PopUpViews;
    using ZenreVo.Views;
    using Xamarin.Forms;

    public class CollectionsListViewModel : BaseViewModel
    {
        bool _isRefreshing;
        /// <summary>
        /// This is the public backing field of CollectionsList; writing it directly raises no
        /// change notification.
        /// </summary>
        public List<CollectionModel> collectionsList;
        bool _isNoDataFound;
        bool _isCollectionVisible = true;


        public CollectionsListViewModel()
        {
            // Offline, no request is made and only the no-data flags are set.
            if (Settings.Instance.IsInternetAvailable())
            {

                IsCollectionVisible = true;
                IsNoDataFound = false;

                GetCollectionList();
            }
            else
            {
                IsCollectionVisible = false;
                IsNoDataFound = true;
            }
        }

        public async void GetCollectionList()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                // The profile is read before connectivity is checked. Unlike the clients load, the
                // token is not checked for empty here.
                var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                if (user != null && user.Count != 0)
                {

                    // The page is fixed at 1, so only the first page is ever requested.
                    ClientRequestModel requestModel = new ClientRequestModel { UserId = user[0].UserId, pagingParameterViewModel = new PagingParameterViewModel { pageNumber = 1 } };

                    if (Settings.Instance.IsInternetAvailable())
                    {
                        var response = await APIManager.Instance.GetCollectionList(user[0].Token, requestModel);
                        // The status code is not inspected. A null Data keeps the previous list
                        // and flags, while an empty list is assigned and still leaves
                        // IsNoDataFound false.
                        if (response.Data != null)
                        {
                            CollectionsList = response.Data;
                            IsCollectionVisible = true;
                            IsNoDataFound = false;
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
                // On an exception, all popups are popped, so the loading popup does not stay over
                // the page.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }

                Console.WriteLine("Error at Collection list " + ex);



            }
        }



        public ICommand OpenNewCollectionPageCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // This relies on MainPage being a MasterDetailPage whose Detail is a
                    // NavigationPage.
                    MasterDetailPage master = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage nav = master.Detail as NavigationPage;
                    // The menu is closed and the swipe gesture is turned off before the push, so
                    // the flyout cannot be dragged open over the new page.
                    master.IsPresented = false;
                    master.IsGestureEnabled = false;
                    // Passing this gives the new page access to this view model, for example to
                    // reload the list.
                    await nav.PushAsync(new NewCollectionPage(this));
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
                    GetCollectionList();
                    // GetCollectionList is not awaited, so this one-second delay keeps the refresh
                    // indicator visible for at least that long while the load runs behind its own
                    // popup.
                    await Task.Delay(1000);
                    IsRefreshing = false;
                });
            }
        }


        #region DataBinding Properties

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public List<CollectionModel> CollectionsList
        {
            get { return collectionsList; }
            set
            {
                collectionsList = value;
                OnPropertyChanged("CollectionsList");
            }
        }



        public bool IsNoDataFound
        {
            get { return _isNoDataFound; }
            set
            {
                _isNoDataFound = value;
                OnPropertyChanged("IsNoDataFound");
            }
        }


        public bool IsCollectionVisible
        {
            get { return _isCollectionVisible; }
            set
            {
                _isCollectionVisible = value;
                OnPropertyChanged("IsCollectionVisible");
            }
        }

        #endregion

    }
}
