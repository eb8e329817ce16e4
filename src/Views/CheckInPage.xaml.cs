/*
 * Code-behind for a check-in page that builds its XAML view and binds it to a
 * CheckInPageViewModel, given the on-time flag and visit schedule when supplied; on leaving, it
 * re-enables the master-detail swipe gesture.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;

namespace ZenreVo.Views
{
	public partial class CheckInPage : ContentPage
	{
		/// <summary>
		/// Set only by the two-argument constructor and stay null after the parameterless one.
		/// </summary>
		private ObservableCollection<MapAddressesModel> SuggetionList;
		private List<string> list;

		public CheckInPage(bool isontimecheckin,VisitScheduleListModel visitScheduleListModel)
		{

			InitializeComponent();
			SuggetionList = new ObservableCollection<MapAddressesModel>();
			list = new List<string>();
			this.BindingContext = new ViewModels.CheckInPageViewModel(isontimecheckin,visitScheduleListModel);
		}

		public CheckInPage()
		{
			InitializeComponent();
			this.BindingContext = new ViewModels.CheckInPageViewModel();

		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
		}


	}
}
