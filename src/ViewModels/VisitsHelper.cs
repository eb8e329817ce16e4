using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// What MyVisitsViewModel and VisitScheduleViewModel share: the stored visit list
    /// (Constants.MY_VISITLIST) and the cancellation reasons of VisitCancelationPopup.
    /// </summary>
    internal static class VisitsHelper
    {
        /// <summary>
        /// Reads the stored visit list, or null when none is stored.
        /// </summary>
        internal static LocalMyVisitOfflineDataModel ReadStoredVisitList()
        {
            return LocalManager<LocalMyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST).FirstOrDefault();
        }

        /// <summary>
        /// Returns the stored visit list's copy of the planned route with this Id, or null.
        /// </summary>
        internal static MyVisitsListModel FindStoredRoute(LocalMyVisitOfflineDataModel offlineData, long id)
        {
            if (offlineData == null || offlineData.MyVisitsList == null)
            {
                return null;
            }
            return offlineData.MyVisitsList.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>
        /// Reads the stored warning messages, or null when none are stored.
        /// </summary>
        internal static WarningMessagesOfflineModel ReadStoredWarnings()
        {
            return LocalManager<WarningMessagesOfflineModel>.Instance.ReadListOfData("WarningMessageModel").FirstOrDefault();
        }

        /// <summary>
        /// Loads the cancellation reasons behind a loading popup: online from
        /// GetCancellationReasons, offline the stored "CancellationReasonsList" and warning
        /// message. setReasons gets the reasons and their warning message; it is not called
        /// without a signed-in user or when the call returns no reasons.
        /// </summary>
        internal static async Task LoadCancellationReasons(Action<ObservableCollection<DropDownListModel>, string> setReasons)
        {
            await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
            var user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
            if (user != null && user.Count != 0)
            {
                if (Settings.Instance.IsInternetAvailable())
                {
                    var result = await APIManager.Instance.GetCancellationReasons(user[0].Token);
                    if (result != null && result.Data != null)
                    {
                        setReasons(new ObservableCollection<DropDownListModel>(result.Data), result.WarningMessage);
                    }
                }
                else
                {
                    var reasons = new ObservableCollection<DropDownListModel>(LocalManager<DropDownListModel>.Instance.ReadListOfData("CancellationReasonsList"));
                    var warnings = ReadStoredWarnings();
                    setReasons(reasons, warnings == null ? null : warnings.cancellationReasonWarningMessage);
                }
            }
            if (Settings.Instance.IsPopupStackContains())
            {
                await Application.Current.MainPage.Navigation.PopPopupAsync();
            }
        }

        /// <summary>
        /// The warning shown when submit is pressed with no cancellation reason chosen: the
        /// loaded warning message, or a default text when there is none.
        /// </summary>
        internal static string MissingReasonWarning(string cancellationWarningMessage)
        {
            return string.IsNullOrEmpty(cancellationWarningMessage) ? "Please select cancellation reason" : cancellationWarningMessage;
        }
    }
}
