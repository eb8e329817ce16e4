/*
 * One notification row in a list, bound to the view. Type picks the icon and decides what tapping
 * does. An unanswered Type 4 opens a confirmation popup; otherwise an unread item is reported as
 * read to the server. IsRead and SelectedItemBgColor are linked, so read rows change background.
 */
using System;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using System.Linq;
using ZenreVo.PopUpViews;

namespace ZenreVo.Models
{
    public class NotificationInfo : BaseViewModel
    {
        public long Id { get; set; }
        public string Description { get; set; }
        public int Type { get; set; }
        public bool? IsConfirm { get; set; }
        public long? VisitAlongWithId { get; set; }
        private bool _isRead;
        private Color _selectedItemBgColor = Color.White;
        /// <summary>
        /// Setting true changes the background to #e6e6e6. Setting false leaves the colour
        /// unchanged, so it does not return to white.
        /// </summary>
        public bool IsRead
        {
            get { return _isRead; }
            set
            {
                if (value)
                {
                    SelectedItemBgColor = Color.FromHex("#e6e6e6");
                }
                _isRead = value;
                OnPropertyChanged("IsRead");
            }
        }
        /// <summary>
        /// The command runs only when a stored "userprofile" user exists and the internet check
        /// passes; otherwise nothing happens. The first stored user's Token and UserId are sent
        /// with this notification's Id. After the call, only the background colour changes and
        /// IsRead keeps its value.
        /// </summary>
        public ICommand ItemSelectedCommand
        {
            get
            {
                return new Command(async s =>
                {
                    try
                    {
                        var loggedInUser = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (null != loggedInUser && loggedInUser.Any() && Settings.Instance.IsInternetAvailable())
                        {
                            // Type 4 with no answer yet (IsConfirm is null) asks for a
                            // confirmation. Once IsConfirm holds true or false, the row falls
                            // through to the read handling.
                            if (Type == 4 && IsConfirm == null)
                            {
                                await Application.Current.MainPage.Navigation.PushPopupAsync(new AlongWithConfirmationPopup(this));
                            }
                            else
                            {
                                if (!IsRead)
                                {
                                    var response = (await APIManager.Instance.ReadNotificationApi(loggedInUser[0].Token, Id, loggedInUser[0].UserId)).Data;
                                    SelectedItemBgColor = Color.FromHex("#e6e6e6");
                                }
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        // On any error, open popups are closed so none stays on screen, and then
                        // the error is written to the console.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await App.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                        Console.WriteLine("Error at target title api" + ex);
                    }

                });
            }
        }
        /// <summary>
        /// Types 1 and 4 share the visit icon, and any Type outside 0 to 5 shows the app logo.
        /// </summary>
        public string NotificationIcon
        {
            get
            {
                switch (Type)
                {
                    case 0:
                        return "notificationBellIcon.png";
                    case 1:
                        return "NotificationVisitIcon.png";
                    case 2:
                        return "NotificationOrderIcon.png";
                    case 3:
                        return "NotificationExpensesIcon.png";
                    case 5:
                        return "targetNotification.png";
                    case 4:
                        return "NotificationVisitIcon.png";
                    default:
                        return "logo.png";
                }
            }
        }
        public Color SelectedItemBgColor
        {
            get { return _selectedItemBgColor; }
            set
            {
                _selectedItemBgColor = value;
                OnPropertyChanged("SelectedItemBgColor");
            }
        }
    }
}
