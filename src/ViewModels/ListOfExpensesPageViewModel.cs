/*
 * Loads the signed-in user's expenses into a bindable collection and opens the page for adding an
 * expense. The constructor starts an async load that shows a loading popup and reads the stored
 * user profile. It then fills ListOfExpenses from the API when online, or from the locally stored
 * "ExpensesDetailList" collection when offline. The property setter raises a change notification,
 * so the bound view refreshes once the load finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.Views;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// List of expenses page view model.
    /// </summary>
    public class ListOfExpensesPageViewModel : BaseViewModel
    {
        /// <summary>
        /// The list of expenses.
        /// </summary>
        public ObservableCollection<ExpensesPageModel> listOfExpenses;
        /// <summary>
        /// Initializes a new instance of the <see cref="T:ZenreVo.ViewModels.ListOfExpensesPageViewModel"/> class.
        /// </summary>
        public ListOfExpensesPageViewModel()
        {
            // GetListOfExpenseData is async void and is not awaited, so the constructor returns
            // before any data arrives; ListOfExpenses stays null until the load assigns it and
            // notifies the binding.
            GetListOfExpenseData();
        }

        /// <summary>
        /// Gets the list of expense data.
        /// </summary>
        public async void GetListOfExpenseData()
        {
            try
            {
                await Application.Current.MainPage.Navigation.PushPopupAsync(new PopUpViews.LoadingPopup(), true);
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // The profile must exist and carry a non-empty token; otherwise nothing is loaded
                // and ListOfExpenses keeps its previous value (null on first load), though the
                // loading popup is still removed below.
                if (user != null && user.Count != 0 && !string.IsNullOrEmpty(user[0].Token))
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        int userId = user[0].UserId;

                        ApiResponseModel<List<ExpensesPageModel>> response = await APIManager.Instance.GetExpensesList(user[0].Token, userId);
                        // A null response leaves the current list unchanged.
                        if (response != null)
                        {
                            ListOfExpenses = new ObservableCollection<ExpensesPageModel>(response.Data);
                        }
                    }
                    else
                    {
                        ListOfExpenses = new ObservableCollection<ExpensesPageModel>(LocalManager<ExpensesPageModel>.Instance.ReadListOfData("ExpensesDetailList"));
                    }
                }

                // The loader is popped only when a popup is on the stack, so a popup that has
                // already been dismissed does not cause a pop on an empty stack.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync(true);
                }
            }
            catch (Exception exp)
            {
                // On any exception every popup is removed, not just the loader, and the error is
                // only written to the console.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                }
                Console.Write("ERROR AT ListOfExpensesPageViewModel");
                Console.Write("ERROR AT ListOfExpensesPageViewModel" + exp);

            }
        }
        /// <summary>
        /// Gets the open expenses page command.
        /// </summary>
        /// <value>The open expenses page command.</value>
        public ICommand OpenExpensesPageCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // This assumes MainPage is a MasterDetailPage whose Detail is a
                    // NavigationPage, which is the layout the login view model installs; the menu
                    // is closed and swipe-open disabled before the push.
                    MasterDetailPage obj = Application.Current.MainPage as MasterDetailPage;
                    NavigationPage navPage = obj.Detail as NavigationPage;
                    obj.IsPresented = false;
                    obj.IsGestureEnabled = false;
                    await navPage.PushAsync(new ExpensesPage(null, this, null));
                });
            }
        }
        /// <summary>
        /// Gets or sets the list of expenses.
        /// </summary>
        /// <value>The list of expenses.</value>
        public ObservableCollection<ExpensesPageModel> ListOfExpenses
        {
            get
            {
                return listOfExpenses;
            }
            set
            {
                listOfExpenses = value;
                OnPropertyChanged("ListOfExpenses");
            }
        }
    }
}
