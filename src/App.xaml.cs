/*
 * Starts the app: it registers the AutoMapper maps once per process, then picks the first page
 * from the stored user profile. With no profile the login page opens. A profile with an empty
 * token also opens the login page. Otherwise a menu shell opens, showing either the dashboard or a
 * notification page. For a profile with a token it also hooks connectivity changes to
 * SyncOfflineData. That method reads each locally stored offline queue and posts the records to
 * APIManager one by one, using the first profile's token. It relies on the maps registered here to
 * turn queued visit edits into API models and back.
 */
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenreVo.Helper;
using ZenreVo.LocalModel;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.OfflineSyncModel;
using ZenreVo.PopUpViews;
using ZenreVo.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenreVo
{
    public partial class App : Application
    {
        /// <summary>
        /// Static, so it outlives a single App instance and a second constructor call in the same
        /// process skips Mapper.Initialize. It is set only after Initialize returns. Because the
        /// mapper setup sits outside the try block, an exception there leaves the flag false and
        /// leaves the constructor.
        /// </summary>
        public static bool ismapperinitialze = false;
        /// <summary>
        /// Keeps the exact delegate that was added to the event, because a newly written lambda is
        /// a different instance and could not be used to unsubscribe the earlier one.
        /// </summary>
        static EventHandler<ConnectivityChangedEventArgs> connectivityChanged;
        /// <summary>
        /// True when the platform starts the app from a notification; together with a non-empty
        /// type id it selects the notification page over the dashboard.
        /// </summary>
        public bool IsNotification;
        public string NotificationTypeId;
        /// <summary>
        /// Handed unchanged to the Notifications page when the app opens from a notification.
        /// </summary>
        public NotificationInfo VisitAlongWithIdAndMsg;
        /// <summary>
        /// The steps run in this order: load XAML, store the notification arguments, register the
        /// maps, then choose MainPage. The maps must exist before any connectivity event can start
        /// a sync that calls Mapper.Map.
        /// </summary>
        public App(bool isNotification, string _notificationTypeId, NotificationInfo _VisitAlongWithIdAndMsg)
        {
            InitializeComponent();
            IsNotification = isNotification;
            NotificationTypeId = _notificationTypeId;
            VisitAlongWithIdAndMsg = _VisitAlongWithIdAndMsg;
            if (!ismapperinitialze)
            {
                // Maps without ForMember copy members whose names match. Each ForMember sets one
                // target member from a named source member.
                Mapper.Initialize(cfg =>
                {
                    // Visit edits and cancellations are stored locally as LocalMyVisitsListModel.
                    // SyncOfflineData maps them to MyVisitsListModel for the API, then maps them
                    // back to read the Id it deletes, so both directions are needed.
                    cfg.CreateMap<MyVisitsListModel, LocalMyVisitsListModel>();
                    cfg.CreateMap<LocalMyVisitsListModel, MyVisitsListModel>();
                    cfg.CreateMap<MyVisitsListModel, EditMyVisitSyncModel>();
                    cfg.CreateMap<VisitScheduleListModel, LocalVisitScheduleListModel>();
                    cfg.CreateMap<MyVisitsListModel, LocalRouteList>();
                    cfg.CreateMap<MyVisitsListModel, LocalSuggetionListModel>();
                    // A schedule row becomes a drop-down entry. For example, ClientName "North
                    // Store" with ClientId 7 gives Text "North Store" and Value 7.
                    cfg.CreateMap<VisitScheduleListModel, DropDownListModel>().ForMember(C => C.Text, map => map.MapFrom(p => p.ClientName)).ForMember(C => C.Value, map => map.MapFrom(p => p.ClientId));
                    cfg.CreateMap<MyVisitsListModel, ClientListModel>();
                    cfg.CreateMap<DropDownListModel, ClientListModel>();
                    cfg.CreateMap<ProductListModel, ClientListModel>();
                    cfg.CreateMap<SellerListModel, ClientListModel>();
                    // A depot shows as its code. DepoCode fills Text and DepotId fills Value, so a
                    // depot with code "D1" and id 3 becomes Text "D1", Value 3.
                    cfg.CreateMap<AreaDepoModel, ClientListModel>().ForMember(C => C.Text, map => map.MapFrom(p => p.DepoCode)).ForMember(C => C.Value, map => map.MapFrom(p => p.DepotId));
                    cfg.CreateMap<AlongWithUserList, ClientListModel>();
                    cfg.CreateMap<BatchListModel, ClientListModel>();
                    cfg.CreateMap<VisitScheduleListModel, LocalVisitScheduleListModel>();
                    cfg.CreateMap<VisitScheduleListModel, DropDownListModel>().ForMember(C => C.Text, map => map.MapFrom(p => p.ClientName)).ForMember(C => C.Value, map => map.MapFrom(p => p.ClientId));
                    cfg.CreateMap<DropDownListModel, AlongWithUserList>();
                    cfg.CreateMap<DropDownListModel, ClientListModel>();
                    cfg.CreateMap<ClientListModel, SellerListModel>();
                    
                    // An order line is shown with Item taken from Name, and ApprovedQuantity
                    // filled from UnallocatedQuantity rather than from a member of the same name.
                    cfg.CreateMap<ProductOrder, ClientOrderDetailsItemListModel>().ForMember(C => C.Item, map => map.MapFrom(p => p.Name)).ForMember(C => C.Quantity, map => map.MapFrom(p => p.Quantity)).ForMember(C => C.ApprovedQuantity, map => map.MapFrom(p => p.UnallocatedQuantity));
                    // TransportModeId takes the Value of the expense's TransportMode, not the
                    // whole TransportMode member.
                    cfg.CreateMap<ExpenseModel, VisitExpensesDetailsViewModel>().ForMember(C => C.TransportModeId, map => map.MapFrom(p => p.TransportMode.Value));
                    // ProductName on the item view model becomes Name on the order; the other
                    // members copy by name.
                    cfg.CreateMap<ItemViewModel, ProductOrder>().ForMember(C => C.Name, map => map.MapFrom(p => p.ProductName));
                });
                // Set after all maps are registered, so the next App in this process keeps the
                // existing configuration.
                ismapperinitialze = true;
            }
            try
            {
                // Only the first stored profile is used. FirstOrDefault yields null when the
                // "userprofile" store is empty, which leads to the login page.
                var userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile").FirstOrDefault();
                if (userdata != null)
                {
                    if (string.IsNullOrEmpty(userdata.Token))
                    {
                        // An empty token means the user must sign in again. The login page is
                        // wrapped in a NavigationPage so its new-user and forgot-password pushes work.
                        MainPage = new NavigationPage(new LoginView());
                    }
                    else
                    {
                        // Both the flag and a non-empty type id are needed. A notification start
                        // with no type id falls through to the dashboard.
                        if (IsNotification && !string.IsNullOrEmpty(_notificationTypeId))
                        {
                            // The menu page sits beside a NavigationPage detail, so pages opened
                            // from the notification screen can push further pages.
                            MainPage = new MasterDetailPage
                            {
                                Master = new MasterPage { Title = "Menu", Icon = "menu.png" },
                                Detail = new NavigationPage(new Notifications(_notificationTypeId, VisitAlongWithIdAndMsg))
                            };
                        }
                        else {
                            // Normal signed-in start: the same menu shell with the dashboard as
                            // the detail page.
                            MainPage = new MasterDetailPage
                            {
                                Master = new MasterPage { Title = "Menu", Icon = "menu.png" },
                                Detail = new NavigationPage(new Dashboard())
                            };
                        }
                        // Sync is wired up only for a signed-in user. It runs on every
                        // connectivity change that reports Internet access. The event is static,
                        // so the handler of an earlier App is removed first.
                        Connectivity.ConnectivityChanged -= connectivityChanged;
                        // SyncOfflineData is async void, so the handler returns at its first await
                        // and the upload continues in the background.
                        connectivityChanged = (o, e) =>
                        {
                            // Only full Internet access starts a sync. Other NetworkAccess values,
                            // such as Local or None, are ignored, and so is a change that stays
                            // offline.
                            if (e.NetworkAccess == NetworkAccess.Internet)
                            {
                                SyncOfflineData();
                            }
                        };
                        Connectivity.ConnectivityChanged += connectivityChanged;
                    }
                }
                else
                {
                    // No stored profile at all means the app has never been signed in, so the
                    // login page opens inside a NavigationPage, as for an empty token.
                    MainPage = new NavigationPage(new LoginView());
                }
            }
            catch (Exception ex)
            {
                // Errors from reading the profile or building pages are only written to the
                // console. If the failure comes before a MainPage assignment, the constructor
                // returns without one.
                System.Console.WriteLine("###############");
                System.Console.WriteLine(ex);
            }
        }

        /// <summary>
        /// This method is async void because the connectivity handler starts it; its own try/catch
        /// handles every error. Records are uploaded one at a time in a fixed order: edits,
        /// cancellations, single cancellations, start trips, check-ins, check-outs, day check-outs,
        /// orders, expenses, leads, collections, return orders, offline-added visits, then the
        /// check-ins and check-outs of visits added online. A local record is deleted only after a
        /// 200 response. Any other response, or a null one, leaves
        /// the record queued for the next reconnect.
        /// </summary>
        private async void SyncOfflineData()
        {
            try
            {
                // The loading popup goes up before any queue is read. Both the normal end and the
                // catch block pop it again.
                await Application.Current.MainPage.Navigation.PushPopupAsync(new OfflineSyncLoadingPopUp());
                // The full profile list is kept so each section can check it is non-empty before
                // reading userdata[0].Token and UserId.
                var userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                // Each queue is read once, up front, under its own storage key. Records deleted
                // during the run stay in these in-memory lists, which is why the last two sections
                // filter rather than re-read.
                var ListOfEditMyVisitSync = LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("EditMyVisitSync");
                var ListOfCancelVisitSync = LocalManager<LocalMyVisitsListModel>.Instance.ReadListOfData("CancelMyVisitSync");
                var ListOfCancelSingleVisitSync = LocalManager<AddVisitModel>.Instance.ReadListOfData("CancelSingleVisitSync");
                var ListOfStartTripSync = LocalManager<ListCheckInModel>.Instance.ReadListOfData("StartTripSync");
                var ListOfCheckInSync = LocalManager<ListCheckInModel>.Instance.ReadListOfData("CheckInDataSync");
                var ListCheckoutSingleVisitSync = LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutVisitViewModelSync");
                var ListOfCheckoutForTheDaySync = LocalManager<CheckOutDayModel>.Instance.ReadListOfData("CheckOutForTheDaySync");
                var ListOfNewOrdersSync = LocalManager<AddOrderViewModel>.Instance.ReadListOfData("NewOrdersSync");
                var ListOfExpensesViewModellist = LocalManager<VisitExpensesViewModel>.Instance.ReadListOfData("ListOfVisitExpenseSync");
                var ListOfLeadListModel = LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync);
                var ListOfCollectionList = LocalManager<AddCollectionModel>.Instance.ReadListOfData("ListOfCollectionList");
                var ListOfReturnOrderSyncList = LocalManager<AddReturnOrderViewModel>.Instance.ReadListOfData("ReturnOrderSyncList");

                var ListOfAddVisitSyncList = LocalManager<AddVisitModel>.Instance.ReadListOfData("AddVisitSync");
                var ListOfCheckInAddVisitSyncList = LocalManager<ListCheckInModel>.Instance.ReadListOfData(Constants.CHECK_IN_ADDVISIT_DATA_SYC);
                var ListOfCheckoutAddVisitSyncList = LocalManager<CheckOutVisitViewModelMain>.Instance.ReadListOfData("CheckOutAddedVisitViewModelSync");

                // Each section runs only when its queue has records and a profile exists. Records
                // are awaited one after another, so the queues are uploaded in the order given.
                if (ListOfEditMyVisitSync != null && ListOfEditMyVisitSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var localitem in ListOfEditMyVisitSync)
                    {
                        // The queued local model is mapped to the API model before upload; the
                        // maps registered in the constructor must already exist.
                        var data = Mapper.Map<LocalMyVisitsListModel, MyVisitsListModel>(localitem);
                        var response = await APIManager.Instance.UpdateMyVisitRoute(userdata[0].Token, data);
                        // A null response, such as a failed request, keeps the record for the next
                        // Internet reconnect.
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                // The API model is mapped back to the local type only to read the
                                // Id key the stored record is deleted by.
                                var visitid_object = Mapper.Map<MyVisitsListModel, LocalMyVisitsListModel>(data);
                                LocalManager<LocalMyVisitsListModel>.Instance.DeleteData(visitid_object.Id, "EditMyVisitSync");
                            }
                        }
                    }

                }

                if (ListOfCancelVisitSync != null && ListOfCancelVisitSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var localitem in ListOfCancelVisitSync)
                    {
                        // Cancellations follow the edit pattern: map to the API model, post, then
                        // map back to find the Id to delete under "CancelMyVisitSync".
                        var data = Mapper.Map<LocalMyVisitsListModel, MyVisitsListModel>(localitem);
                        var response = await APIManager.Instance.CancelMyVisit(userdata[0].Token, data);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                var visitid_object = Mapper.Map<MyVisitsListModel, LocalMyVisitsListModel>(data);
                                LocalManager<LocalMyVisitsListModel>.Instance.DeleteData(visitid_object.Id, "CancelMyVisitSync");
                            }
                        }
                    }
                }

                if (ListOfCancelSingleVisitSync != null && ListOfCancelSingleVisitSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var cancelSingleVisitData in ListOfCancelSingleVisitSync)
                    {
                        // A single cancelled visit is stored as a whole AddVisitModel and sent
                        // through AddOrUpdateMyVisit; it is removed by its bsonId.
                        var response = await APIManager.Instance.AddOrUpdateMyVisit(userdata[0].Token, cancelSingleVisitData);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<AddVisitModel>.Instance.DeleteData(cancelSingleVisitData.bsonId, "CancelSingleVisitSync");
                            }
                        }
                    }
                }

                if (ListOfStartTripSync != null && ListOfStartTripSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var startTripData in ListOfStartTripSync)
                    {
                        // Start-trip records go to the same VisitCheckIn endpoint as ordinary
                        // check-ins, but they are kept and deleted under their own "StartTripSync"
                        // key, and they are sent before the check-ins.
                        var response = await APIManager.Instance.VisitCheckIn(userdata[0].Token, startTripData);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<ListCheckInModel>.Instance.DeleteData(startTripData.bsonId, "StartTripSync");
                            }
                        }
                    }
                }
                if (ListOfCheckInSync != null && ListOfCheckInSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var checkInData in ListOfCheckInSync)
                    {
                        // Check-ins are sent after start trips and before check-outs, so the
                        // server receives them in that order.
                        var response = await APIManager.Instance.VisitCheckIn(userdata[0].Token, checkInData);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<ListCheckInModel>.Instance.DeleteData(checkInData.bsonId, "CheckInDataSync");
                            }
                        }
                    }
                }
                if (ListCheckoutSingleVisitSync != null && ListCheckoutSingleVisitSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var checkOutSingleVisistData in ListCheckoutSingleVisitSync)
                    {
                        var check = await APIManager.Instance.CheckOutVisit(userdata[0].Token, checkOutSingleVisistData);
                        // Unlike most sections, a check-out that fails or gets no response shows
                        // an alert, and the loop waits for it to be dismissed before the next
                        // record. The record stays queued.
                        if (check != null && check.StatusCode == (int)StatusCode.Success)
                        {
                            LocalManager<CheckOutVisitViewModelMain>.Instance.DeleteData(checkOutSingleVisistData.BsonId, "CheckOutVisitViewModelSync");
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Error to Sync", "Something went wrong", "OK");
                        }
                    }
                }
                if (ListOfCheckoutForTheDaySync != null && ListOfCheckoutForTheDaySync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var checkOutForTheDayData in ListOfCheckoutForTheDaySync)
                    {
                        // Day check-outs run after the single-visit check-outs, and each record is
                        // deleted by its basonId.
                        var check = await APIManager.Instance.CheckOutForTheDay(userdata[0].Token, checkOutForTheDayData);
                        if (check != null)
                        {
                            if (check.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<CheckOutDayModel>.Instance.DeleteData(checkOutForTheDayData.basonId, "CheckOutForTheDaySync");
                            }
                        }
                    }
                }
                if (ListOfNewOrdersSync != null && ListOfNewOrdersSync.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var data in ListOfNewOrdersSync)
                    {
                        // New orders are posted one per record and deleted by bsonId on a 200.
                        var response = await APIManager.Instance.AddNewOrder(userdata[0].Token, data);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<AddOrderViewModel>.Instance.DeleteData(data.bsonId, "NewOrdersSync");
                            }
                        }
                    }
                }
                // There is no Count check here; an empty list just loops zero times.
                if (ListOfExpensesViewModellist != null && userdata != null && userdata.Count != 0)
                {
                    foreach (var expensesViewModellist in ListOfExpensesViewModellist)
                    {
                        var response = await APIManager.Instance.AddVisitExpensesAPI(userdata[0].Token, expensesViewModellist);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<VisitExpensesViewModel>.Instance.DeleteData(expensesViewModellist.bsonId, "ListOfVisitExpenseSync");
                            }
                        }
                    }
                }
                if (ListOfLeadListModel != null && ListOfLeadListModel.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var leadListModel in ListOfLeadListModel)
                    {
                        var response = await APIManager.Instance.AddLead(userdata[0].Token, leadListModel);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                LocalManager<LeadListModel>.Instance.DeleteData(leadListModel.bsonId, Constants.NEW_LEADS_Sync);
                            }
                        }
                    }
                }
                if (ListOfCollectionList != null && ListOfCollectionList.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var data in ListOfCollectionList)
                    {
                        // The collection API takes a list, so each stored collection is wrapped
                        // alone in a CollectionListModel and sent with the user's UserId.
                        var list = new CollectionListModel()
                        {
                            CollectionList = new List<AddCollectionModel>() { data }
                        };
                        var response = await APIManager.Instance.AddCollectionAPI(userdata[0].Token, list, userdata[0].UserId);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                // Stored collections are deleted by the client id's value, not by
                                // a bsonId.
                                LocalManager<AddCollectionModel>.Instance.DeleteData(data.ClientId.Value, "ListOfCollectionList");
                            }
                        }
                    }
                }
                // Return orders queued offline by the new return page ("ReturnOrderSyncList") are
                // sent in the same pattern, each removed on a 200.
                if (ListOfReturnOrderSyncList != null && ListOfReturnOrderSyncList.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    foreach (var returnOrder in ListOfReturnOrderSyncList)
                    {
                        var response = await APIManager.Instance.AddReturnOrder(userdata[0].Token, returnOrder);
                        if (response != null)
                        {
                            if (response.StatusCode == (int)StatusCode.Success)
                            {
                                // Return orders are deleted by ReturnOrderId.
                                LocalManager<AddReturnOrderViewModel>.Instance.DeleteData(returnOrder.ReturnOrderId, "ReturnOrderSyncList");
                            }
                        }
                    }
                }
                if (ListOfAddVisitSyncList != null && ListOfAddVisitSyncList.Count != 0 && userdata != null && userdata.Count != 0)
                {
                    // For each visit added offline, one OfflineVisitDetailsModel is built from the
                    // visit, its queued check-in and its queued check-out, and it is sent in a
                    // single call.
                    foreach (var addVisitItem in ListOfAddVisitSyncList)
                    {
                        ListCheckInModel checkInData = new ListCheckInModel();
                        CheckOutVisitViewModelMain checkOutSingleVisistData = new CheckOutVisitViewModelMain();
                        OfflineVisitDetailsModel addVisitData = new OfflineVisitDetailsModel();
                        addVisitData.RouteId = addVisitItem.RouteId;
                        addVisitData.CancelReasonId = addVisitItem.CancelReasonId;
                        addVisitData.ClientId = addVisitItem.ClientId;
                        addVisitData.ClientName = addVisitItem.ClientName;
                        addVisitData.IsTechnicalVisit = addVisitItem.IsTechnicalVisit;
                        // Check-out time, follow-up date and date start as null; they are set only
                        // when a matching check-in, and then a matching check-out, is found.
                        addVisitData.CheckOutTime = null;
                        addVisitData.FollowUpDate = null;
                        addVisitData.Date = null;

                        if (ListOfCheckInAddVisitSyncList != null && ListOfCheckInAddVisitSyncList.Count != 0)
                        {
                            // Each stored check-in record holds one check-in; the record whose
                            // check-in Id equals the visit's VisitId is the match, and its bsonId
                            // is the one deleted after the upload.
                            var checkInRecord = ListOfCheckInAddVisitSyncList.FirstOrDefault(l => l.ListOfCheckInModel.Any(s => s.Id == addVisitItem.VisitId));
                            // The First call cannot miss, because the record was chosen by the
                            // same test. When no record matched, the null-conditional gives null
                            // and the visit is sent with visit fields only.
                            var _checkInModel = checkInRecord?.ListOfCheckInModel.First(s => s.Id == addVisitItem.VisitId);
                            if (_checkInModel != null)
                            {
                                // For example, visit 12 matched in record bsonId 5 sets
                                // checkInData.bsonId to 5. Only the matching check-in is copied,
                                // and its date, co-workers, location and timing flags move onto
                                // the visit.
                                checkInData.bsonId = checkInRecord.bsonId;
                                checkInData.ListOfCheckInModel = new List<CheckInModel>();
                                checkInData.ListOfCheckInModel.Add(_checkInModel);
                                addVisitData.Date = _checkInModel.Date;
                                addVisitData.AlongWithUserList = _checkInModel.AlongWithUserList;
                                addVisitData.Lat = _checkInModel.Lat;
                                addVisitData.Lng = _checkInModel.Lng;
                                addVisitData.IsCheckInOnTime = _checkInModel.IsCheckInOnTime;
                                addVisitData.IsSynchOnTime = _checkInModel.IsSynchOnTime;
                                if (ListOfCheckoutAddVisitSyncList != null && ListOfCheckoutAddVisitSyncList.Count != 0)
                                {
                                    // A check-out matches when its VisitId equals the matched
                                    // check-in's Id; every stored check-out record is searched.
                                    // The match is added to the list even when it is null.
                                    var checkOutRecord = ListOfCheckoutAddVisitSyncList.FirstOrDefault(l => l.checkOutVisitDetail.Any(s => s.VisitId == _checkInModel.Id));
                                    // As with check-ins, First cannot fail once a record is
                                    // chosen; with no record, the value is null.
                                    var _checkOutVisitModel = checkOutRecord?.checkOutVisitDetail.First(s => s.VisitId == _checkInModel.Id);
                                    checkOutSingleVisistData.checkOutVisitDetail = new List<CheckOutVisitViewModel>();
                                    checkOutSingleVisistData.checkOutVisitDetail.Add(_checkOutVisitModel);
                                    if (_checkOutVisitModel != null)
                                    {
                                        // The record's BsonId is kept for the delete below. The
                                        // stock, order, discussion, sample, gift, MOM and photo
                                        // data all come from this check-out.
                                        checkOutSingleVisistData.BsonId = checkOutRecord.BsonId;
                                        addVisitData.IsCheckOutOnTime = _checkOutVisitModel.IsCheckOutOnTime;
                                        addVisitData.IsCheckOutSynchOnTime = _checkOutVisitModel.IsCheckOutSynchOnTime;
                                        addVisitData.StockDetailsList = _checkOutVisitModel.StockDetailsList;
                                        addVisitData.OrderItemsList = _checkOutVisitModel.OrderItemsList;
                                        addVisitData.OrderDetailsList = _checkOutVisitModel.OrderDetailsList;
                                        addVisitData.DiscussedItemList = _checkOutVisitModel.DiscussedItemList;
                                        addVisitData.SampleProductList = _checkOutVisitModel.SampleProductList;
                                        addVisitData.GiftsList = _checkOutVisitModel.GiftsList;
                                        addVisitData.MOM = _checkOutVisitModel.MOM;
                                        addVisitData.UploadPhotos = _checkOutVisitModel.UploadPhotos;
                                        addVisitData.FollowUpDate = _checkOutVisitModel.FollowUpDate;
                                        // The visit's check-out time is the check-out's Date.
                                        addVisitData.CheckOutTime = _checkOutVisitModel.Date;
                                    }
                                }
                            }
                        }
                        // Creator and modifier are both set to the signed-in user's UserId.
                        addVisitData.CreatedBy = userdata[0].UserId;
                        addVisitData.ModifiedBy = userdata[0].UserId;
                        var offLineVisit = await APIManager.Instance.AddOffLineVisitDetailsApi(userdata[0].Token, addVisitData);
                        if (offLineVisit != null)
                        {
                            if (offLineVisit.StatusCode == (int)StatusCode.Success)
                            {
                                // On success the visit and the check-in and check-out records used
                                // for it are all removed together. On failure all three stay for
                                // the next run.
                                LocalManager<AddVisitModel>.Instance.DeleteData(addVisitItem.bsonId, "AddVisitSync");
                                // When a check-in was matched, its record's bsonId is deleted;
                                // otherwise 0 is passed as the id.
                                LocalManager<ListCheckInModel>.Instance.DeleteData(checkInData.ListOfCheckInModel != null && checkInData.ListOfCheckInModel[0] != null ? checkInData.bsonId : 0, Constants.CHECK_IN_ADDVISIT_DATA_SYC);
                                // The check-out list holds a null when nothing matched, so in that
                                // case 0 is passed instead of a BsonId.
                                LocalManager<CheckOutVisitViewModelMain>.Instance.DeleteData(checkOutSingleVisistData.checkOutVisitDetail != null && checkOutSingleVisistData.checkOutVisitDetail[0] != null ? checkOutSingleVisistData.BsonId : 0, "CheckOutAddedVisitViewModelSync");
                            }
                        }
                    }
                }
                // Added visits the server already knows (added online) have no "AddVisitSync"
                // record: their queued check-ins, then check-outs, are sent as the others are.
                var visitsAddedOffline = (ListOfAddVisitSyncList ?? new List<AddVisitModel>()).Select(v => v.VisitId).ToList();
                if (ListOfCheckInAddVisitSyncList != null && userdata != null && userdata.Count != 0)
                {
                    // A record is skipped when any of its check-ins belongs to a queued offline
                    // visit. For example, with visits 12 and 15 queued, a record for visit 20 is
                    // sent here and one for 12 is not.
                    foreach (var checkInData in ListOfCheckInAddVisitSyncList.Where(l => !l.ListOfCheckInModel.Any(s => visitsAddedOffline.Contains(s.Id))))
                    {
                        var response = await APIManager.Instance.VisitCheckIn(userdata[0].Token, checkInData);
                        if (response != null && response.StatusCode == (int)StatusCode.Success)
                        {
                            LocalManager<ListCheckInModel>.Instance.DeleteData(checkInData.bsonId, Constants.CHECK_IN_ADDVISIT_DATA_SYC);
                        }
                    }
                }
                if (ListOfCheckoutAddVisitSyncList != null && userdata != null && userdata.Count != 0)
                {
                    // Check-outs use the same filter on VisitId, after the check-ins, so a visit's
                    // check-in reaches the server before its check-out.
                    foreach (var checkOutData in ListOfCheckoutAddVisitSyncList.Where(l => !l.checkOutVisitDetail.Any(s => visitsAddedOffline.Contains(s.VisitId))))
                    {
                        var check = await APIManager.Instance.CheckOutVisit(userdata[0].Token, checkOutData);
                        if (check != null && check.StatusCode == (int)StatusCode.Success)
                        {
                            LocalManager<CheckOutVisitViewModelMain>.Instance.DeleteData(checkOutData.BsonId, "CheckOutAddedVisitViewModelSync");
                        }
                        else
                        {
                            // A failed check-out here also shows an alert and stays queued, as in
                            // the earlier check-out section.
                            await Application.Current.MainPage.DisplayAlert("Error to Sync", "Something went wrong", "OK");
                        }
                    }
                }

                // The pop happens only when the popup stack is non-empty. PopAllPopupAsync removes
                // every open popup, not just the loading one.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
            }
            catch (Exception ex)
            {
                // This runs when any step throws, so the loading popup is not left open. Records
                // already deleted stay deleted, and the rest wait for the next reconnect.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                System.Console.WriteLine("Error at Lead List api" + ex);
            }
        }

        /// <summary>
        /// Nothing syncs at start-up; uploads begin only from a connectivity change wired in the
        /// constructor.
        /// </summary>
        protected override void OnStart()
        {
        }

        protected override void OnSleep()
        {
        }

        /// <summary>
        /// Resuming does not start a sync by itself; only a connectivity change reporting Internet
        /// access does.
        /// </summary>
        protected override void OnResume()
        {
        }
    }
}
