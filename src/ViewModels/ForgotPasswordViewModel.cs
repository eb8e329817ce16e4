/*
 * Drives password recovery through three server calls that must happen in order: SendOTPCommand,
 * ValidateOTPCommand, then ResetPasswordCommand, each reusing the UserName entered in the first
 * step. The step flags decide which fields are visible, and each successful call turns its own
 * flag off and the next one on. Every call goes through CallApi, which handles the connection
 * check, the loading popup and the alerts for offline and null results, so the commands only
 * report server-side rejections.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Backs the forgot-password page in three steps: the user name gets an OTP sent, the OTP is
    /// checked, then the new password is saved and the page returns to the login. Each step shows
    /// only its own fields.
    /// </summary>
    public class ForgotPasswordViewModel : BaseViewModel
    {
        string _userName;
        string _otp;
        string _password;
        /// <summary>
        /// Only the user name step is visible at start; the commands move the view forward but
        /// nothing here moves it back.
        /// </summary>
        bool _isUserNameStep = true;
        bool _isOTPStep;
        bool _isPasswordStep;

        public ForgotPasswordViewModel()
        {
        }

        /// <summary>
        /// Sends an OTP for the user name; a known user moves on to the OTP step.
        /// </summary>
        public ICommand SendOTPCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    // Only null or empty text is rejected; a user name of spaces is sent to the
                    // server.
                    if (string.IsNullOrEmpty(UserName))
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please enter Username", "OK");
                        return;
                    }
                    // A null result means CallApi has already alerted or logged, so neither branch
                    // below runs and no second alert appears.
                    var response = await CallApi(() => APIManager.Instance.SendOTPApi(new SendOTPModel { UserName = UserName }));
                    // All four checks must pass; a success status whose Data says the user is not
                    // valid falls to the alert below.
                    if (response != null && response.StatusCode == (int)StatusCode.Success && response.Data != null && response.Data.IsValidUser)
                    {
                        IsUserNameStep = false;
                        IsOTPStep = true;
                    }
                    else if (response != null)
                    {
                        // The server message is preferred; an empty one falls back to the fixed
                        // text.
                        await Application.Current.MainPage.DisplayAlert("Alert", string.IsNullOrEmpty(response.Message) ? "Invalid Username" : response.Message, "OK");
                    }
                });
            }
        }

        /// <summary>
        /// Checks the OTP for the user name (sent as the model's UserId); a valid one moves on to
        /// the new password.
        /// </summary>
        public ICommand ValidateOTPCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (string.IsNullOrEmpty(OTP))
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please enter OTP", "OK");
                        return;
                    }
                    // The OTP is checked against UserName from the first step, so that field must
                    // still hold the same text.
                    var response = await CallApi(() => APIManager.Instance.ValidateOTPApi(new ValidateOTPModel { UserId = UserName, Otp = OTP }));
                    // Same rule as the OTP send: status, Data and IsValidOTP must all agree before
                    // the password step opens.
                    if (response != null && response.StatusCode == (int)StatusCode.Success && response.Data != null && response.Data.IsValidOTP)
                    {
                        IsOTPStep = false;
                        IsPasswordStep = true;
                    }
                    else if (response != null)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", string.IsNullOrEmpty(response.Message) ? "Invalid OTP" : response.Message, "OK");
                    }
                });
            }
        }

        /// <summary>
        /// Saves the new password and goes back to the login page.
        /// </summary>
        public ICommand ResetPasswordCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (string.IsNullOrEmpty(Password))
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Please enter new password", "OK");
                        return;
                    }
                    var response = await CallApi(() => APIManager.Instance.ResetPasswordApi(new ResetPasswordModel { UserName = UserName, Password = Password }));
                    // Only the status code is checked here; Data is not read.
                    if (response != null && response.StatusCode == (int)StatusCode.Success)
                    {
                        await Application.Current.MainPage.DisplayAlert("Alert", "Password has been reset", "OK");
                        // The pop waits until the alert is dismissed, then removes this page from
                        // MainPage's navigation stack.
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                    else if (response != null)
                    {
                        // Unlike the other steps, no fallback text is used, so an empty server
                        // message gives an empty alert.
                        await Application.Current.MainPage.DisplayAlert("Alert", response.Message, "OK");
                    }
                });
            }
        }

        /// <summary>
        /// Runs one call under the loading popup. Offline, or when the call fails, an alert is shown
        /// and null returned.
        /// </summary>
        async System.Threading.Tasks.Task<ApiResponseModel<T>> CallApi<T>(Func<System.Threading.Tasks.Task<ApiResponseModel<T>>> call)
        {
            // Starting as null lets the catch path fall through to the return with null.
            ApiResponseModel<T> response = null;
            try
            {
                // Checked before the popup is pushed, so the offline return leaves no popup to
                // clear.
                if (!Settings.Instance.IsInternetAvailable())
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "No Internet connection", "OK");
                    return null;
                }
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                response = await call();
                // The popup is closed before the null check, so the alert below appears with no
                // loading popup open.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                // A call that returns null without throwing gets an alert here; callers then skip
                // their own alert.
                if (response == null)
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "Something went wrong", "OK");
                }
            }
            catch (Exception ex)
            {
                // On an exception every popup is cleared, not just the loading one.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                // The exception is only logged: no alert is shown, and null is returned, so the
                // calling command shows nothing either.
                Console.WriteLine("Error at forgot password " + ex);
            }
            return response;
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

        public string OTP
        {
            get { return _otp; }
            set
            {
                _otp = value;
                OnPropertyChanged("OTP");
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// The three step properties raise PropertyChanged on every set, even when the value is
        /// unchanged.
        /// </summary>
        public bool IsUserNameStep
        {
            get { return _isUserNameStep; }
            set
            {
                _isUserNameStep = value;
                OnPropertyChanged("IsUserNameStep");
            }
        }

        public bool IsOTPStep
        {
            get { return _isOTPStep; }
            set
            {
                _isOTPStep = value;
                OnPropertyChanged("IsOTPStep");
            }
        }

        public bool IsPasswordStep
        {
            get { return _isPasswordStep; }
            set
            {
                _isPasswordStep = value;
                OnPropertyChanged("IsPasswordStep");
            }
        }
    }
}
