/*
 * Loads the signed-in user's notifications and exposes them as date groups for a grouped list,
 * with flags for the empty state and pull-to-refresh. The constructor checks connectivity, starts
 * the fetch without awaiting it and, for type id "4", also opens the joint-visit confirmation
 * popup. GetNotificationByUserId is the one loader, shared by the constructor and RefreshCommand.
 * It takes the token and user id from the first stored profile and rebuilds both collections from
 * the response.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class NotificationsViewModel : BaseViewModel
    {
        /// <summary>
        /// Bound through NotificationGroupingList. Each group's key is one NotificationModel, and
        /// its items are that model's NotificationList.
        /// </summary>
        public ObservableCollection<Grouping<NotificationModel, NotificationInfo>> _notificationGroupingList;
        public ObservableCollection<NotificationModel> _notificationWithDateList;

        bool _isRefreshing;
        bool _isNoDataFound;/// visible or not
        bool _isNotificationsvisible = true;// visible or not 

        /// <summary>
        /// Offline, NotificationGroupingList is never assigned and stays null; only the two flags
        /// switch to the empty state. Online, an empty grouping is set first so the list has a
        /// source while the fetch below is still running, since that call returns at its first
        /// await.
        /// </summary>
        public NotificationsViewModel(string _notificationTypeId, NotificationInfo visitAlongWithIdAndMsg)
        {
            if (Settings.Instance.IsInternetAvailable())
            {
                IsNoDataFound = false;
                IsNotificationsvisible = true;


                NotificationGroupingList = new ObservableCollection<Grouping<NotificationModel, NotificationInfo>>();

                GetNotificationByUserId();

                // (4).ToString() is "4", so only that exact type id string opens the popup. It is
                // pushed right after the fetch starts, not after it ends.
                if (_notificationTypeId == (4).ToString())
                {
                    AlongWithConf(visitAlongWithIdAndMsg);
                }

            }
            else
            {
                IsNoDataFound = true;
                IsNotificationsvisible = false;
            }

        }

        async void AlongWithConf(NotificationInfo _visitAlongWithIdAndMsg)
        {
            // Pushed through the popup stack itself: on a notification tap the page is built
            // before App sets MainPage, so MainPage.Navigation would throw here.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new AlongWithConfirmationPopup(_visitAlongWithIdAndMsg));
        }


        /// <summary>
        /// Does nothing when no profile is stored, the profile list is empty, the device is offline
        /// or Data is null. In each of those cases the earlier collections and flags are kept.
        /// </summary>
        async void GetNotificationByUserId()
        {
            try
            {
                List<UserModel> list = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

                if (list != null)
                {
                    if (list.Count != 0)
                    {
                        if (Settings.Instance.IsInternetAvailable())
                        {
                            var notificationsResponse = await APIManager.Instance.GetNotificationsApi(list[0].Token, list[0].UserId);
                            if (notificationsResponse.Data != null)
                            {
                                // Both collections are replaced with new instances. The bound list
                                // gets one property change for the new grouping, then one
                                // collection change for each Add below.
                                NotificationWithDateList = new ObservableCollection<NotificationModel>(notificationsResponse.Data);
                                NotificationGroupingList = new ObservableCollection<Grouping<NotificationModel, NotificationInfo>>();
                                IsNoDataFound = false;
                                IsNotificationsvisible = true;


                                // Example: a response with two date entries holding three
                                // notifications and one notification gives two groups, keyed by
                                // each entry, with three rows and one row.
                                foreach (var item in NotificationWithDateList)
                                {
                                    NotificationGroupingList.Add(new Grouping<NotificationModel, NotificationInfo>(item, item.NotificationList));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On any failure, only a loading popup left on top is closed; the joint-visit
                // confirmation popup stays open for its answer.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault() is LoadingPopup)
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Application.Current.MainPage.Navigation);
                }
                Console.WriteLine("Error at target title api" + ex);
            }
        }

        public ObservableCollection<Grouping<NotificationModel, NotificationInfo>> NotificationGroupingList
        {
            get
            {

                return _notificationGroupingList;
            }
            set
            {
                _notificationGroupingList = value;
                OnPropertyChanged("NotificationGroupingList");
            }
        }


        public ObservableCollection<NotificationModel> NotificationWithDateList
        {
            get
            {

                return _notificationWithDateList;
            }
            set
            {
                _notificationWithDateList = value;
                OnPropertyChanged("NotificationWithDateList");
            }
        }

        /// <summary>
        /// Each read of the getter builds a new Command. The fetch is started without being
        /// awaited, so the refresh indicator clears after a fixed one second whether or not the
        /// response has arrived.
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    GetNotificationByUserId();
                    await Task.Delay(1000);

                    IsRefreshing = false;
                });
            }
        }

        public bool IsRefreshing
        {
            get
            {

                return _isRefreshing;
            }
            set
            {

                _isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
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

        public bool IsNotificationsvisible
        {
            get
            {

                return _isNotificationsvisible;
            }
            set
            {

                _isNotificationsvisible = value;
                OnPropertyChanged("IsNotificationsvisible");
            }
        }
    }
}
