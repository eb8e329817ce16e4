using System;
using System.Collections.Generic;
using System.Windows.Input;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    /// <summary>
    /// Asks the user to accept or decline an invite to join a visit. The popup is its own binding
    /// context: it shows the notification's text and sends the answer with the user's location.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlongWithConfirmationPopup : PopupPage
    {
        NotificationInfo notificationInfo;

        public AlongWithConfirmationPopup(NotificationInfo notificationInfo)
        {
            InitializeComponent();
            this.notificationInfo = notificationInfo;
            BindingContext = this;
        }

        /// <summary>
        /// The invite's text, or nothing when the popup was opened without a notification.
        /// </summary>
        public string Description
        {
            get { return notificationInfo?.Description; }
        }

        public ICommand AcceptCommand
        {
            get
            {
                return new Command(async (s) => { await SendConfirmation(true); });
            }
        }

        public ICommand DeclineCommand
        {
            get
            {
                return new Command(async (s) => { await SendConfirmation(false); });
            }
        }

        /// <summary>
        /// Sends the answer for the notification's VisitAlongWithId. On success the notification
        /// keeps the answer and every popup is closed; otherwise the server's message is shown and
        /// the popup stays for another try.
        /// </summary>
        async System.Threading.Tasks.Task SendConfirmation(bool isConfirm)
        {
            try
            {
                if (!Settings.Instance.IsInternetAvailable())
                {
                    await Application.Current.MainPage.DisplayAlert("Alert", "No Internet connection", "OK");
                    return;
                }
                await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (user != null && user.Count != 0)
                {
                    VisitAlongWithConfirmationModel model = new VisitAlongWithConfirmationModel
                    {
                        Id = notificationInfo.VisitAlongWithId ?? 0,
                        IsConfirm = isConfirm,
                        ModifiedBy = user[0].UserId
                    };
                    // The location is where the answer was given; without one Lat and Lng stay null.
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(2)));
                    if (location == null)
                        location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        model.Lat = (decimal?)location.Latitude;
                        model.Lng = (decimal?)location.Longitude;
                    }

                    var response = await APIManager.Instance.VisitAlongWithConfirmation(user[0].Token, model);
                    if (response != null && response.StatusCode == (int)StatusCode.Success)
                    {
                        // With the answer kept, a later tap on the row marks it read instead
                        // of asking again.
                        notificationInfo.IsConfirm = isConfirm;
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        await Application.Current.MainPage.DisplayAlert("Alert", isConfirm ? "Joint visit accepted" : "Joint visit declined", "OK");
                        return;
                    }
                    // Only the loading popup is popped, so this popup stays open.
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                    }
                    await Application.Current.MainPage.DisplayAlert("Alert", response != null ? response.Message : "Something went wrong", "OK");
                    return;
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
                Console.WriteLine("Error at visit along with confirmation " + ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks back as handled; the popup is closed without an answer.
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return false;
        }
    }
}
