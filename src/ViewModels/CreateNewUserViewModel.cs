/*
 * Validates a new-user sign-up form and sends it to the registration API. The view fills the three
 * bound properties, and SubmitBtnComand checks them in order: all present, email format, then
 * required domain. It shows an alert for the first check that fails and otherwise posts a
 * CreateNewUserModel. On success the current page is popped after the alert. A loading popup
 * covers the whole command and is removed at the end, or all popups are popped on an exception.
 */
namespace ZenreVo.ViewModels
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows.Input;
    using Rg.Plugins.Popup.Extensions;
    using ZenreVo.Helper;
    using ZenreVo.Manager;
    using ZenreVo.Models;
    using ZenreVo.PopUpViews;
    using Xamarin.Forms;

    public class CreateNewUserViewModel : BaseViewModel
    {

        string _userId;
        string _userName;
        string _emailId;
        public CreateNewUserViewModel()
        {
        }
        #region Button Commands

        public ICommand SubmitBtnComand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // The popup is pushed before validation, so the validation alerts appear
                        // while it is on the stack.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());

                        // Only null is rejected, so empty strings get through this check. An empty
                        // EmailId then fails the pattern check, but an empty UserName or UserId
                        // reaches the API.
                        if (UserName == null || UserId == null || EmailId == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert!!!", "All fields are mandatory", "Ok");
                        }
                        else if (!Regex.IsMatch(EmailId, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                        {
                            // This is reached when EmailId does not match the pattern across the
                            // whole string, compared without regard to case.
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter valid email address", "OK");
                        }
                        else if (!EmailId.Contains("@evtera.com"))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "You can only register with valid evtera email Id", "OK");
                        }
                        else
                        {
                            CreateNewUserModel requestModel = new CreateNewUserModel();

                            requestModel.UserName = UserName;
                            requestModel.UserId = UserId;
                            requestModel.EmailId = EmailId;

                            // Offline, nothing is sent and no alert is shown; the command just
                            // removes the popup.
                            if (Settings.Instance.IsInternetAvailable())
                            {
                                var response = await APIManager.Instance.NewUserRegistrationApi(requestModel);

                                if (response.StatusCode == (int)StatusCode.Success)
                                {
                                    // After the alert is dismissed, PopAsync returns from the
                                    // sign-up page to the page beneath it.
                                    await Application.Current.MainPage.DisplayAlert("Successfull", "Password has been send to your register email id.", "ok");
                                    await Application.Current.MainPage.Navigation.PopAsync();
                                }
                                else
                                {
                                    // On failure the user stays on the page with the entered
                                    // values intact, so they can submit again.
                                    await Application.Current.MainPage.DisplayAlert("Error", "Unable to confirm", "ok");
                                }
                            }
                        }
                        // Every path that throws nothing ends here, so the loading popup is popped
                        // once whichever branch ran.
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

                        System.Console.WriteLine("ERROR IN CHECK API " + ex);
                    }
                });
            }
        }


        #endregion

        #region Bindproperties
        public string UserId
        {
            get { return _userId; }
            set
            {
                _userId = value;
                OnPropertyChanged("UserId");
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                OnPropertyChanged("UserName");
            }
        }

        public string EmailId
        {
            get { return _emailId; }
            set
            {
                _emailId = value;
                OnPropertyChanged("EmailId");
            }
        }

        #endregion
    }
}
