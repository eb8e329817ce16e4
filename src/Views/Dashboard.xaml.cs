using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;

namespace ZenreVo.Views
{
	public partial class Dashboard : ContentPage
	{
        long pendingVisitCout;
        bool isBlinking;
        public bool IsAnimationStart { get; set; } = true;
        public Dashboard ()
		{
			InitializeComponent ();
            BindingContext = new DashboardViewModel();
            StartAnimationVisitSyncLable();
            // The -90 turn makes the shared expand image point as a next arrow.
            nextArrow.Rotation = nextArrow1.Rotation = -90;

            List<ListCheckInModel> offlineChackinList =LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync");
            List<ListCheckInModel> offlineAddVisitCheckInList=LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC); 
            // The count is taken only when both offline lists load. Otherwise it stays 0 and the
            // blinking stops.
            if(offlineChackinList!=null&&offlineAddVisitCheckInList!=null)
            {
                pendingVisitCout = offlineChackinList.Count+offlineAddVisitCheckInList.Count;
                IsAnimationStart = pendingVisitCout > 0 ? true : false; 
            }
        }

        /// <summary>
        /// Each pass takes about 1.5 s (500 ms wait, 250 ms fade out, 500 ms wait, 250 ms fade in),
        /// and the label gets a random color while hidden. The loop is checked only once per pass,
        /// so it ends at the end of the pass in progress; a start while it runs leaves it the only
        /// loop.
        /// </summary>
        private async void StartAnimationVisitSyncLable()
        {
            if (isBlinking) return;
            isBlinking = true;
            Random Rng = new Random();
            while (IsAnimationStart) {
                await Task.Delay(500);
                await PendingVisitSync.FadeTo(0, 250);
                PendingVisitSync.TextColor = Color.FromRgb(Rng.Next(255), Rng.Next(255), Rng.Next(255));
                await Task.Delay(500);
                await PendingVisitSync.FadeTo(1, 250);
            }
            isBlinking = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This restarts the blink on each return to the page, because leaving the page ends
            // the loop.
            IsAnimationStart = pendingVisitCout > 0 ? true:false;
            StartAnimationVisitSyncLable();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            IsAnimationStart = false;
            
        }

        protected override bool OnBackButtonPressed()
        {
         return base.OnBackButtonPressed();     
        }

    }
}
