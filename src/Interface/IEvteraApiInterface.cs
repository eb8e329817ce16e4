/*
 * Declares the REST endpoints the app calls as a Refit interface, and Refit generates the
 * implementation at run time. Each method maps one HTTP verb and relative path onto a base address
 * supplied when the client is created. Nearly every call takes the Authorization header value as
 * its first argument, so callers must pass it on each request; the login, registration, OTP and
 * PIN-reset calls send no header. Arguments marked Body become the request content, other
 * arguments fill the route's query placeholders or are added as query parameters, and each reply
 * is read into ApiResponseModel over the listed type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Refit;
using ZenreVo.Models;

#pragma warning disable IDE1006 // Naming Styles



namespace ZenreVo.Interface
{
    internal interface IEvteraApiInterface
    {
        /// <summary>
        /// Sends no Authorization header. The same UserModel type carries the posted body and the
        /// returned user.
        /// </summary>
        [Post("/Userapi/login")]
        Task<ApiResponseModel<UserModel>> LoginApi([Body] UserModel user);

        /// <summary>
        /// Each AliasAs name must match its placeholder in the route exactly. For example, month 3
        /// and userId 17 produce &amp;month=3&amp;userId=17 after the Year key.
        /// </summary>
        [Get("/visit/GetMyVisits?Year={Year}&month={month}&userId={userId}")]
        Task<ApiResponseModel<List<MyVisitsListModel>>> GetMyVisitRouteListApi([Header("Authorization")] string token, [AliasAs("Year")] int Year, [AliasAs("month")] int month, [AliasAs("userId")] int userId);

        /// <summary>
        /// userid is not in the route template, so Refit appends it as a query parameter named
        /// userid after the trailing slash, giving /UserApi/GetUserProfile/?userid=5 for 5.
        /// </summary>
        [Get("/UserApi/GetUserProfile/")]
        Task<ApiResponseModel<MyProfileModel>> GetUserProfileApi([Header("Authorization")] string token, int userid);

        /// <summary>
        /// As in GetUserProfileApi, userid goes out as a query parameter. The reply uses the same
        /// MyVisitsListModel element type as GetMyVisitRouteListApi.
        /// </summary>
        [Get("/Visit/GetRouteListByUserId/")]
        Task<ApiResponseModel<List<MyVisitsListModel>>> GetRouteListByUserIdApi([Header("Authorization")] string token, int userid);

        /// <summary>
        /// Takes only the token, and the reasons come back as generic drop-down items.
        /// </summary>
        [Get("/Visit/GetCancellationReasons/")]
        Task<ApiResponseModel<List<DropDownListModel>>> GetCancellationReasonsApi([Header("Authorization")] string token);

        /// <summary>
        /// Posts a whole MyVisitsListModel as the body and reads back a list of the same type.
        /// </summary>
        [Post("/Visit/UpdateMyVisitRoute")]
        Task<ApiResponseModel<List<MyVisitsListModel>>> UpdateMyVisitRouteApi([Header("Authorization")] string token, [Body] MyVisitsListModel model);

        /// <summary>
        /// Same request and reply shape as UpdateMyVisitRouteApi on a different path, so the
        /// model's cancellation fields travel in the body.
        /// </summary>
        [Post("/Visit/CancelMyVisit")]
        Task<ApiResponseModel<List<MyVisitsListModel>>> CancelMyVisitApi([Header("Authorization")] string token, [Body] MyVisitsListModel model);


        /// <summary>
        /// routeId is nullable and not in the path, so Refit sends it as a query parameter named
        /// routeId.
        /// </summary>
        [Get("/Visit/GetVisitsByRouteId")]
        Task<ApiResponseModel<VisitScheduleListModel>> GetVisitsByRouteIdApi([Header("Authorization")] string token, long? routeId);

        /// <summary>
        /// Takes the same routeId query parameter as GetVisitsByRouteIdApi, but returns drop-down
        /// items instead of a schedule.
        /// </summary>
        [Get("/Visit/GetClientsByRouteId")]
        Task<ApiResponseModel<List<DropDownListModel>>> GetClientsByRouteIdApi([Header("Authorization")] string token,  long? routeId);

        /// <summary>
        /// The reply is a list of AddVisitModel, the same type as the posted body.
        /// </summary>
        [Post("/Visit/AddOrUpdateVisit")]
        Task<ApiResponseModel<List<AddVisitModel>>> AddOrUpdateMyVisitApi([Header("Authorization")] string token, [Body] AddVisitModel _addVisitModel);

        /// <summary>
        /// Shares its path with the POST VisitCheckIn below. This GET form sends isStartTrip and
        /// userId as query parameters and has no body.
        /// </summary>
        [Get("/Visit/VisitCheckIn")]
        Task<ApiResponseModel<CheckInModel>> VisitCheckInGet([Header("Authorization")] string token, bool isStartTrip, long userId);

        /// <summary>
        /// Posts a ListCheckInModel and reads back a CheckInModel, the same reply type as the GET
        /// form.
        /// </summary>
        [Post("/Visit/VisitCheckIn")]

        Task<ApiResponseModel<CheckInModel>> VisitCheckIn([Header("Authorization")] string token,[Body] ListCheckInModel checkInData);



        /// <summary>
        /// userId is not in the path, so it is appended as a query parameter.
        /// </summary>
        [Get("/VisitDetails/GetProducts")]
        Task<ApiResponseModel<ProductsModel>> GetProductsList([Header("Authorization")] string token, long userId);

        /// <summary>
        /// The parameter name VisitId is used unchanged as the query key, capital V included.
        /// </summary>
        [Get("/VisitDetails/GetVisitDetails")]
        Task<ApiResponseModel<CheckOutVisitViewModel>> GetVisitDetails([Header("Authorization")] string token, long VisitId);

        /// <summary>
        /// The reply wraps a plain long rather than a model.
        /// </summary>
        [Post("/Visit/CheckOutForTheDay")]
        Task<ApiResponseModel<long>> CheckOutForTheDayApi([Header("Authorization")] string token, [Body] CheckOutDayModel _checkOutDayModel);

        /// <summary>
        /// Sends and receives the same CheckOutVisitViewModelMain type.
        /// </summary>
        [Post("/Visit/CheckOutVisit")]
        Task<ApiResponseModel<CheckOutVisitViewModelMain>> CheckOutVisitApi([Header("Authorization")] string token, [Body] CheckOutVisitViewModelMain detailsViewModel);


        /// <summary>
        /// Returns AlongWithUserList items, the generic list type that many of the lookup calls
        /// below also use.
        /// </summary>
        [Get("/VisitExpenses/GetMOT")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetMOT([Header("Authorization")] string token);

        /// <summary>
        /// Posts and reads back the same VisitExpensesViewModel type.
        /// </summary>
        [Post("/VisitExpenses/AddVisitExpenses")]
        Task<ApiResponseModel<VisitExpensesViewModel>> AddVisitExpenses([Header("Authorization")] string token, [Body] VisitExpensesViewModel detailsViewModel);

        /// <summary>
        /// userId is an int here, while most other calls take a long, so a caller holding a long id
        /// must narrow it.
        /// </summary>
        [Get("/VisitExpenses/GetExpensesList?userId={userId}")]
        Task<ApiResponseModel<List<ExpensesPageModel>>> GetExpensesListAPI([Header("Authorization")] string token, [AliasAs("userId")] int userId);


        /// <summary>
        /// Takes userId as a long, whereas GetTargetsByUserId below takes it as an int.
        /// </summary>
        [Get("/Targets/GetTargetTitleByUserId?userId={userId}")]
        Task<ApiResponseModel<List<TargetModel>>> GetTargetTitleByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// Both ids are int, and the two aliases must match the route placeholders.
        /// </summary>
        [Get("/Targets/GetTargetsByUserId?userId={userId}&targetId={targetId}")]
        Task<ApiResponseModel<List<TargetListModel>>> GetTargetsByUserId([Header("Authorization")] string token, [AliasAs("userId")] int userId, [AliasAs("targetId")] int targetId);

        /// <summary>
        /// Uses POST as a query, with the filter in the ClientRequestModel body instead of the
        /// query string.
        /// </summary>
        [Post("/Collection/GetCollectionsByUserId")]
        Task<ApiResponseModel<List<CollectionModel>>> GetCollectionsByUserId([Header("Authorization")] string token, [Body] ClientRequestModel clientRequestModel);

        /// <summary>
        /// Sends a body and a userId query key in the same request.
        /// </summary>
        [Post("/Collection/AddCollection?userId={userId}")]
        Task<ApiResponseModel<AddCollectionModel>> AddCollection([Header("Authorization")] string token, [Body] CollectionListModel checkInData, [AliasAs("userId")] long userId);

        [Get("/Collection/GetModeOfPayment")]
        Task<ApiResponseModel<List<ModeOfPaymentModel>>> GetModeOfPayment([Header("Authorization")] string token);

        [Get("/Client/GetDirectClientByUserId?userId={userId}")]
        Task<ApiResponseModel<List<ClientListModel>>> GetDirectClientByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);


        /// <summary>
        /// The filter goes in a LeadRequestModel body. The reply uses the LeadsModel element type
        /// that AddLead also returns.
        /// </summary>
        [Post("/Lead/GetLeadListByUserId")]
        Task<ApiResponseModel<List<LeadsModel>>> GetLeadListByUserId([Header("Authorization")] string token, [Body] LeadRequestModel clientRequestModel);

        /// <summary>
        /// Reuses the ClientRequestModel body type that GetCollectionsByUserId takes.
        /// </summary>
        [Post("/Client/GetAllClientsByUserId")]
        Task<ApiResponseModel<List<ClientsListModel>>> GetAllClientsByUserId([Header("Authorization")] string token, [Body] ClientRequestModel clientRequestModel);
        /// <summary>
        /// Uses the same endpoint as GetClientTypeListApi further down, but reads the reply into
        /// DropDownListModel items instead of ClientListModel.
        /// </summary>
        [Get("/Client/GetClientTypeList")]
        Task<ApiResponseModel<List<DropDownListModel>>> GetClientTypeList([Header("Authorization")] string token);
        /// <summary>
        /// Uses the same endpoint as GetClientSubTypeList further down, which reads the reply into
        /// AlongWithUserList items instead.
        /// </summary>
        [Get("/Client/GetClientSubTypeList")]
        Task<ApiResponseModel<List<DropDownListModel>>> GetClientSubTypes([Header("Authorization")] string token);

        //------OrdersModule-----------
        [Get("/Client/GetOrdersByClientIdAndUserId?clientId={clientId}&UserId={UserId}&statusId={statusId}")]
        Task<ApiResponseModel<ClientActiveOrdersModel>> GetOrdersByClientId([Header("Authorization")] string token, [AliasAs("clientId")] long clientId, [AliasAs("UserId")] long UserId, [AliasAs("statusId")] long dispatchedAndDelivered);

        /// <summary>
        /// clientId is the only query key.
        /// </summary>
        [Get("/Client/GetPendingPaymentByClientId?clientId={clientId}")]
        Task<ApiResponseModel<List<ClientPendingPaymentModel>>> GetPendingPaymentByClientId([Header("Authorization")] string token, [AliasAs("clientId")] long clientId);
        /// <summary>
        /// The IsDivisionOrder flag is sent in the query next to orderId.
        /// </summary>
        [Get("/Order/GetOrderDetailsByOrderId?orderId={orderId}&IsDivisionOrder={IsDivisionOrder}")]
        Task<ApiResponseModel<List<ClientOrderDetailsItemListModel>>> GetOrderDetailsByOrderId([Header("Authorization")] string token, [AliasAs("orderId")] long orderId, [AliasAs("IsDivisionOrder")] bool IsDivisionOrder);

        /// <summary>
        /// Posts an AddOrderViewModel and reads back a list of the same type.
        /// </summary>
        [Post("/Order/AddNewOrder")]
        Task<ApiResponseModel<List<AddOrderViewModel>>> AddNewOrder([Header("Authorization")] string token, [Body] AddOrderViewModel addOrderModel);
        /// <summary>
        /// Paging and keyword travel in the OrderRequestModel body rather than the query string.
        /// </summary>
        [Post("/Order/GetOrderListByUserIdAndStatusId")]
        Task<ApiResponseModel<List<OrderModel>>> GetOrderListByUserIdAndStatusId([Header("Authorization")] string token, [Body] OrderRequestModel checkInData);

        /// <summary>
        /// Posts a LeadListModel but reads back LeadsModel items.
        /// </summary>
        [Post("/Lead/AddLead")]
        Task<ApiResponseModel<List<LeadsModel>>> AddLead([Header("Authorization")] string token, [Body] LeadListModel leadsModeleadsModel);

        /// <summary>
        /// Same path as GetClientTypeList above, with a different element type for the reply.
        /// </summary>
        [Get("/Client/GetClientTypeList")]
        Task<ApiResponseModel<List<ClientListModel>>> GetClientTypeListApi([Header("Authorization")] string token);

        /// <summary>
        /// Same path as GetClientSubTypes above, with a different element type for the reply.
        /// </summary>
        [Get("/Client/GetClientSubTypeList")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetClientSubTypeList([Header("Authorization")] string token);

        /// <summary>
        /// Takes only the token and returns AlongWithUserList items.
        /// </summary>
        [Get("/Status/GetStatusList")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetStatusList([Header("Authorization")] string token);

        /// <summary>
        /// Reads specializations into ClientListModel items.
        /// </summary>
        [Get("/Lead/GetSpecializationList")]
        Task<ApiResponseModel<List<ClientListModel>>> GetSpecializationList([Header("Authorization")] string token);

        /// <summary>
        /// Takes only the token; no user id is sent.
        /// </summary>
        [Get("/Client/GetDistributorClientList")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetDistributorClientList([Header("Authorization")] string token);


        /// <summary>
        /// Returns the same ClientListModel element type as GetDirectClientByUserId, from a
        /// different path.
        /// </summary>
        [Get("/Client/GetClientByUserId?userId={userId}")]
        Task<ApiResponseModel<List<ClientListModel>>> GetClientByUserIdForOrders([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/Client/GetSellerList?userId={userId}")]
        Task<ApiResponseModel<List<SellerListModel>>> GetSellerList([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// Both invoiceId and the isDivision flag go in the query.
        /// </summary>
        [Get("/Product/GetProductListByInvoiceId?invoiceId={invoiceId}&isDivision={isDivision}")]
        Task<ApiResponseModel<List<ProductListModel>>> GetProductListByInvoiceId([Header("Authorization")] string token, [AliasAs("invoiceId")] long invoiceId, [AliasAs("isDivision")] bool isDivision);

        /// <summary>
        /// This call and the next two are keyed by depot. This one lists depots for a user, the
        /// next takes a depoId, and the third adds a productId.
        /// </summary>
        [Get("/Stock/GetDepoListByUserId?userId={userId}")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetDepoListByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// depoId is the only query key.
        /// </summary>
        [Get("/Product/GetProductListByDepoId?depoId={depoId}")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetProductListByDepoId([Header("Authorization")] string token, [AliasAs("depoId")] long depoId);
        /// <summary>
        /// Takes the same depoId key as GetProductListByDepoId, plus productId.
        /// </summary>
        [Get("/Product/GetDepoProductStockByProductIdAndDepoId?productId={productId}&depoId={depoId}")]
        Task<ApiResponseModel<List<StockModel>>> GetDepoProductStockByProductIdAndDepoId([Header("Authorization")] string token, [AliasAs("productId")] long productId, [AliasAs("depoId")] long depoId);

        /// <summary>
        /// This call and the next two are keyed by client, in the same pattern as the depot calls
        /// above.
        /// </summary>
        [Get("/Client/GetChainClientListByUserId?userId={userId}")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetChainClientListByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// clientId is the only query key.
        /// </summary>
        [Get("/Product/GetProductListByClientId?clientId={clientId}")]
        Task<ApiResponseModel<List<AlongWithUserList>>> GetProductListByClientId([Header("Authorization")] string token, [AliasAs("clientId")] long clientId);
                
        /// <summary>
        /// Takes the same clientId key as GetProductListByClientId, plus productId.
        /// </summary>
        [Get("/Product/GetClientProductStockByProductIdAndClientId?productId={productId}&clientId={clientId}")]
        Task<ApiResponseModel<List<StockModel>>> GetClientProductStockByProductIdAndClientId([Header("Authorization")] string token, [AliasAs("productId")] long productId, [AliasAs("clientId")] long clientId);
        //-----ReturnOrders

        [Get("/ReturnOrder/GetReturnOrdersByStatusIdAndUserId?statusId={statusId}&userId={userId}")]
        Task<ApiResponseModel<List<ReturnOrderListViewModel>>> GetReturnOrdersByStatusIdAndUserId([Header("Authorization")] string token, [AliasAs("statusId")] long statusId, [AliasAs("userId")] long userId);

        /// <summary>
        /// The key IsDivisionReuest must match the route placeholder and the server's query key
        /// character for character.
        /// </summary>
        [Get("/ReturnOrder/GetReturnOrderDetailsByReturnOrderId?returnOrderId={returnOrderId}&IsDivisionReuest={IsDivisionReuest}")]
        Task<ApiResponseModel<List<ReturnOrderItemsDetails>>> GetReturnOrderDetailsByReturnOrderId([Header("Authorization")] string token, [AliasAs("returnOrderId")] long returnOrderId, [AliasAs("IsDivisionReuest")] bool IsDivisionReuest);

        /// <summary>
        /// The alias isWellalor is sent as written and must match the server's query key.
        /// </summary>
        [Get("/Invoice/GetInvoiceListByClientIdAndSellerId?clientId={clientId}&sellerId={sellerId}&isWellalor={isWellalor}")]
        Task<ApiResponseModel<List<ClientListModel>>> GetInvoiceListByClientIdAndSellerId([Header("Authorization")] string token, [AliasAs("clientId")] long clientId, [AliasAs("sellerId")] long sellerId, [AliasAs("isWellalor")] bool isWellalor);

        /// <summary>
        /// All three values, including the isDivision flag, go in the query.
        /// </summary>
        [Get("/Product/GetProductBatchesByProductIdAndInvoiceId?productId={productId}&invoiceId={invoiceId}&isDivision={isDivision}")]
        Task<ApiResponseModel<List<BatchListModel>>> GetBatchesByProductIdAndInvoiceId([Header("Authorization")] string token, [AliasAs("productId")] long productId, [AliasAs("invoiceId")] long invoiceId, [AliasAs("isDivision")] bool isDivision);

        /// <summary>
        /// Reads return reasons into ClientListModel items.
        /// </summary>
        [Get("/ReturnOrder/GetReturnReasonList")]
        Task<ApiResponseModel<List<ClientListModel>>> GetReturnReasonList([Header("Authorization")] string token);

        /// <summary>
        /// Posts and reads back the same AddReturnOrderViewModel type.
        /// </summary>
        [Post("/ReturnOrder/AddReturnOrder")]
        Task<ApiResponseModel<List<AddReturnOrderViewModel>>> AddReturnOrder([Header("Authorization")] string token, [Body] AddReturnOrderViewModel returnModel);

        /// <summary>
        /// Returns a client's invoices as drop-down items.
        /// </summary>
        [Get("/Collection/GetInvoicesListByClientId?clientId={clientId}")]
        Task<ApiResponseModel<List<DropDownListModel>>> GetInvoicesListByClientId([Header("Authorization")] string token, [AliasAs("clientId")] long clientId);
        /// <summary>
        /// The reply wraps a single decimal rather than a list.
        /// </summary>
        [Get("/Stock/GetSellerProductStock?sellerId={sellerId}&productId={productId}")]
        Task<ApiResponseModel<decimal>> GetSellerProductStock([Header("Authorization")] string token, [AliasAs("sellerId")] long sellerId, [AliasAs("productId")] long productId);
        /// <summary>
        /// depotId is a nullable long placed in the route, and its key is spelled depotId, unlike
        /// the depoId key used by the depot product calls.
        /// </summary>
        [Get("/Stock/GetDepoStock?depotId={depotId}&productId={productId}")]
        Task<ApiResponseModel<decimal>> GetDepoStock([Header("Authorization")] string token, [AliasAs("depotId")] long? depotId, [AliasAs("productId")]long productId);
        /// <summary>
        /// productId and userId are both query keys.
        /// </summary>
        [Get("/VisitDetails/GetBatchListByIssuedProductIdAndUserId?productId={productId}&userId={userId}")]
        Task<ApiResponseModel<List<BatchListModel>>> GetBatchListByIssuedProductIdAndUserId([Header("Authorization")] string token, [AliasAs("productId")] long productId, [AliasAs("userId")] long userId);
        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/DashBoard/GetDashBoardDetailsByUserId?userId={userId}")]
        Task<ApiResponseModel<DashboardDetailsModel>> GetDashBoardDetailsByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);
        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/Notification/GetNotification?userId={userId}")]
        Task<ApiResponseModel<List<NotificationModel>>> GetNotifications([Header("Authorization")] string token, [AliasAs("userId")] long userId);

        /// <summary>
        /// A POST with no body, so both ids travel only in the query string.
        /// </summary>
        [Post("/Notification/ReadNotification?notificationId={notificationId}&userId={userId}")]

        Task<ApiResponseModel<long>> ReadNotification([Header("Authorization")] string token, [AliasAs("notificationId")] long notificationId, [AliasAs("userId")] long userId);

        /// <summary>
        /// A POST with no body. The token is still sent, and the user id goes in the query.
        /// </summary>
        [Post("/UserApi/Logout?userId={userId}")]
        Task<ApiResponseModel<long>> Logout([Header("Authorization")] string token, [AliasAs("userId")] long userId);
        /// <summary>
        /// The key ExpensesId keeps its capital E to match the route placeholder.
        /// </summary>
        [Get("/VisitExpenses/GetExpensesByRouteId?routeId={routeId}&ExpensesId={ExpensesId}")]
        Task<ApiResponseModel<VisitExpensesHeaderViewModel>> GetExpensesByRouteId([Header("Authorization")] string token, [AliasAs("routeId")] long routeId, [AliasAs("ExpensesId")] long ExpensesId);
        /// <summary>
        /// batchNo is a string, so Refit escapes it into the query.
        /// </summary>
        [Get("/Product/GetBatchListByProductIdAndSellerId?productId={productId}&sellerId={sellerId}&batchNo={batchNo}")]
        Task<ApiResponseModel<List<BatchListModel>>> GetBatchListByProductIdAndSellerId([Header("Authorization")] string token, [AliasAs("productId")] long productId, [AliasAs("sellerId")] long sellerId, [AliasAs("batchNo")] string batchNo);
        /// <summary>
        /// The reply wraps a plain long.
        /// </summary>
        [Post("/Visit/VisitAlongWithConfirmation")]
        Task<ApiResponseModel<long>> VisitAlongWithConfirmation([Header("Authorization")] string token, [Body] VisitAlongWithConfirmationModel _visitAlongWithConfirmationModel);
                
        /// <summary>
        /// Sends no Authorization header.
        /// </summary>
        [Post("/UserApi/Registration")]
        Task<ApiResponseModel<long>> Registration([Body] CreateNewUserModel _createNewUserModel);
        /// <summary>
        /// Sends no Authorization header and reads back the same SendOTPModel type it posts.
        /// </summary>
        [Post("/UserApi/SendOTP")]
        Task<ApiResponseModel<SendOTPModel>> SendOTP([Body] SendOTPModel sendOTPModel);
        /// <summary>
        /// Sends no Authorization header and reads back a ResetPasswordModel.
        /// </summary>
        [Post("/UserApi/ResetPassword")]
        Task<ApiResponseModel<ResetPasswordModel>> ResetPassword([Body] ResetPasswordModel _resetPasswordModel);
        /// <summary>
        /// Sends no Authorization header and reads back a ValidateOTPModel.
        /// </summary>
        [Post("/UserApi/ValidateOTP")]
        Task<ApiResponseModel<ValidateOTPModel>> ValidateOTP([Body] ValidateOTPModel validateOTPModel);
        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/OfflineData/GetMyVisitOffLineData?userId={userId}")]
        Task<ApiResponseModel<MyVisitOfflineDataModel>> GetMyisitOffLineData([Header("Authorization")] string token, [AliasAs("userId")] long userId);
        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/OfflineData/GetVisitCommonOffLineDataByUserId?userId={userId}")]
        Task<ApiResponseModel<MyVisitOfflineCommonDataModel>> GetVisitCommonOffLineDataByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);
        /// <summary>
        /// userId is the only query key.
        /// </summary>
        [Get("/OfflineData/GetCommonListOffLineDataByUserId?userId={userId}")]
        Task<ApiResponseModel<CommonListOffLineDataModel>> GetCommonListOffLineDataByUserId([Header("Authorization")] string token, [AliasAs("userId")] long userId);
        /// <summary>
        /// Posts and reads back the same OfflineVisitDetailsModel type.
        /// </summary>
        [Post("/OfflineData/AddOffLineVisitDetails")]
        Task<ApiResponseModel<OfflineVisitDetailsModel>> AddOffLineVisitDetails([Header("Authorization")] string token, [Body] OfflineVisitDetailsModel _offlineVisitDetailsModel);

    }
}
