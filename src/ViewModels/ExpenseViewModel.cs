/*
 * Drives an expense entry form that is tied to a visit (myVisitsListModel), to an existing expense
 * entry (expensesPageModel), or to neither for a new standalone expense. Construction starts two
 * fire-and-forget loads: the transport-mode choices, and, when a visit or expense is given, the
 * saved expense, whose status can lock the form. The user builds a list of transport rows with the
 * add and remove commands, and the list height is recomputed from the row count after each change.
 * SubmitExpensesCommand validates the form, copies it into the shared visitExpensesmodel header,
 * and either posts it or, offline, queues it locally with a computed total. The Date and Remark
 * setters write straight into visitExpensesmodel, so that object must exist before either setter
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    public class ExpenseViewModel : BindableViewModel
	{
		/// <summary>
		/// Parent list page; its GetListOfExpenseData is called after a successful submit so the
		/// list shows the new entry.
		/// </summary>
		public ListOfExpensesPageViewModel listOfExpensesPageViewModel;
		/// <summary>
		/// When set, the expense belongs to a visit: it supplies the route id, the initial reason
		/// title, and the date that is submitted, which overrides the Date picker.
		/// </summary>
		public MyVisitsListModel myVisitsListModel;
		/// <summary>
		/// Header object that is sent on submit; it is reused across submissions, so values not
		/// overwritten or reset carry over.
		/// </summary>
		public VisitExpensesHeaderViewModel visitExpensesmodel;
		public VisitExpensesViewModel visitExpenses;
		/// <summary>
		/// When set and no visit is given, its ExpensesID selects an existing expense to load.
		/// </summary>
		public ExpensesPageModel expensesPageModel;
		bool _isRefreshing;

		public AlongWithUserList modeOfTransportSelectedmodel;


		ObservableCollection<AlongWithUserList> _modeOfTransportList;

		bool isAddedModeOfTransportListVisible;
		int addedModeOfTransportListHeight;
		public ObservableCollection<VisitExpensesDetailsViewModel> addedModeofTransportList;

		/// <summary>
		/// The constructor always assigns this through VistplacenameIsVisible, so this initial
		/// value is replaced at once.
		/// </summary>
		public bool vistplacenameIsVisible = false;
		public string reasonTitle;


		public ObservableCollection<AlongWithUserList> selectmodelist;
		public string modeOfTransportDistance;

		/// <summary>
		/// Case-insensitive substring filter, then alphabetical order; e.g. text "bu" over
		/// {"Bus","Auto","Cab bus"} gives ["Bus","Cab bus"].
		/// </summary>
		public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } = (text, values) => values
																				   .Where(x => x.ToLower().Contains(text.ToLower()))
																				   .OrderBy(x => x).ToList();

		/// <summary>
		/// The field is set directly, so this default does not reach visitExpensesmodel.Date until
		/// the Date setter runs.
		/// </summary>
		public DateTime? date = DateTime.Now;
		/// <summary>
		/// Captured once at construction; nothing in this class moves it forward.
		/// </summary>
		public DateTime maxDate = DateTime.Now;

		/// <summary>
		/// Fare inputs are kept as text and parsed with decimal.Parse only on add or submit; an
		/// empty string means the amount is not sent.
		/// </summary>
		public string modeoftransportfare;
		public string hqFare;
		public string exhqFare;
		public string osfare;
		public string miscfare;
		public string phonefare;
		public string otherfare;
		public string remark;

		/// <summary>
		/// visitExpensesmodel is created before the loads start because GetExpensesByRouteId sets
		/// Date and Remark, whose setters write into it. Both loads are async void and not awaited,
		/// so the constructor returns before any data arrives.
		/// </summary>
		public ExpenseViewModel(MyVisitsListModel myVisitsListModel,ListOfExpensesPageViewModel listOfExpensesPageViewModel, ExpensesPageModel _expensesPageModel)
		{

			this.listOfExpensesPageViewModel = listOfExpensesPageViewModel;
			this.myVisitsListModel = myVisitsListModel;
			expensesPageModel = _expensesPageModel;
			visitExpensesmodel = new VisitExpensesHeaderViewModel();
			visitExpenses = new VisitExpensesViewModel();
			GetModeOfTransportList();
			if (myVisitsListModel != null)
			{
				// Only a starting value; a loaded expense overwrites it with its own ReasonTitle.
				ReasonTitle = myVisitsListModel.RouteName;
			}
			if (myVisitsListModel != null)
			{
				VistplacenameIsVisible = false;
				GetExpensesByRouteId();
			}
			else if (expensesPageModel != null)
			{
				VistplacenameIsVisible = true;
				GetExpensesByRouteId();
			}
			else
			{

				// Neither context given: a blank new expense, and nothing is loaded.
				VistplacenameIsVisible = true;
			}



		}
		/// <summary>
		/// Loads transport modes only when a cached user profile exists, using the first profile's
		/// token. If the API returns null Data the current list is left as is. Offline, cached
		/// DropDownListModel items are mapped to AlongWithUserList with AutoMapper.
		/// </summary>
		async void GetModeOfTransportList()
		{
			try
			{
				var UserList = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");


				if (UserList != null && UserList.Count != 0)
				{
					if (Settings.Instance.IsInternetAvailable()) // checking for network
					{
						var apiResponse = await APIManager.Instance.GetMOTAPI(UserList[0].Token);
						if (apiResponse.Data != null)
						{
							ModeOfTransportList = new ObservableCollection<AlongWithUserList>(apiResponse.Data);
						}
					}
					else // if no internet use local data
					{
						var LocalList = Mapper.Map<List<DropDownListModel>, List<AlongWithUserList>>(LocalManager<DropDownListModel>.Instance.ReadListOfData("ModeOfTransportList"));
						ModeOfTransportList = new ObservableCollection<AlongWithUserList>(LocalList);
					}
				}
			}
			catch (Exception ex)
			{
				// On failure all popups are closed, which can include the loader that
				// GetExpensesByRouteId may have open at the same time.
				if (Settings.Instance.IsPopupStackContains())
				{
					await Application.Current.MainPage.Navigation.PopAllPopupAsync();
				}
				Console.Write("ERROR AT VisitDetailViewModel");
				Console.Write("ERROR AT VisitDetailViewModel" + ex);
			}
		}
		/// <summary>
		/// Loads a saved expense, passing 0 for whichever of route id or expense id is not
		/// available. The loader is shown first and popped once when the profile branch finishes.
		/// </summary>
		async void GetExpensesByRouteId()
		{
			try
			{
				await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup()); //Showing loader

				var userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");

				if (userdata != null && userdata.Count != 0)
				{
					if (Settings.Instance.IsInternetAvailable())
					{
						var RouteId = myVisitsListModel != null ? myVisitsListModel.Id : 0;
						var ExpensesId = expensesPageModel!=null? expensesPageModel.ExpensesID:0;
						var apiResponse = await APIManager.Instance.GetExpensesByRouteIdApi(userdata[0].Token, RouteId, ExpensesId);



						if (apiResponse != null && apiResponse.Data != null)
                        {
							// A Pending or Approved expense makes the form read-only: mode entry
							// is hidden and disabled, and IsExpensesDetailEnabled turns false,
							// which SubmitExpensesCommand checks. Any other status re-enables all
							// three.
							if( apiResponse.Data.StatusId==MyVisitStatus.Pending || apiResponse.Data.StatusId ==MyVisitStatus.Approved)
                            {
								IsModeOfTransportVisible = false;
								IsModeOfTransportEnabled = false;
								IsExpensesDetailEnabled = false;
							}
							else
                            {
								IsModeOfTransportVisible = true;
								IsModeOfTransportEnabled = true;
								IsExpensesDetailEnabled = true;
							}
							AddedModeofTransportList = new ObservableCollection<VisitExpensesDetailsViewModel>(apiResponse.Data.ExpensesDetailsList);
							// Each row takes 50 units plus a fixed 74; e.g. 3 rows give 3 * 50 +
							// 74 = 224.
							AddedModeOfTransportListHeight = (AddedModeofTransportList.Count * 50) + 74;
							IsAddedModeOfTransportListVisible = true;
							// Missing amounts become empty strings, which submit skips rather than
							// parsing.
							HQFare =apiResponse.Data.HeadQuarterFare.HasValue? apiResponse.Data.HeadQuarterFare.ToString():string.Empty;
							ExHQFare = apiResponse.Data.Ex_HeadQuarterFare.HasValue ? apiResponse.Data.Ex_HeadQuarterFare.ToString():string.Empty;
							OSFare = apiResponse.Data.OutStanding.HasValue ? apiResponse.Data.OutStanding.ToString():string.Empty;
							MISCFare = apiResponse.Data.Misc.HasValue ? apiResponse.Data.Misc.ToString():string.Empty;
							PhoneFare = apiResponse.Data.Phone.HasValue ? apiResponse.Data.Phone.ToString():string.Empty;
							OtherFare = apiResponse.Data.Other.HasValue ? apiResponse.Data.Other.ToString() :string.Empty;
							Remark = apiResponse.Data.Remark;
							// Goes through the Date setter, so visitExpensesmodel.Date is updated
							// too.
							Date = apiResponse.Data.Date;
							ReasonTitle = apiResponse.Data.ReasonTitle;
						}


					}
					else // if no internet use local data
					{
						// Offline no saved expense is loaded; only the transport-mode list is
						// refilled from the local cache.
						var LocalList = Mapper.Map<List<DropDownListModel>, List<AlongWithUserList>>(LocalManager<DropDownListModel>.Instance.ReadListOfData("ModeOfTransportList"));
						ModeOfTransportList = new ObservableCollection<AlongWithUserList>(LocalList);
					}

					if (Settings.Instance.IsPopupStackContains())
					{
						await Application.Current.MainPage.Navigation.PopPopupAsync(); //Hiding loader
					}
				}
			}
			catch (Exception ex)
			{
				if (Settings.Instance.IsPopupStackContains())
				{
					await Application.Current.MainPage.Navigation.PopAllPopupAsync();
				}
				Console.Write("ERROR AT ExpensesViewmodel"+ ex);
			}
		}

		/// <summary>
		/// A new Command is created on each read. It reloads only the transport modes; since
		/// GetModeOfTransportList is async void, the spinner stays on for a fixed second whether or
		/// not loading has finished.
		/// </summary>
		public ICommand RefreshCommand
		{
			get
			{
				return new Command(async () =>
				{
					IsRefreshing = true;
					GetModeOfTransportList();
					await Task.Delay(1000);
					IsRefreshing = false;
				});
			}
		}

		public bool IsRefreshing
		{
			get
			{
				return _isRefreshing;
			}
			set
			{
				_isRefreshing = value;
				OnPropertyChanged(nameof(IsRefreshing));
			}
		}


		public AlongWithUserList ModeOfTransportSelectedModel
		{
			get
			{
				return modeOfTransportSelectedmodel;
			}
			set
			{
				modeOfTransportSelectedmodel = value;
				OnPropertyChanged(nameof(ModeOfTransportSelectedModel));
			}
		}

		public ObservableCollection<AlongWithUserList> ModeOfTransportList
		{
			get
			{
				return _modeOfTransportList;
			}
			set
			{
				_modeOfTransportList = value;
				OnPropertyChanged(nameof(ModeOfTransportList));
			}
		}

		public bool IsAddedModeOfTransportListVisible
		{
			get
			{
				return isAddedModeOfTransportListVisible;
			}
			set
			{
				isAddedModeOfTransportListVisible = value;
				OnPropertyChanged(nameof(IsAddedModeOfTransportListVisible));
			}
		}

		public int AddedModeOfTransportListHeight
		{
			get
			{
				return addedModeOfTransportListHeight;
			}
			set
			{
				addedModeOfTransportListHeight = value;
				OnPropertyChanged(nameof(AddedModeOfTransportListHeight));
			}
		}

		public ObservableCollection<VisitExpensesDetailsViewModel> AddedModeofTransportList
		{
			get
			{
				return addedModeofTransportList;
			}
			set
			{
				addedModeofTransportList = value;
				OnPropertyChanged(nameof(AddedModeofTransportList));
			}
		}

		/// <summary>
		/// IsValid is recomputed from the whole Errors collection, not just the named property, and
		/// then the change is announced for that property.
		/// </summary>
		public override void ValidateProperty([CallerMemberName] string propertyName = null)
		{
			IsValid = !Errors.Any();
			RaiseErrorsChanged(propertyName);
		}

		/// <summary>
		/// The tapped row arrives as the command parameter; a parameter of another type becomes
		/// null, fails Contains, and changes nothing. When the last row is removed the list
		/// collapses to height 0 and is hidden.
		/// </summary>
		public ICommand OnRemoveFareFromListTapped => new Command((s) =>
		{

			var Model = s as VisitExpensesDetailsViewModel;
			if (AddedModeofTransportList != null && AddedModeofTransportList.Count > 0)
			{
				if (AddedModeofTransportList.Contains(Model))
				{
					AddedModeofTransportList.Remove(Model);
					AddedModeOfTransportListHeight = (AddedModeofTransportList.Count * 50) + 74;
					IsAddedModeOfTransportListVisible = true;

				}
				if (AddedModeofTransportList == null || AddedModeofTransportList.Count == 0)
				{
					AddedModeOfTransportListHeight = 0;
					IsAddedModeOfTransportListVisible = false;

				}
			}
		});

		/// <summary>
		/// Checks run in order: all three inputs present, then distance and fare parse as decimals.
		/// Only one row per TransportModeId is allowed. A null or empty list is replaced by a new
		/// collection holding the first row.
		/// </summary>
		public ICommand AddModeOfTransportCommand => new Command(async (s) =>
		{
			if (string.IsNullOrEmpty(ModeOfTransportDistance) || string.IsNullOrEmpty(ModeOfTransportFare) || ModeOfTransportSelectedModel == null)
			{
				await Application.Current.MainPage.DisplayAlert("Alert", "All fields are mandatory", "ok");
				return;
			}
			else if (!decimal.TryParse(ModeOfTransportDistance, out _) || !decimal.TryParse(ModeOfTransportFare, out _))
			{
				await Application.Current.MainPage.DisplayAlert("Alert", "Enter valid distance and fare", "ok");
				return;
			}
			else
			{
				if (AddedModeofTransportList != null && AddedModeofTransportList.Count > 0)
				{
					// check duplicate before adding

					if (AddedModeofTransportList.Where(d => d.TransportModeId == ModeOfTransportSelectedModel.Value).FirstOrDefault() == null)
					{
						AddedModeofTransportList.Add(new VisitExpensesDetailsViewModel
						{
							Mode = ModeOfTransportSelectedModel.Text,
							TransportModeId = ModeOfTransportSelectedModel.Value,
							Fare = decimal.Parse(ModeOfTransportFare),
							Distance = decimal.Parse(ModeOfTransportDistance)
						});
					}
					else
					{
						await Application.Current.MainPage.DisplayAlert("Alert", "Already added", "ok");
					}


				}
				else
				{
					AddedModeofTransportList = new ObservableCollection<VisitExpensesDetailsViewModel>()
					{
						new VisitExpensesDetailsViewModel{
							Mode= ModeOfTransportSelectedModel.Text,
							TransportModeId=ModeOfTransportSelectedModel.Value,
							Fare=decimal.Parse(ModeOfTransportFare),
							Distance=decimal.Parse(ModeOfTransportDistance)
						}
					};
				}
				// Runs after the duplicate alert too, which leaves the height unchanged because
				// the count did not change.
				AddedModeOfTransportListHeight = (AddedModeofTransportList.Count * 50) + 74;
				IsAddedModeOfTransportListVisible = true;
				//clearing after adding to list
				ModeOfTransportSelectedModel = null;
				ModeOfTransportDistance = string.Empty;
				ModeOfTransportFare = string.Empty;
			}

		});

		/// <summary>
		/// Refuses locked expenses first, then requires a date, a reason and at least one transport
		/// row, in that order, before showing the loader.
		/// </summary>
		public ICommand SubmitExpensesCommand => new Command(async s =>
		{

			try
			{
				if (!IsExpensesDetailEnabled)
				{
					await Application.Current.MainPage.DisplayAlert("Alert", "Expenses is already added", "Ok");
					return;
				}
				var userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
				if (!Date.HasValue)
				{
					await Application.Current.MainPage.DisplayAlert("Alert", "Please select date", "ok");
					return;
				}
				else if (string.IsNullOrEmpty(ReasonTitle))
				{
					await Application.Current.MainPage.DisplayAlert("Alert", "Please mention reason", "ok");
					return;
				}
				else if (AddedModeofTransportList == null || AddedModeofTransportList.Count == 0)
				{
					await Application.Current.MainPage.DisplayAlert("Alert", "Minimum one expense is required", "ok");
					return;
				}
				await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup()); //Showing loader
				// A visit-based expense takes its route id and the visit's ToDate; otherwise the
				// Date picker value is used.
				if (myVisitsListModel != null)
				{
					visitExpensesmodel.RouteId = myVisitsListModel.Id;
					visitExpensesmodel.Date = myVisitsListModel.ToDate;
				}
                else
                {
					visitExpensesmodel.Date = Date;
				}
				// The rows are copied into a new List, so later changes to the bound collection do
				// not change the header's list; the row objects themselves are shared.
				if (AddedModeofTransportList != null && AddedModeofTransportList.Count != 0)
				{
					visitExpensesmodel.ExpensesDetailsList = new List<VisitExpensesDetailsViewModel>(AddedModeofTransportList);
				}

				// Only non-empty amounts are parsed, so an empty field keeps whatever value the
				// header already had. Text that is not a number throws here and ends in the
				// "Something went wrong" alert.
				if(!string.IsNullOrEmpty(HQFare))
                {
					visitExpensesmodel.HeadQuarterFare = decimal.Parse(HQFare);
				}
				if(!string.IsNullOrEmpty(ExHQFare))
                {
					visitExpensesmodel.Ex_HeadQuarterFare = decimal.Parse(ExHQFare);
				}
				if(!string.IsNullOrEmpty(OSFare))
                {
					visitExpensesmodel.OutStanding = decimal.Parse(OSFare);
				}
				if(!string.IsNullOrEmpty(MISCFare))
                {
					visitExpensesmodel.Misc = decimal.Parse(MISCFare);
				}
				if(!string.IsNullOrEmpty(PhoneFare))
				{
					visitExpensesmodel.Phone = decimal.Parse(PhoneFare);

				}
				if(!string.IsNullOrEmpty(OtherFare))
				{
					visitExpensesmodel.Other = decimal.Parse(OtherFare);

				}
				if(!string.IsNullOrEmpty(ReasonTitle))
                {
					visitExpensesmodel.ReasonTitle = ReasonTitle;
				}
				

				// Both CreatedBy and UserId come from the first cached profile.
				visitExpensesmodel.CreatedBy = visitExpensesmodel.UserId = userdata[0].UserId;

				// The API payload is a list holding the single header. This local shadows the
				// visitExpenses field.
				var visitExpenses = new VisitExpensesViewModel()
				{
					VisitExpensesList = new List<VisitExpensesHeaderViewModel>() { visitExpensesmodel }
				};
				// Sending or saving needs a profile with a token; without one nothing is sent or
				// saved.
				if (userdata != null && userdata.Count != 0 && !string.IsNullOrEmpty(userdata[0].Token))
				{
					if (Settings.Instance.IsInternetAvailable())
					{
						var ApiResponse = await APIManager.Instance.AddVisitExpensesAPI(userdata[0].Token, visitExpenses);


						if (ApiResponse != null && ApiResponse.StatusCode == (int)StatusCode.Success)
						{

							await Application.Current.MainPage.DisplayAlert("Done", "Expense added successfully", "OK");
							// A standalone form closes itself: the master menu is hidden, its
							// swipe gesture disabled, and the page popped from the detail
							// navigation stack.
							if (myVisitsListModel == null)
							{
								var masterPage = Application.Current.MainPage as MasterDetailPage;
								var navPage = masterPage.Detail as NavigationPage;
								masterPage.IsPresented = false;
								masterPage.IsGestureEnabled = false;
								await navPage.PopAsync();
							}

							if (listOfExpensesPageViewModel != null)
							{
								listOfExpensesPageViewModel.GetListOfExpenseData();
							}
							// Reloading after save re-applies the status check, so the form locks
							// if the saved expense is Pending or Approved.
							GetExpensesByRouteId();
						}
						else
						{
							if (Settings.Instance.IsPopupStackContains())
							{
								await Application.Current.MainPage.Navigation.PopAllPopupAsync();
							}
							await Application.Current.MainPage.DisplayAlert("Error", "Unable to add expenses", "OK");

						}
					}
					else
					{
						//saving to local
						//total amount
						decimal totalAmount=0;
						// The offline total is every row's Fare, with null counted as 0, plus the
						// six header amounts; e.g. rows 120 and 80 with a head-quarter fare of 50
						// and the rest empty give 250.
						foreach (var expense in visitExpenses.VisitExpensesList[0].ExpensesDetailsList)
						{

							totalAmount = totalAmount + (expense.Fare??decimal.Zero);
						}
						totalAmount = totalAmount + (visitExpensesmodel.HeadQuarterFare??decimal.Zero) + (visitExpensesmodel.Ex_HeadQuarterFare??decimal.Zero)+ (visitExpensesmodel.OutStanding??decimal.Zero)+ (visitExpensesmodel.Misc??decimal.Zero)+ (visitExpensesmodel.Phone??decimal.Zero)+ (visitExpensesmodel.Other??decimal.Zero);


						// A Pending summary entry is added to the cached expense list so the list
						// page can show it while offline.
						List<ExpensesPageModel> pageModelList = LocalManager<ExpensesPageModel>.Instance.ReadListOfData("ExpensesDetailList");
						if (pageModelList != null)
						{
							pageModelList.Add(new ExpensesPageModel
							{
								ExpenseDate = Date,
								ReasonTitle = visitExpenses.VisitExpensesList[0].ReasonTitle,
								TotalAmount = totalAmount.ToString(),
								StatusType = "Pending"
							});
                        }
                        else
						{
							pageModelList = new List<ExpensesPageModel>() { new ExpensesPageModel
							{
								ExpenseDate = Date,
								ReasonTitle = visitExpenses.VisitExpensesList[0].ReasonTitle,
								TotalAmount = totalAmount.ToString(),
								StatusType = "Pending"
							} };
						}


						// The stored collection is replaced by deleting it and then saving each
						// entry of the updated list.
						LocalManager<ExpensesPageModel>.Instance.DeleteCollection("ExpensesDetailList");
						foreach (var expense in pageModelList)
						{
							LocalManager<ExpensesPageModel>.Instance.SaveData(expense, "ExpensesDetailList");
						}

						// Queued for later sync with bsonId one more than the last queued item, or
						// 1 when the queue is empty; e.g. last id 4 gives 5.
						var ExpensesToBeSavedToLocal = LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync");
						visitExpenses.bsonId = (ExpensesToBeSavedToLocal.Count() != 0 ? ExpensesToBeSavedToLocal.LastOrDefault().bsonId + 1 : 1);
						LocalManager<VisitExpensesViewModel>.Instance.SaveData(visitExpenses, "ListOfVisitExpenseSync");


						if (myVisitsListModel == null)
						{
							var masterPage = Application.Current.MainPage as MasterDetailPage;
							var navPage = masterPage.Detail as NavigationPage;
							masterPage.IsPresented = false;
							masterPage.IsGestureEnabled = false;
							await navPage.PopAsync();
						}

						if (listOfExpensesPageViewModel != null)
						{
							listOfExpensesPageViewModel.GetListOfExpenseData();
						}
						// After an offline save the rows and header amounts are cleared so the
						// next submission starts empty.
						AddedModeofTransportList = new ObservableCollection<VisitExpensesDetailsViewModel>();
						visitExpensesmodel.Date = DateTime.Now;
						visitExpensesmodel.ReasonTitle = string.Empty;
						visitExpensesmodel.HeadQuarterFare = null;
						visitExpensesmodel.Ex_HeadQuarterFare = null;
						visitExpensesmodel.OutStanding = null;
						visitExpensesmodel.Misc = null;
						visitExpensesmodel.Phone = null;
						visitExpensesmodel.Other = null;
						visitExpensesmodel.Remark = string.Empty;

						await Application.Current.MainPage.DisplayAlert("Done", "Expense added successfully", "OK");
						if (Settings.Instance.IsPopupStackContains())
						{
							await Application.Current.MainPage.Navigation.PopPopupAsync(); //Hiding loader
						}
					}

					// A final check that closes any loader left open on either path.
					if (Settings.Instance.IsPopupStackContains())
					{
						await Application.Current.MainPage.Navigation.PopAllPopupAsync(); //Hiding loader
					}

					
				}

			}
			catch (Exception e)
			{
				// Catches every failure in the command, including parse errors and missing profile
				// data, and closes all popups.
				await Application.Current.MainPage.DisplayAlert("Error", "Something went wrong", "OK");
				if (Settings.Instance.IsPopupStackContains())
				{
					await Application.Current.MainPage.Navigation.PopAllPopupAsync(); //Hiding loader

				}
				Console.WriteLine("Error " + e);
			}
		});


		public bool VistplacenameIsVisible
		{
			get
			{
				return vistplacenameIsVisible;
			}
			set
			{
				vistplacenameIsVisible = value;
				OnPropertyChanged(nameof(VistplacenameIsVisible));
			}
		}

		/// <summary>
		/// Required on submit and copied into the header only when non-empty.
		/// </summary>
		public string ReasonTitle
		{
			get
			{
				return reasonTitle;
			}
			set
			{
				reasonTitle = value;
				OnPropertyChanged(nameof(ReasonTitle));
			}
		}

		/// <summary>
		/// Writes through to visitExpensesmodel.Date, so visitExpensesmodel must not be null when
		/// this is set.
		/// </summary>
		public DateTime? Date
		{
			get
			{
				return date;
			}
			set
			{
				date = value;
				visitExpensesmodel.Date = value;
				OnPropertyChanged(nameof(Date));
			}
		}

		public DateTime MaxDate
		{
			get
			{
				return maxDate;
			}
			set
			{
				maxDate = value;
				OnPropertyChanged(nameof(MaxDate));
			}
		}

		public ObservableCollection<AlongWithUserList> SelectModeList
		{
			get
			{
				return selectmodelist;
			}
			set
			{
				selectmodelist = value;
				OnPropertyChanged(nameof(SelectModeList));
			}
		}

		/// <summary>
		/// Raw text, checked for presence and decimal format only in AddModeOfTransportCommand.
		/// </summary>
		public string ModeOfTransportDistance
		{
			get
			{
				return modeOfTransportDistance;
			}
			set
			{
				modeOfTransportDistance = value;
				OnPropertyChanged(nameof(ModeOfTransportDistance));
			}
		}

		public string ModeOfTransportFare
		{
			get
			{
				return modeoftransportfare;
			}
			set
			{
				modeoftransportfare = value;
				OnPropertyChanged(nameof(ModeOfTransportFare));
			}
		}

		/// <summary>
		/// Head-quarter amount as text; parsed into HeadQuarterFare on submit.
		/// </summary>
		public string HQFare
		{
			get
			{
				return hqFare;
			}
			set
			{
				hqFare = value;
				OnPropertyChanged(nameof(HQFare));
			}
		}

		public string ExHQFare
		{
			get
			{
				return exhqFare;
			}
			set
			{
				exhqFare = value;
				OnPropertyChanged(nameof(ExHQFare));
			}
		}

		public string OSFare
		{
			get
			{
				return osfare;
			}
			set
			{
				osfare = value;
				OnPropertyChanged(nameof(OSFare));
			}
		}



		public string MISCFare
		{
			get
			{
				return miscfare;
			}
			set
			{
				miscfare = value;
				OnPropertyChanged(nameof(MISCFare));
			}
		}

		public string PhoneFare
		{
			get
			{
				return phonefare;
			}
			set
			{
				phonefare = value;
				OnPropertyChanged(nameof(PhoneFare));
			}
		}

		public string OtherFare
		{
			get
			{
				return otherfare;
			}
			set
			{
				otherfare = value;
				OnPropertyChanged(nameof(OtherFare));
			}
		}

		/// <summary>
		/// Unlike the fare fields, the remark is written into visitExpensesmodel as soon as it is
		/// set instead of at submit.
		/// </summary>
		public string Remark
		{
			get
			{
				return remark;
			}
			set
			{
				remark = value;
				visitExpensesmodel.Remark = value;
				OnPropertyChanged(nameof(Remark));
			}
		}



		/// <summary>
		/// Starts true so a new form can be edited until a loaded status says otherwise.
		/// </summary>
		public bool _isModeOfTransportVisible = true;
		public bool IsModeOfTransportVisible
		{
			get
			{
				return _isModeOfTransportVisible;
			}
			set
			{
				_isModeOfTransportVisible = value;
				OnPropertyChanged(nameof(IsModeOfTransportVisible));
			}
		}



		public bool _isModeOfTransportEnabled = true;
		public bool IsModeOfTransportEnabled
		{
			get
			{
				return _isModeOfTransportEnabled;
			}
			set
			{
				_isModeOfTransportEnabled = value;
				OnPropertyChanged(nameof(IsModeOfTransportEnabled));
			}
		}


		/// <summary>
		/// Submit is refused while this is false; it is cleared for Pending or Approved expenses.
		/// </summary>
		public bool _isExpensesDetailEnabled = true;
		public bool IsExpensesDetailEnabled
		{
			get
			{
				return _isExpensesDetailEnabled;
			}
			set
			{
				_isExpensesDetailEnabled = value;
				OnPropertyChanged(nameof(IsExpensesDetailEnabled));
			}
		}

	}
}
