/*
 * Backs a screen that lists the signed-in user's return orders that are pending approval. The
 * constructor checks connectivity. When online it shows the list and the add button and starts
 * loading. When offline it shows the no-data state. Loading reads the stored user profile, asks
 * the API for PendingForApproval returns and replaces ListOfReturns while a loading popup is
 * shown. Selecting ReturnDetails, or running the new-return command, pushes a page onto the detail
 * NavigationPage of the app's MasterDetailPage.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Views;
using Xamarin.Forms;
using ZenreVo.Manager;
using ZenreVo.Models;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.PopUpViews;

namespace ZenreVo.ViewModels
{
    public class ReturnPendingViewModel : BaseViewModel
    {
        public ReturnPendingViewModel()
        {
            if(Settings.Instance.IsInternetAvailable())
            {
                IsNoDataFound = false;
                IsReturnVisible = true;
                IsAddReturnRequestVisible = true;
                // This call is not awaited, so the constructor returns while loading continues,
                // and ListOfReturns stays null until the API replies.
                GetListOfReturnData();               
            }
            else
            {
                IsNoDataFound = true;
                IsReturnVisible = false;
                IsAddReturnRequestVisible = false;
            }                  
        }

        bool _isRefreshing;
        bool _isNoDataFound;
        public ObservableCollection<ReturnOrderListViewModel> listOfReturns;
        public ReturnOrderListViewModel returnDetails=null;
        bool _isReturnVisible = true;
        bool _isAddReturnRequestVisible = true;

        /// <summary>
        /// Returns void, so callers such as RefreshCommand cannot await it, and exceptions are
        /// caught here rather than passed to them.
        /// </summary>
        public async void GetListOfReturnData()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                // Only the first cached profile entry supplies the token and user id.
                var loginDetails = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // If any check fails, the list keeps its previous value, and the popup is still
                // dismissed below.
                if (loginDetails != null && loginDetails.Count > 0 && !string.IsNullOrEmpty(loginDetails[0].Token) && Settings.Instance.IsInternetAvailable())
                {
                    var res = await APIManager.Instance.GetReturnOrdersByStatusIdAndUserId(loginDetails[0].Token, MyVisitStatus.PendingForApproval, loginDetails[0].UserId);
                    if(res!=null)
                    {
                        // Assigning a new collection goes through the setter so bindings are
                        // notified. A null Data makes the ObservableCollection constructor throw,
                        // which the catch below handles.
                        ListOfReturns = new ObservableCollection<ReturnOrderListViewModel>(res.Data);
                    }                 
                }                
               // Pops one popup, expected to be the loading popup pushed above, and only if a
               // popup is still on the stack.
               if(Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync(animate: true);
                }               
            }
            catch(Exception w)
            {
                if(Settings.Instance.IsPopupStackContains())
                {
                    // On failure every popup is cleared, not just the loading one.
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.Write("ERROR AT ListOfExpensesPageViewModel");
                Console.Write("ERROR AT ListOfExpensesPageViewModel"+w);
            }
        }
        public ICommand OpenNewReturnsPageCommand
        {
            get
            {
                // A new Command is built on every get. It closes the side menu and disables its
                // swipe gesture before pushing, and it passes this view model to the new page.
                return new Command(async s =>
                {
                    var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
                    NavigationPage navigationPage = (NavigationPage)masterDetailPage.Detail;
                    masterDetailPage.IsPresented = false;
                    masterDetailPage.IsGestureEnabled = false;
                    await navigationPage.PushAsync(new NewReturnOrderPage(this));
                });
            }
        }        
        public ICommand RefreshCommand
        {
            get
            {
                // The spinner stays on for a fixed second, because the reload is not awaited and
                // may finish earlier or later.
                return new Command(async () =>
                {
                    IsRefreshing = true;
                    GetListOfReturnData();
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
        public bool IsNoDataFound
        {
            get { return _isNoDataFound; }
            set
            {
                _isNoDataFound = value;
                OnPropertyChanged("IsNoDataFound");
            }
        }
        public bool IsReturnVisible
        {
            get { return _isReturnVisible; }
            set
            {
                _isReturnVisible = value;
                OnPropertyChanged("IsReturnVisible");
            }
        }
        public bool IsAddReturnRequestVisible
        {
            get { return _isAddReturnRequestVisible; }
            set
            {
                _isAddReturnRequestVisible = value;
                OnPropertyChanged("IsAddReturnRequestVisible");
            }
        }
        public ObservableCollection<ReturnOrderListViewModel> ListOfReturns
        {
            get => listOfReturns;
            set
            {
                listOfReturns = value;
                OnPropertyChanged("ListOfReturns");
            }
        }
        public ReturnOrderListViewModel ReturnDetails
        {
            get
            {
                return returnDetails;
            }
            set
            {
                returnDetails = value;
                // Setting null, for example when clearing a selection, stores the value without
                // navigating.
                if(value!=null)
                OpenReturnDetailPage(value);
                OnPropertyChanged("ReturnDetails");
            }              
            
        }
        async void OpenReturnDetailPage(ReturnOrderListViewModel value)
        {
            // These casts throw InvalidCastException unless the main page is a MasterDetailPage
            // whose Detail is a NavigationPage.
            var masterDetailPage = (MasterDetailPage)Application.Current.MainPage;
            NavigationPage navigationPage = (NavigationPage)masterDetailPage.Detail;
            masterDetailPage.IsPresented = false;
            masterDetailPage.IsGestureEnabled = false;
            await navigationPage.PushAsync(new ReturnDetailsPage(value));
        }
    }
}
