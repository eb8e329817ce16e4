/*
 * Backs a target screen. When the device is online at construction, it shows a loading popup,
 * fetches the list of target periods for the first cached user profile, and selects the first
 * period. Selecting a period through TargetTitleSelected starts a second fetch. That fetch fills
 * ListOfTarget, stamps each row with the period's value and a striped background, and sizes the
 * list view from the row count. Both loads are async void and run fire-and-forget; exceptions are
 * caught inside them and only written to the console. The Is* flags switch between the detail view
 * and the no-data and no-targets states.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.PopUpViews;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Every setter raises OnPropertyChanged on each assignment, even when the value is equal.
    /// </summary>
    public class TargetViewModel : BaseViewModel
    {
        /// <summary>
        /// These backing fields are public, so writing them directly skips change notification;
        /// assign through the properties instead.
        /// </summary>
        public double targetListViewHeight;
        public List<TargetModel> listOfTargetTitle;
        public TargetModel targetTitleSelected;
        public ObservableCollection<TargetListModel> listOfTarget;
        public Xamarin.Forms.Color gridBackgroundColor;
        bool _isNoDataFound;
        bool _isNoTargetsFound;
        /// <summary>
        /// Starts true, so the detail view is visible until the constructor's connectivity check
        /// sets it.
        /// </summary>
        bool _isTargateDetailVisible = true;
        /// <summary>
        /// Offline at construction, nothing is fetched and only the no-data state is set; nothing
        /// in this class fetches again later.
        /// </summary>
        public TargetViewModel()
        {
            if(Settings.Instance.IsInternetAvailable())
            {
                IsTargateDetailVisible = true;
                IsNoDataFound = false;
                // Not awaited: the constructor returns while the request runs, so both lists start
                // out null.
                GetTargerTitleList();
            }
            else
            {
                IsTargateDetailVisible = false;
                IsNoDataFound=true;
            }
            
        }
        /// <summary>
        /// Pushes a loading popup and closes it on each outcome. It closes before the list is
        /// assigned when data arrives, in the check at the end when no period got selected, and in
        /// the catch on any exception.
        /// </summary>
        private async void GetTargerTitleList() {
            try
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, new LoadingPopup(), true);
                // Without a cached profile there is no token, so no request is made.
                List<UserModel> cachedModelData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (cachedModelData != null && cachedModelData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {

                        // The token and user id come from the first cached profile only.
                        var titleData = await APIManager.Instance.GetTargetTitleList(cachedModelData[0].Token, cachedModelData[0].UserId);
                        if (titleData.Data != null)
                        {
                            // The popup is closed before a period is selected, because the
                            // selection at once starts GetTragetList, which pushes its own loading
                            // popup.
                            if (Settings.Instance.IsPopupStackContains())
                            {
                                await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                            }
                            ListOfTargetTitle = new List<TargetModel>(titleData.Data);
                            if(ListOfTargetTitle==null || ListOfTargetTitle.Count==0)
                            {
                                IsNoTargetsFound = true;
                                IsTargateDetailVisible = false;
                            }
                            else
                            {
                                // Assigning the property rather than the field is what starts the
                                // target load.
                                TargetTitleSelected = ListOfTargetTitle[0];
                            }
                        }


                    }


                }
                // With no period to select (no profile, no connection or no data), nothing else
                // closes the loading popup.
                if (TargetTitleSelected == null && Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                }
            }
            catch(Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    // PopAllPopupAsync clears every popup on the stack, not only the loading one.
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                }
                Console.WriteLine("Error at target title api"+ e);
            }
        }

        /// <summary>
        /// Only the TargetTitleSelected setter calls this. It runs synchronously up to its first
        /// await, so the setter's change notification fires after the popup push has started.
        /// </summary>
        private async void GetTragetList()
        {
            try
            {
                await Rg.Plugins.Popup.Extensions.NavigationExtension.PushPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, new LoadingPopup(), true);
                List<UserModel> cachedModelData = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (cachedModelData != null && cachedModelData.Count > 0)
                {
                    if (Settings.Instance.IsInternetAvailable()) { 
                        // The setter stores the selected period before starting this load.
                        var targetData = await APIManager.Instance.GetTargetList(cachedModelData[0].Token, cachedModelData[0].UserId,TargetTitleSelected.Value);
                        if (targetData.Data != null)
                        {
                            // The whole collection is replaced rather than edited, so bound views
                            // pick up the new rows through the ListOfTarget notification.
                            ListOfTarget = new ObservableCollection<TargetListModel>(targetData.Data);
                            int index = 0;
                            foreach (var item in ListOfTarget)
                            {
                                // Each row records the period value it was loaded for.
                                item.TargetId = TargetTitleSelected.Value;
                                // Rows alternate: indexes 0, 2 and 4 get the tint, and indexes 1,
                                // 3 and 5 stay transparent.
                                if (index % 2 == 0)
                                {
                                    item.GridBackgroundColor = Xamarin.Forms.Color.FromHex("#EFF6F6");
                                }
                                else
                                {
                                    item.GridBackgroundColor = Xamarin.Forms.Color.Transparent;
                                }                             
                                index++;
                            }


                        }
                    }
                    // This also runs when offline or when Data was null; the previous list, if
                    // any, is then sized again.
                    if (ListOfTarget != null)
                    {
                        // Each row counts as 41.5 plus 10 of spacing; for example, 4 rows give
                        // 4*41.5 + 10*4 = 206.
                        TargetListViewHeight = (ListOfTarget.Count*41.5)+10*(ListOfTarget.Count);
                    }
                } 
                // Reached on every path that does not throw, including no profile and no
                // connection, so the popup pushed above is always taken down.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                }
            }
            catch (Exception e)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Rg.Plugins.Popup.Extensions.NavigationExtension.PopAllPopupAsync(Xamarin.Forms.Application.Current.MainPage.Navigation, true);
                }
                Console.WriteLine("Error at target title api" + e);
            }
        }

        public double TargetListViewHeight
        {
            get => this.targetListViewHeight;
            set
            {
                
                this.targetListViewHeight = value;
                OnPropertyChanged("TargetListViewHeight");

            }
        }

        public List<TargetModel> ListOfTargetTitle
        {
            get => this.listOfTargetTitle;
            set
            {

                this.listOfTargetTitle = value;
                OnPropertyChanged("ListOfTargetTitle");

            }
        }
        public TargetModel TargetTitleSelected
        {
            get => this.targetTitleSelected;
            set
            {
                // A new selection is stored, then starts the target load. Re-assigning the same
                // instance does not reload.
                bool changed = TargetTitleSelected != value;
                this.targetTitleSelected = value;
                if (changed)
                {
                    GetTragetList();
                }
                // The notification comes after the load has started, so listeners see the new
                // selection while its targets are still loading.
                OnPropertyChanged("TargetTitleSelected");

            }
        }
        public ObservableCollection<TargetListModel> ListOfTarget
        {
            get => this.listOfTarget;
            set
            {

                this.listOfTarget = value;
                OnPropertyChanged("ListOfTarget");

            }
        }
        public Xamarin.Forms.Color GridBackgroundColor
        {
            get => this.gridBackgroundColor;
            set
            {

                this.gridBackgroundColor = value;
                OnPropertyChanged("GridBackgroundColor");

            }
        }
        /// <summary>
        /// Set only by the constructor, and true when it found no internet connection.
        /// </summary>
        public bool IsNoDataFound
        {
            get => _isNoDataFound;
            set
            {
                _isNoDataFound = value;
                OnPropertyChanged(nameof(IsNoDataFound));
            }
        }
        /// <summary>
        /// Set when the period list arrives empty; nothing here resets it.
        /// </summary>
        public bool IsNoTargetsFound
        {
            get => _isNoTargetsFound;
            set
            {
                _isNoTargetsFound = value;
                OnPropertyChanged(nameof(IsNoTargetsFound));
            }
        }
        public bool IsTargateDetailVisible
        {
            get => _isTargateDetailVisible;
            set
            {
                _isTargateDetailVisible = value;
                OnPropertyChanged(nameof(IsTargateDetailVisible));
            }
        }

    }
}
