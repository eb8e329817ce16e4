/*
 * Wraps the app's remote calls behind one shared APIManager object that is reached through
 * Instance. Most methods follow one pattern. Each builds a Refit client for IEvteraApiInterface
 * against Settings.BaseUrl, awaits one endpoint method and hands the ApiResponseModel reply back
 * unchanged. Three methods instead call the maps service at Settings.MapsHost directly, through
 * HttpClient or WebRequest, and parse its JSON or XML themselves. Each body sits in a catch that
 * logs the message and returns null, or an empty string for the address lookup. Depending on the
 * method, that catch may first pop one popup or all of them, or show an alert. Apart from the
 * singleton, the class keeps no state between calls, so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.IO;
using Newtonsoft.Json;
using Refit;
using ZenreVo.Helper;
using ZenreVo.Interface;
using ZenreVo.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using System.Xml;
using System.Net;
using System.Globalization;

namespace ZenreVo.Manager
{
    /// <summary>
    /// Holds no data besides the shared instance. Each method builds what it needs for its own call
    /// and reports failure through its return value instead of rethrowing the caught exception, so
    /// every caller has to check for null (or for an empty string from GetAddressByLatLong).
    /// </summary>
    public class APIManager
    {
        /// <summary>
        /// Backing field for Instance. It stays null until Instance is first read, and from then on
        /// it holds the single object for the rest of the process.
        /// </summary>
        static APIManager _manager;

        /// <summary>
        /// The constructor is private, so code outside the class can only get an object through
        /// Instance and never makes a second one.
        /// </summary>
        private APIManager()
        {

        }

        /// <summary>
        /// Creates the object lazily. The first read finds the field null and constructs the
        /// object, and every later read returns that same reference without building anything.
        /// </summary>
        public static APIManager Instance
        {
            get
            {
                if (_manager == null)
                {
                    _manager = new APIManager();
                }
                return _manager;
            }
        }

        /// <summary>
        /// Sends the credentials in model through LoginApi and returns the server's
        /// ApiResponseModel&lt;UserModel&gt; as it comes. Unlike most methods below, no token is
        /// passed, because this call is made before one is available to the caller.
        /// </summary>
        public async Task<ApiResponseModel<UserModel>> Login(UserModel model)
        {
            try
            {
                // A new Refit client is generated from IEvteraApiInterface on every call, and
                // Settings.BaseUrl is read at that moment, so a changed base URL is used from the
                // next call on. Every Refit-based method below repeats this line.
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var loginresult = await apiInterface.LoginApi(model);

                // A null reply is passed on as null, which is also what the catch returns. From
                // the return value alone, a caller therefore cannot tell an empty reply from a
                // request that threw.
                if (loginresult != null)
                {
                    return loginresult;
                }
                return null;
            }
            catch (Exception ex)
            {
                // Removes only the topmost popup, and only when Settings reports that the popup
                // stack holds something. Calling PopPopupAsync on an empty stack is avoided this
                // way, and the page under the popup becomes usable again after the failure.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                // Failures are only written to the console. The exception object, including its
                // type and stack trace, is dropped here, and the caller receives null with no
                // detail about what went wrong.
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Asks the maps place-autocomplete endpoint for suggestions that match address and returns
        /// the parsed MapListOfSuggestionModel. If address is null or empty, no request is sent and
        /// the method returns null straight away.
        /// </summary>
        public async Task<MapListOfSuggestionModel> GooglemapAddresses(string address)
        {
            try
            {
                if (!string.IsNullOrEmpty(address))
                {
                    // The input is escaped with Uri.EscapeDataString, so spaces, commas and
                    // ampersands cannot break the query string. For example, "MG Road, Pune" is
                    // sent as "MG%20Road%2C%20Pune". The components=country:IN parameter limits
                    // suggestions to that one country code.
                    string url = $"{Settings.MapsHost}/maps/api/place/autocomplete/json?input={Uri.EscapeDataString(address)}&key=YOUR_GOOGLE_MAPS_API_KEY&components=country:IN";
                    HttpClient _client = new HttpClient();
                    // The body is read and parsed whatever the HTTP status code. If the body is
                    // not valid JSON for the model, the deserializer throws, and the catch below
                    // then shows the connection alert.
                    var response = await _client.GetAsync(url);
                    var jsonResult = await response.Content.ReadAsStringAsync();

                    var _list = JsonConvert.DeserializeObject<MapListOfSuggestionModel>(jsonResult);
                    // When the status is OVER_QUERY_LIMIT, the current thread is blocked for two
                    // seconds and then the same reply is returned. No second request is made, so a
                    // caller has to read status to notice the limit.
                    if (_list.status == "OVER_QUERY_LIMIT")
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                        if (_list != null)
                    {
                        return _list;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                // Unlike the Refit-based methods, this catch also shows an alert on the main page.
                // Because DisplayAlert is awaited, null is returned only after the user dismisses
                // it, and the awaiting caller is held until then.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                await Application.Current.MainPage.DisplayAlert("Alert", "Please check internet connection", "OK");
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Turns a coordinate pair into an address through the maps geocode endpoint in XML form
        /// and returns the first formatted address. It returns an empty string both when the status
        /// is anything but OK and when a step throws, so callers cannot tell a coordinate with no
        /// match from a failed request.
        /// </summary>
        public async Task<string> GetAddressByLatLong(double lat, double lng)
        {
            try
            {
                // Starts as an empty string so that any status other than OK falls through to the
                // final return with an empty result.
                string strAdd = string.Empty;
                // The coordinates are joined in their invariant form, whatever the phone's locale.
                // For example, 12.5 and 77.6 become "latlng=12.5,77.6".
                WebRequest request = WebRequest.Create(Settings.MapsHost + "/maps/api/geocode/xml?latlng=" +
               lat.ToString(CultureInfo.InvariantCulture) + "," + lng.ToString(CultureInfo.InvariantCulture) + "&sensor=false&key=YOUR_GOOGLE_MAPS_API_KEY");
                // The response is awaited, so the calling thread is free until it arrives, and it
                // is disposed when the method leaves, also when a step throws.
                using HttpWebResponse response = (HttpWebResponse)await request.GetResponseAsync();
                // The whole reply is read into one string, and the response is closed before
                // parsing starts, so the connection is released while the XML is being examined.
                string xmlResponse = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                XmlDocument xmlDoc = new XmlDocument();
                // Setting XmlResolver to null stops LoadXml from fetching external DTDs or
                // entities named in the reply, so parsing uses only the text that came back.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(xmlResponse);
                // Only the text of the first status element is compared. If the reply has no
                // status element, index 0 of the node list yields null, the member access then
                // throws, and the catch returns an empty string after the alert.
                if (xmlDoc.GetElementsByTagName("status")[0].ChildNodes[0].InnerText == "OK")
                {
                    // When the reply lists several results, only the first formatted_address in
                    // document order is returned, and the others are ignored.
                    strAdd = xmlDoc.GetElementsByTagName("formatted_address")[0].ChildNodes[0].InnerText;
                    return strAdd;
                }

                return strAdd;
            }
            catch (Exception ex)
            {
                // Follows the same alert-and-log path as the autocomplete search. The one
                // difference is that failure here yields an empty string, not null, to match the
                // method's string return type.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                await Application.Current.MainPage.DisplayAlert("Alert", "Please check internet connection", "OK");
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return "";
            }
        }

        /// <summary>
        /// Resolves a place id through the maps geocode endpoint and returns its results as a new
        /// ObservableCollection&lt;Result&gt;. A null or empty placeid returns null without sending
        /// a request.
        /// </summary>
        public async Task<ObservableCollection<Result>> GoogleLatLongAddresses(string placeid)
        {
            try
            {
                if (!string.IsNullOrEmpty(placeid))
                {
                    // placeid goes into the query exactly as given, with no escaping, so the
                    // caller must pass it already in URL-ready form.
                    string url = $"{Settings.MapsHost}/maps/api/geocode/json?place_id={placeid}&key=YOUR_GOOGLE_MAPS_API_KEY";
                    HttpClient _client = new HttpClient();
                    var response = await _client.GetAsync(url);
                    var jsonResult = await response.Content.ReadAsStringAsync();

                    var _list = JsonConvert.DeserializeObject<MapAddressesModel>(jsonResult);
                    // As in the autocomplete search, an over-limit reply causes a blocking
                    // two-second pause and is then returned as it is, without a retry.
                    if (_list.status == "OVER_QUERY_LIMIT")
                    {
                        System.Threading.Thread.Sleep(2000);
                    }
                        if (_list != null)
                    {
                        // The results are copied into a new ObservableCollection. If the reply has
                        // no results array, the list is null, the constructor throws
                        // ArgumentNullException, and the catch returns null after the alert.
                        return new ObservableCollection<Result>(_list.results);
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                await Application.Current.MainPage.DisplayAlert("Alert", "Please check internet connection", "OK");
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the profile of userId through GetUserProfileApi, passing the token along. A
        /// failure pops the top popup and yields null.
        /// </summary>
        public async Task<ApiResponseModel<MyProfileModel>> GetUserProfile(string token,int userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var userProfileResult = await apiInterface.GetUserProfileApi(token, userId);

                if (userProfileResult != null)
                {
                    return userProfileResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches a user's routes for one month. The arguments reach GetMyVisitRouteListApi in the
        /// order token, year, month, userId, which is not this method's own order, so a change to
        /// either signature must keep this mapping. For example, a call with (t, 7, 3, 2024) is
        /// sent as year 2024, month 3, user 7.
        /// </summary>
        public async Task<ApiResponseModel<List<MyVisitsListModel>>> GetMyVisitRouteList(string token, int userId, int month, int year)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var myVisitsResult = await apiInterface.GetMyVisitRouteListApi(token, year, month, userId);

                if (myVisitsResult != null)
                {
                    return myVisitsResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the routes of userId with no month or year passed. The reply has the same list
        /// type as GetMyVisitRouteList, so both can feed the same list handling.
        /// </summary>
        public async Task<ApiResponseModel<List<MyVisitsListModel>>> GetRouteListByUserId(string token, int userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var myVisitsResult = await apiInterface.GetRouteListByUserIdApi(token, userId);

                if (myVisitsResult != null)
                {
                    return myVisitsResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the cancellation reasons as DropDownListModel items. Only the token is sent, so
        /// the reply does not depend on any user or route.
        /// </summary>
        public async Task<ApiResponseModel<List<DropDownListModel>>> GetCancellationReasons(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var cancellationReasons = await apiInterface.GetCancellationReasonsApi(token);

                if (cancellationReasons != null)
                {
                    return cancellationReasons;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the edited MyVisitsListModel to UpdateMyVisitRouteApi and returns the list the
        /// server sends back. A null result means the call threw or got no reply, so the caller
        /// cannot assume the update was stored.
        /// </summary>
        public async Task<ApiResponseModel<List<MyVisitsListModel>>> UpdateMyVisitRoute(string token, MyVisitsListModel model)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var result = await apiInterface.UpdateMyVisitRouteApi(token, model);

                if (result != null)
                {
                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends model to CancelMyVisitApi. It has the same reply type and the same single-popup
        /// failure handling as UpdateMyVisitRoute, so a null result again says nothing certain
        /// about whether the server acted.
        /// </summary>
        public async Task<ApiResponseModel<List<MyVisitsListModel>>> CancelMyVisit(string token, MyVisitsListModel model)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var result = await apiInterface.CancelMyVisitApi(token, model);

                if (result != null)
                {
                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Fetches the visit schedule for route Id. Id is nullable and is handed to
        /// GetVisitsByRouteIdApi unchanged, null included, with no check here.
        /// </summary>
        public async Task<ApiResponseModel<VisitScheduleListModel>> GetVisitsByRouteId(string token, long? Id)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var myVisitsResult = await apiInterface.GetVisitsByRouteIdApi(token, Id);

                if (myVisitsResult != null)
                {
                    return myVisitsResult;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the clients of routeId as drop-down items. routeId may be null and is passed on
        /// as it is.
        /// </summary>
        public async Task<ApiResponseModel<List<DropDownListModel>>> GetClientsByRouteId(string token, long? routeId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var clientsList = await apiInterface.GetClientsByRouteIdApi(token, routeId);

                if (clientsList != null)
                {
                    return clientsList;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends _addVisitModel to AddOrUpdateMyVisitApi. This method does not inspect the model,
        /// so whether a visit is created or changed depends only on the model's contents and on the
        /// server.
        /// </summary>
        public async Task<ApiResponseModel<List<AddVisitModel>>> AddOrUpdateMyVisit(string token, AddVisitModel _addVisitModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var result = await apiInterface.AddOrUpdateMyVisitApi(token, _addVisitModel);

                if (result != null)
                {
                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Reads check-in data for userId through VisitCheckInGet, with isStartTrip passed through
        /// unchanged as a flag. The reply type matches the one VisitCheckIn returns.
        /// </summary>
        public async Task<ApiResponseModel<CheckInModel>> GetVisitCheckInDetails(string token, bool isStartTrip, long userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var checkinModel = await apiInterface.VisitCheckInGet(token, isStartTrip, userId);

                if (checkinModel != null)
                {
                    return checkinModel;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the check-in data in checkIndata to VisitCheckIn and returns the single
        /// CheckInModel reply. A failure pops the top popup and returns null.
        /// </summary>
        public async Task<ApiResponseModel<CheckInModel>> VisitCheckIn(string token, ListCheckInModel checkIndata)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var checkinModel = await apiInterface.VisitCheckIn(token, checkIndata);

                if (checkinModel != null)
                {
                    return checkinModel;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the products for userid through GetProductsList, passing the token first as the
        /// other calls do.
        /// </summary>
        public async Task<ApiResponseModel<ProductsModel>> GetProductsList(string token, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var productsListData = await apiInterface.GetProductsList(token, userid);

                if (productsListData != null)
                {
                    return productsListData;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches one visit by VisitId and returns it typed as CheckOutVisitViewModel.
        /// </summary>
        public async Task<ApiResponseModel<CheckOutVisitViewModel>> GetVisitDetailsApi(string token, long VisitId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var visitDetailsData = await apiInterface.GetVisitDetails(token, VisitId);

                if (visitDetailsData != null)
                {
                    return visitDetailsData;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the day's check-out model, and the reply's payload is a single long. On failure
        /// the whole wrapper is null rather than a reply holding zero, so callers must test the
        /// wrapper before reading its value.
        /// </summary>
        public async Task<ApiResponseModel<long>> CheckOutForTheDay(string token, CheckOutDayModel _checkOutDayModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var checkOutData = await apiInterface.CheckOutForTheDayApi(token, _checkOutDayModel);

                if (checkOutData != null)
                {
                    return checkOutData;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the visit check-out model. Its catch differs from every other catch: it first
        /// shows the raw exception message in an alert and waits until the user dismisses it. Only
        /// then does it remove every popup, not just the top one, before logging and returning
        /// null.
        /// </summary>
        public async Task<ApiResponseModel<CheckOutVisitViewModelMain>> CheckOutVisit(string token, CheckOutVisitViewModelMain detailsViewModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var checkOutVisitData = await apiInterface.CheckOutVisitApi(token, detailsViewModel);

                if (checkOutVisitData != null)
                {
                    return checkOutVisitData;
                }
                return null;
            }
            catch (Exception ex)
            {
                await Application.Current.MainPage.DisplayAlert("Error", ex.Message, "OK");
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the expenses model to AddVisitExpenses. Its catch clears the whole popup stack
        /// instead of only the top entry, as do GetMOTAPI and GetExpensesList that follow.
        /// </summary>
        public async Task<ApiResponseModel<VisitExpensesViewModel>> AddVisitExpensesAPI(string token, VisitExpensesViewModel expensesViewModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var visitExpenseData = await apiInterface.AddVisitExpenses(token, expensesViewModel);

                if (visitExpenseData != null)
                {
                    return visitExpenseData;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list that GetMOT returns as AlongWithUserList items. Only the token is sent.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetMOTAPI(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var motdata = await apiInterface.GetMOT(token);

                if (motdata != null)
                {
                    return motdata;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Fetches the expenses of UserId, passing the int id through unchanged to
        /// GetExpensesListAPI.
        /// </summary>
        public async Task<ApiResponseModel<List<ExpensesPageModel>>> GetExpensesList(string token, int UserId)
        {
            try
            {
                var apiinterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var expenseslist = await apiinterface.GetExpensesListAPI(token, UserId);

                if (expenseslist != null)
                {
                    return expenseslist;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches target titles for UserId. Its catch only logs and returns null and leaves the
        /// popup stack alone, so a popup the caller opened stays until the caller closes it. The
        /// same holds for each method down to GetLeadListByUserId.
        /// </summary>
        public async Task<ApiResponseModel<List<TargetModel>>> GetTargetTitleList(string token, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var taretlist = await apiInterface.GetTargetTitleByUserId(token, UserId);

                if (taretlist != null)
                {
                    return taretlist;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches entries for UserId and TargetId through GetTargetsByUserId, passing the two ids
        /// in that order.
        /// </summary>
        public async Task<ApiResponseModel<List<TargetListModel>>> GetTargetList(string token, int UserId, int TargetId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var taretlist = await apiInterface.GetTargetsByUserId(token, UserId, TargetId);

                if (taretlist != null)
                {
                    return taretlist;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the whole ClientRequestModel to GetCollectionsByUserId and returns the collections
        /// in the reply. No filtering happens here, so every filter value must already be set in
        /// the model.
        /// </summary>
        public async Task<ApiResponseModel<List<CollectionModel>>> GetCollectionList(string token,ClientRequestModel requestData)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var colection = await apiInterface.GetCollectionsByUserId(token, requestData);

                if (colection != null)
                {
                    return colection;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Sends addcollection to AddCollection, with userid passed as a separate argument. The
        /// reply carries an AddCollectionModel, which is a different type from the
        /// CollectionListModel that was sent.
        /// </summary>
        public async Task<ApiResponseModel<AddCollectionModel>> AddCollectionAPI(string token, CollectionListModel addcollection, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var addedcolection = await apiInterface.AddCollection(token, addcollection, userid);

                if (addedcolection != null)
                {
                    return addedcolection;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Fetches the payment modes, sending only the token.
        /// </summary>
        public async Task<ApiResponseModel<List<ModeOfPaymentModel>>> GetModeOfPayment(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var modeOfPaymentList = await apiInterface.GetModeOfPayment(token);

                if (modeOfPaymentList != null)
                {
                    return modeOfPaymentList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the clients that GetDirectClientByUserId returns for UserId, as ClientListModel
        /// items.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetDirectClientByUserId(string token,long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var directclientList = await apiInterface.GetDirectClientByUserId(token, UserId);

                if (directclientList != null)
                {
                    return directclientList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the invoices of clientId as drop-down items through GetInvoicesListByClientId.
        /// </summary>
        public async Task<ApiResponseModel<List<DropDownListModel>>> GetInvoicesListByClientIdAPI(string token, long clientId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var invoicelist =await apiInterface.GetInvoicesListByClientId(token, clientId);

                if (invoicelist != null)
                {
                    return invoicelist;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Sends leadrequestdata as the request and returns the lead list. A failure only logs, so
        /// any popup stays open.
        /// </summary>
        public async Task<ApiResponseModel<List<LeadsModel>>> GetLeadListByUserId(string token, LeadRequestModel leadrequestdata)
        {

            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var leadlist = await apiInterface.GetLeadListByUserId(token, leadrequestdata);

                if (leadlist != null)
                {
                    return leadlist;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends clientRequestModel, the same request type that GetCollectionList uses, and returns
        /// the client list. From here down to GetDistributorClientList, each catch removes every
        /// popup before logging.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientsListModel>>> GetAllClientsByUserIdApi(string token, ClientRequestModel clientRequestModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetAllClientsByUserId(token, clientRequestModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends orderRequestModel to GetOrderListByUserIdAndStatusId. Any filter values travel
        /// inside the model, since this method takes no separate ids.
        /// </summary>
        public async Task<ApiResponseModel<List<OrderModel>>> GetOrderList(string token, OrderRequestModel orderRequestModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetOrderListByUserIdAndStatusId(token, orderRequestModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Calls the interface method GetClientTypeList and returns drop-down items. The names
        /// cross with the GetClientTypeList method below, which calls GetClientTypeListApi and
        /// returns ClientListModel items instead, so pick by return type when calling.
        /// </summary>
        public async Task<ApiResponseModel<List<DropDownListModel>>> GetClientTypeListApi(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientTypeList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends a LeadListModel to AddLead and returns a list of LeadsModel, the same reply type
        /// as GetLeadListByUserId.
        /// </summary>
        public async Task<ApiResponseModel<List<LeadsModel>>> AddLead(string token, LeadListModel leadsModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.AddLead(token, leadsModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches client subtypes as drop-down items through GetClientSubTypes.
        /// GetClientSubTypeList further down calls a different interface method and returns
        /// AlongWithUserList items.
        /// </summary>
        public async Task<ApiResponseModel<List<DropDownListModel>>> GetClientSubTypesApi(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientSubTypes(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Calls the interface's GetClientTypeListApi and returns ClientListModel items. This is
        /// the crossed counterpart of the GetClientTypeListApi method above.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetClientTypeList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientTypeListApi(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes clientId, userId and dispatchedAndDelivered to GetOrdersByClientId in that order.
        /// dispatchedAndDelivered is a long and is handed on without any check of its value.
        /// </summary>
        public async Task<ApiResponseModel<ClientActiveOrdersModel>> GetActiveOrdersByClientIdApi(string token, long clientId, long userId, long dispatchedAndDelivered)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetOrdersByClientId(token, clientId, userId, dispatchedAndDelivered);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the list that GetClientSubTypeList returns as AlongWithUserList items, sending
        /// only the token.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetClientSubTypeList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientSubTypeList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Fetches the specialization list as ClientListModel items, sending only the token.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetSpecializationList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetSpecializationList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the status list as AlongWithUserList items, sending only the token.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetStatusList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetStatusList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the pending payments of clientId through GetPendingPaymentByClientId.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientPendingPaymentModel>>> GetPendingPaymentByClientIdApi(string token, long clientId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetPendingPaymentByClientId(token, clientId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes orderId and the IsDivisionOrder flag straight through to GetOrderDetailsByOrderId
        /// and returns the item list.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientOrderDetailsItemListModel>>> GetOrderDetailsByOrderIdApi(string token, long orderId,bool IsDivisionOrder)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetOrderDetailsByOrderId(token, orderId,IsDivisionOrder);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the distributor client list. This is the last method whose catch clears the
        /// whole popup stack.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetDistributorClientList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetDistributorClientList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches clients for userid through GetClientByUserIdForOrders. From here to the end,
        /// each catch only logs and returns null, closing no popup and showing no alert, so a
        /// caller must close its own popup when the result is null.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetClientByUserIdForOrders(string token, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientByUserIdForOrders(token, userid);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the sellers for userid as SellerListModel items.
        /// </summary>
        public async Task<ApiResponseModel<List<SellerListModel>>> GetSellerList(string token, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetSellerList(token, userid);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes invoiceId and the isDivision flag to GetProductListByInvoiceId and returns the
        /// product list.
        /// </summary>
        public async Task<ApiResponseModel<List<ProductListModel>>> GetProductListByInvoiceIdApi(string token, long invoiceId, bool isDivision)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetProductListByInvoiceId(token, invoiceId, isDivision);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the depots for userid as AlongWithUserList items.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetDepoListByUserId(string token, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetDepoListByUserId(token, userid);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the products of depoId as AlongWithUserList items.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetProductListByDepoId(string token, long depoId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetProductListByDepoId(token, depoId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes productId first and depoId second, the order the interface method's name gives,
        /// and returns the stock entries.
        /// </summary>
        public async Task<ApiResponseModel<List<StockModel>>> GetDepoProductStockByProductIdAndDepoId(string token, long productId, long depoId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetDepoProductStockByProductIdAndDepoId(token, productId, depoId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the chain clients for userid as AlongWithUserList items.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetChainClientListByUserId(string token, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetChainClientListByUserId(token, userid);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the products of clientId as AlongWithUserList items.
        /// </summary>
        public async Task<ApiResponseModel<List<AlongWithUserList>>> GetProductListByClientId(string token, long clientId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetProductListByClientId(token, clientId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes productId first and clientId second to
        /// GetClientProductStockByProductIdAndClientId and returns the stock entries.
        /// </summary>
        public async Task<ApiResponseModel<List<StockModel>>> GetClientProductStockByProductIdAndClientId(string token, long productId, long clientId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetClientProductStockByProductIdAndClientId(token, productId, clientId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one AddOrderViewModel to AddNewOrder, and the reply carries a list of the same
        /// type. A null result means the call threw or got no reply, so the caller cannot tell from
        /// it whether the order was stored.
        /// </summary>
        public async Task<ApiResponseModel<List<AddOrderViewModel>>> AddNewOrder(string token, AddOrderViewModel addOrderModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.AddNewOrder(token, addOrderModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes statusid first and userid second to GetReturnOrdersByStatusIdAndUserId and
        /// returns the return-order list.
        /// </summary>
        public async Task<ApiResponseModel<List<ReturnOrderListViewModel>>> GetReturnOrdersByStatusIdAndUserId(string token, long statusid, long userid)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetReturnOrdersByStatusIdAndUserId(token, statusid, userid);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes returnId and the IsDivisionReuest flag, spelled as the parameter stands, to
        /// GetReturnOrderDetailsByReturnOrderId.
        /// </summary>
        public async Task<ApiResponseModel<List<ReturnOrderItemsDetails>>> GetReturnOrderDetailsByReturnOrderId(string token, long returnId, bool IsDivisionReuest)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetReturnOrderDetailsByReturnOrderId(token, returnId, IsDivisionReuest);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes clientid, sellerid and the isvenkys flag through unchanged, in that order, and
        /// returns the invoices as ClientListModel items.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetInvoiceListByClientIdAndSellerId(string token, long clientid, long sellerid, bool isvenkys)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetInvoiceListByClientIdAndSellerId(token, clientid, sellerid, isvenkys);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Forwards prodcutId, invoiceId and isdivision to the interface method
        /// GetBatchesByProductIdAndInvoiceId, whose name differs from this method's, and returns
        /// the batch list.
        /// </summary>
        public async Task<ApiResponseModel<List<BatchListModel>>> GetProductBatchesByProductIdAndInvoiceId(string token, long prodcutId, long invoiceId, bool isdivision)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetBatchesByProductIdAndInvoiceId(token, prodcutId, invoiceId, isdivision);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }


        /// <summary>
        /// Fetches the return reasons as ClientListModel items, sending only the token.
        /// </summary>
        public async Task<ApiResponseModel<List<ClientListModel>>> GetReturnReasonList(string token)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetReturnReasonList(token);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one AddReturnOrderViewModel to AddReturnOrder, and the reply carries a list of
        /// that type.
        /// </summary>
        public async Task<ApiResponseModel<List<AddReturnOrderViewModel>>> AddReturnOrder(string token, AddReturnOrderViewModel returnModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.AddReturnOrder(token, returnModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the per-user data that GetMyisitOffLineData returns, as one
        /// MyVisitOfflineDataModel, using the method name as it stands.
        /// </summary>
        public async Task<ApiResponseModel<MyVisitOfflineDataModel>> GetMyisitOffLineDataApi(string token, long userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetMyisitOffLineData(token, userId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the shared visit data for userId as one MyVisitOfflineCommonDataModel.
        /// </summary>
        public async Task<ApiResponseModel<MyVisitOfflineCommonDataModel>> GetVisitCommonOffLineDataByUserIdApi(string token, long userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetVisitCommonOffLineDataByUserId(token, userId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the common lists for userId as one CommonListOffLineDataModel.
        /// </summary>
        public async Task<ApiResponseModel<CommonListOffLineDataModel>> GetCommonListOffLineDataByUserIdApi(string token, long userId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetCommonListOffLineDataByUserId(token, userId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches a seller's stock of one product, with a decimal payload. A failed call gives a
        /// null wrapper, while a zero stock comes back as a reply holding 0, so the two cases stay
        /// apart.
        /// </summary>
        public async Task<ApiResponseModel<decimal>> GetSellerProductStockApi(string token, long sellerId, long productId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetSellerProductStock(token, sellerId, productId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches depot stock with a decimal payload. depotId is nullable and is passed on as it
        /// is, null included.
        /// </summary>
        public async Task<ApiResponseModel<decimal>> GetDepoStockApi(string token, long? depotId, long productId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetDepoStock(token, depotId, productId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes productId and UserId to GetBatchListByIssuedProductIdAndUserId and returns the
        /// batch list.
        /// </summary>
        public async Task<ApiResponseModel<List<BatchListModel>>> GetBatchListByIssuedProductIdAndUserIdApi(string token, long productId, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetBatchListByIssuedProductIdAndUserId(token, productId, UserId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches one DashboardDetailsModel for UserId.
        /// </summary>
        public async Task<ApiResponseModel<DashboardDetailsModel>> GetDashBoardDetailsByUserIdApi(string token, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetDashBoardDetailsByUserId(token, UserId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Fetches the notifications of UserId as a list of NotificationModel.
        /// </summary>
        public async Task<ApiResponseModel<List<NotificationModel>>> GetNotificationsApi(string token, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetNotifications(token, UserId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends notificationId and UserId to ReadNotification and returns a reply with a long
        /// payload. A null wrapper means the call threw or got no reply.
        /// </summary>
        public async Task<ApiResponseModel<long>> ReadNotificationApi(string token, long notificationId, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.ReadNotification(token, notificationId, UserId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the logout for UserId and returns the long-payload reply. This method clears no
        /// local settings or token, so the caller has to do that itself, whether or not the server
        /// answered.
        /// </summary>
        public async Task<ApiResponseModel<long>> LogoutApi(string token, long UserId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.Logout(token, UserId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends one OfflineVisitDetailsModel to AddOffLineVisitDetails, and the reply carries a
        /// model of the same type.
        /// </summary>
        public async Task<ApiResponseModel<OfflineVisitDetailsModel>> AddOffLineVisitDetailsApi(string token, OfflineVisitDetailsModel _offlineVisitDetailsModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.AddOffLineVisitDetails(token, _offlineVisitDetailsModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes routeId and expensesId to GetExpensesByRouteId and returns one
        /// VisitExpensesHeaderViewModel.
        /// </summary>
        public async Task<ApiResponseModel<VisitExpensesHeaderViewModel>> GetExpensesByRouteIdApi(string token, long routeId, long expensesId)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetExpensesByRouteId(token, routeId, expensesId);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Passes productId, sellerId and batchSearchingText through unchanged. An empty or null
        /// search text is handed on as it is, with no trimming or default added here.
        /// </summary>
        public async Task<ApiResponseModel<List<BatchListModel>>> GetBatchListByProductIdAndSellerId(string token, long productId, long sellerId,string batchSearchingText)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.GetBatchListByProductIdAndSellerId(token, productId, sellerId,batchSearchingText);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the confirmation model to VisitAlongWithConfirmation and returns the long-payload
        /// reply.
        /// </summary>
        public async Task<ApiResponseModel<long>> VisitAlongWithConfirmation(string token, VisitAlongWithConfirmationModel _visitAlongWithConfirmationModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.VisitAlongWithConfirmation(token, _visitAlongWithConfirmationModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the registration model with no token, since it runs before any login, and returns
        /// the long-payload reply.
        /// </summary>
        public async Task<ApiResponseModel<long>> NewUserRegistrationApi(CreateNewUserModel _createNewUserModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.Registration(_createNewUserModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends sendOTPModel with no token, and the reply carries a model of the same type.
        /// </summary>
        public async Task<ApiResponseModel<SendOTPModel>> SendOTPApi(SendOTPModel sendOTPModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.SendOTP(sendOTPModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends the password-reset model with no token and returns the reply typed with the same
        /// model.
        /// </summary>
        public async Task<ApiResponseModel<ResetPasswordModel>> ResetPasswordApi(ResetPasswordModel _resetPasswordModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.ResetPassword(_resetPasswordModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Sends validateOTPModel with no token. As with the other calls, null means either a
        /// thrown exception or an empty reply.
        /// </summary>
        public async Task<ApiResponseModel<ValidateOTPModel>> ValidateOTPApi(ValidateOTPModel validateOTPModel)
        {
            try
            {
                var apiInterface = RestService.For<IEvteraApiInterface>(Settings.BaseUrl);

                var data = await apiInterface.ValidateOTP(validateOTPModel);

                if (data != null)
                {
                    return data;
                }
                return null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error-----------");
                Console.WriteLine(" Error {0}", ex.Message);
                return null;
            }
        }
    }
}
