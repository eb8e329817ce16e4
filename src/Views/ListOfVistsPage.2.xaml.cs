using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Diagnostics;
using ZenreVo.Helper;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOfVistsPage : ContentPage
    {
        public ListOfVistsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Queues a cancellation for a visit and updates its row. Any exception shows a generic
        /// retry toast, and steps already done stay done.
        /// </summary>
        void CancelVisit(FilteredClient clientDetails)
        {
            try
            {
                // Only the first element carries the client id. The payload stores this array as a
                // JSON string, e.g. id 42 gives "[42.0,0.0,0.0]".
                decimal[] d = { clientDetails.Client.ClientWellalorId, 0, 0 };
                var value = new
                {
                    CancelWithoutCheckIn = clientDetails.IsInChecked,
                    ClientId = JsonConvert.SerializeObject(d),
                    DateVale = CommonVariables.ActivityExecutetTime,
                    ActivityName = "VisitedCancelled",
                    Activity = 1,
                    Client = 1,
                    Call = 1,
                    StoreWithoutCheckIn = 1,
                    Make = 1,
                    Measure = 1,
                    OutFits = 1,
                    Plan = 1,
                    UserTime = 1,
                    PriceList = 1,
                    PriceListItem = 1,
                    ProductCategory = 1,
                    Product = 1,
                    Promotion = 1,
                    PromotionItem = 1,
                    Survey = 1,
                    Question = 1,
                    SurveyResult = 1,
                    Village = 1,
                    Image = 1,
                    Model = 1,
                    Status = 1,
                    Route = 1,
                    UserStatus = 1,
                    ActivityPhrase = 1,
                    ClientPhrases = 1,
                    Phrases = 1,
                };
                var jsonvalue = JsonConvert.SerializeObject(value);
                // Reloads the unsynced records of type 2 before appending, so the save below
                // writes the existing queue plus this cancellation.
                App.TempPersons = App.Database.GetAllNotSyncedTempData(2);
                App.TempPersons.Add(new TempData
                {
                    JsonData = jsonvalue,
                    DateValue = CommonVariables.ActivityExecutetTime,
                    TypeOfSync = Constants.CancelOnly,
                    RequestType = Constants.ClientVisitCancelled
                });
                App.Database.SaveUserTempData(App.TempPersons);
                // The row keeps its old colours and cancel action until these properties change.
                // They are set here, not reloaded from the database.
                clientDetails.NotificationColor = Color.White.ToHex();
                clientDetails.BackColor = Color.White.ToHex();
                clientDetails.IsCheckInVisible = false;
                clientDetails.SyncingColor = Constants.Transparent;
                clientDetails.IsCancellable = false;
                // Overwrites the shared coordinates with 0.5 before the status update and sync
                // below.
                CommonVariables.CurrentLatitude = 0.5;
                CommonVariables.CurrentLongitude = 0.5;
                App.Database.UpdateVisitStatus(clientDetails.Client, ClientVisitStatus.NotVisited);

                // Removes the client from the plan only when a plan visit exists for it.
                if (App.Database.GetPlanClientVisit(clientDetails.Client.ClientWellalorId) != null)
                {
                    App.Database.RemoveClientFromPlan(clientDetails.Client.ClientWellalorId);
                }
                // Sends the selected date so subscribers to "Update" can refresh that day's list.
                MessagingCenter.Send<ListOfVistsPage, DateTime>(this, "Update", CommonVariables.SelectedDate.Date);
                // Starts syncing only after the cancellation has been saved locally.
                DependencyService.Get<ILocationServiceHelper>().SyncOfflineData();


            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.ErrorToast(Constants.GenericError, Constants.GenericPleaseRetry, new TimeSpan(1500));
            }
        }
    }
}
