/*
 * Handles the sign-in screen. It validates the entered credentials and calls the login API. On
 * success it caches the user profile and several reference lists locally, then swaps the app's
 * main page for the menu-and-dashboard layout. The offline caches are refreshed in a fixed
 * sequence after login: visit data, visit common lists, then common dropdown lists, and each
 * collection is cleared before being refilled. A loading popup is shown for the whole login
 * command and removed at the end of each path, including when an exception is caught.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using AutoMapper;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using ZenreVo.Views;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.LocalModel;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// Login view model.
    /// </summary>
    public class LoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Public backing fields; assigning them directly bypasses the change notification raised
        /// by the matching properties.
        /// </summary>
        public string _Username;
        public string _Password;
        public string _notificationToken;

        public LoginViewModel()
        {
        }

        /// <summary>
        /// Gets the login button click.
        /// </summary>
        /// <value>The login button click.</value>
        public ICommand LoginBtnClick
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // The popup is pushed before validation, so even the empty-field and
                        // no-internet alerts appear over it; the check at the end of the try
                        // removes it.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup(), true);
                        if (string.IsNullOrEmpty(Username)
                            || string.IsNullOrEmpty(Password))
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert",
                                                                        "Please enter Username/Password",
                                                                        "OK");
                        }
                        else if (Settings.Instance.IsInternetAvailable())
                        {
                            List<NotificationTokenIdModel> notificationToken = LocalManager<NotificationTokenIdModel>.Instance.ReadListOfData("NotificationToken");
                            UserModel logIn = new UserModel();
                            logIn.UserName = Username;
                            logIn.Password = Password;
                            // The device id comes from the first stored "NotificationToken" entry,
                            // not from the NotificationToken property; when nothing is stored an
                            // empty string is sent.
                            logIn.NotificationDeviceId = notificationToken != null && notificationToken.Count != 0 ? notificationToken[0].NotificationTokenId : string.Empty;

                            // A null result is treated as bad credentials and shows the validation
                            // alert. A non-null result that is not Success, or whose Data is null,
                            // shows the server's own message instead.
                            ApiResponseModel<UserModel> result = await APIManager.Instance.Login(logIn);
                            if (result != null)
                            {
                                if (result.StatusCode == (int)StatusCode.Success && result.Data != null)
                                {
                                    List<UserModel> user = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                                    // The stored profile collection is cleared only when it
                                    // belongs to a different user id; for the same user the
                                    // existing entries are kept and SaveData is called on top of
                                    // them.
                                    if (user != null && user.Count != 0 && (user[0].UserId != result.Data.UserId))
                                    {
                                        LocalManager<UserModel>.Instance.DeleteCollection("userprofile");
                                    }
                                    LocalManager<UserModel>.Instance.SaveData(result.Data, "userprofile");

                                    // The freshly returned token and user id are used here and in
                                    // the two later fetches, rather than values read back from
                                    // storage.
                                    var myVisitOfflineData = await APIManager.Instance.GetMyisitOffLineDataApi(result.Data.Token, result.Data.UserId);


                                    if (myVisitOfflineData != null && myVisitOfflineData.Data != null)
                                    {
                                        // Clearing first means the visit cache holds only what
                                        // this login writes; when the response or its Data is
                                        // null, the old cache is left as it was.
                                        LocalManager<LocalMyVisitOfflineDataModel>.Instance.DeleteCollection(Constants.MY_VISITLIST);
                                        // AutoMapper's static mapper converts the API model into
                                        // the local storage model; a missing map for this type
                                        // pair throws, and that ends the login in the catch block.
                                        var myvisitloaclmodel = Mapper.Map<MyVisitOfflineDataModel, LocalMyVisitOfflineDataModel>(myVisitOfflineData.Data);

                                        LocalManager<LocalMyVisitOfflineDataModel>.Instance.SaveData(myvisitloaclmodel, Constants.MY_VISITLIST);
                                        var localData = LocalManager<MyVisitOfflineDataModel>.Instance.ReadListOfData(Constants.MY_VISITLIST);
                                        
                                    }

                                    
                                   // This call runs whether or not the visit fetch returned data.
                                   // Each sub-list below is handled on its own, so a null list
                                   // keeps its previously cached contents while non-null lists are
                                   // replaced.
                                   var MyVisitCommonOfflineData = await APIManager.Instance.GetVisitCommonOffLineDataByUserIdApi( result.Data.Token, result.Data.UserId);
                                    if (MyVisitCommonOfflineData != null && MyVisitCommonOfflineData.Data != null)
                                    {
                                        if (MyVisitCommonOfflineData.Data.CancellationReasonList != null)
                                        {
                                            // List entries are saved one item at a time into the
                                            // named collection; the key strings are how other
                                            // pages find this data offline.
                                            LocalManager<DropDownListModel>.Instance.DeleteCollection("CancellationReasonsList");
                                            foreach (var item in MyVisitCommonOfflineData.Data.CancellationReasonList)
                                            {
                                                LocalManager<DropDownListModel>.Instance.SaveData(item, "CancellationReasonsList");
                                            }
                                        }
                                        if (MyVisitCommonOfflineData.Data.AlongWithUserList != null)
                                        {
                                            LocalManager<AlongWithUserList>.Instance.DeleteCollection("AlongWithUserList");
                                            foreach (var item in MyVisitCommonOfflineData.Data.AlongWithUserList)
                                            {
                                                LocalManager<AlongWithUserList>.Instance.SaveData(item, "AlongWithUserList");
                                            }
                                        }
                                        if (MyVisitCommonOfflineData.Data.ProductsData != null)
                                        {
                                            LocalManager<ProductsModel>.Instance.DeleteCollection("VisitDetailListModel");
                                            // Products and, below, warning messages are stored as
                                            // a single object each rather than item by item.
                                            LocalManager<ProductsModel>.Instance.SaveData(MyVisitCommonOfflineData.Data.ProductsData, "VisitDetailListModel");
                                        }

                                        if(MyVisitCommonOfflineData.Data.WarningMessages != null)
                                        {
                                            LocalManager<WarningMessagesOfflineModel>.Instance.DeleteCollection("WarningMessageModel");
                                            LocalManager<WarningMessagesOfflineModel>.Instance.SaveData(MyVisitCommonOfflineData.Data.WarningMessages, "WarningMessageModel");
                                        }

                                        if (MyVisitCommonOfflineData.Data.ClientList != null)
                                        {
                                            LocalManager<ClientListModel>.Instance.DeleteCollection("ClientList");
                                            foreach (var item in MyVisitCommonOfflineData.Data.ClientList)
                                            {
                                                LocalManager<ClientListModel>.Instance.SaveData(item, "ClientList");
                                            }
                                        }
                                        if (MyVisitCommonOfflineData.Data.AreaDepoList != null)
                                        {
                                            LocalManager<AreaDepoModel>.Instance.DeleteCollection("UserAreaDepoList");
                                            foreach (var item in MyVisitCommonOfflineData.Data.AreaDepoList)
                                            {
                                                LocalManager<AreaDepoModel>.Instance.SaveData(item, "UserAreaDepoList");
                                            }
                                        }

                                    }

                                  
                                   // This is the third fetch and follows the same pattern: clear a
                                   // named collection, then save the new entries, skipping any
                                   // list that came back null.
                                   var CommonListOffLineData = await APIManager.Instance.GetCommonListOffLineDataByUserIdApi( result.Data.Token, result.Data.UserId);
                                    if (CommonListOffLineData != null && CommonListOffLineData.Data != null)
                                    {
                                        if (CommonListOffLineData.Data.ModeOfTransportList != null)
                                        {
                                            LocalManager<DropDownListModel>.Instance.DeleteCollection("ModeOfTransportList");
                                            foreach (var item in CommonListOffLineData.Data.ModeOfTransportList)
                                            {
                                                LocalManager<DropDownListModel>.Instance.SaveData(item, "ModeOfTransportList");
                                            }
                                        }

                                        if (CommonListOffLineData.Data.ClientTypeList != null)
                                        {
                                            // Client types are stored as ClientListModel under
                                            // "LeadTypeList" and client subtypes as
                                            // AlongWithUserList under "LeadSubTypeList"; readers
                                            // must use the same type and key pairs.
                                            LocalManager<ClientListModel>.Instance.DeleteCollection("LeadTypeList");
                                            foreach (var item in CommonListOffLineData.Data.ClientTypeList)
                                            {
                                                LocalManager<ClientListModel>.Instance.SaveData(item, "LeadTypeList");
                                            }
                                        }

                                        if (CommonListOffLineData.Data.ClientSubTypeList != null)
                                        {                                            
                                            LocalManager<AlongWithUserList>.Instance.DeleteCollection("LeadSubTypeList");
                                            foreach (var item in CommonListOffLineData.Data.ClientSubTypeList)
                                            {
                                                LocalManager<AlongWithUserList>.Instance.SaveData(item, "LeadSubTypeList");
                                            }
                                        }

                                        if (CommonListOffLineData.Data.SpecializationList != null)
                                        {
                                            LocalManager<ClientListModel>.Instance.DeleteCollection("SpecializationList");
                                            foreach (var item in CommonListOffLineData.Data.SpecializationList)
                                            {                                                
                                                LocalManager<ClientListModel>.Instance.SaveData(item, "SpecializationList");
                                            }
                                        }
                                    }
                                    

                                    // Replacing MainPage discards the login navigation stack. From
                                    // here on MainPage is the MasterDetailPage that the menu and
                                    // expense commands cast to.
                                    Application.Current.MainPage = new MasterDetailPage
                                    {
                                        Master = new MasterPage { Title = "Menu", Icon = "menu.png" },
                                        Detail = new NavigationPage(new Dashboard())
                                    };

                                    // Popups are cleared after the page swap, through the new main
                                    // page's navigation.
                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                                    }
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert("Info", result.Message, "OK");
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter Valid Username/Password", "OK");
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert("Alert", "No Internet connection", "OK");

                        }

                        // This final cleanup runs on every path that reaches it without an
                        // exception, including the empty-field and no-internet alerts; after a
                        // successful login the earlier pop has usually already emptied the stack.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }

                    }
                    catch (Exception exp)
                    {
                        // Network, mapping or storage exceptions are only logged, so the user gets
                        // no message; the loading popup is still removed.
                        Console.WriteLine("EXCEPTION FOUND ---------");
                        Console.WriteLine(exp);
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                    }
                });
            }
        }
        /// <summary>
        /// Gets the new user command.
        /// </summary>
        /// <value>The new user command.</value>
        public ICommand NewUserCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        // PushAsync needs the login page to sit inside a NavigationPage; if the
                        // push fails, the exception is swallowed and only popups are cleared.
                        await Application.Current.MainPage.Navigation.PushAsync(new CreateNewUserPage());
                    }
                    catch (Exception e)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Works like NewUserCommand but opens the forgot-password page, with the same error
        /// handling.
        /// </summary>
        public ICommand ForgotPasswordCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new ForgotPasswordPage());
                    }
                    catch (Exception e)
                    {
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync(true);
                        }
                    }
                });
            }
        }


        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username
        {
            get { return _Username; }
            // Each setter raises PropertyChanged on every assignment, even when the value has not
            // changed.
            set
            {
                _Username = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return _Password; }
            set
            {
                _Password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Gets or sets the notification token.
        /// </summary>
        /// <value>The notification token.</value>
        public string NotificationToken
        {
            get
            {
                return _notificationToken;
            }
            // Nothing in the login command reads this property; it is only a bindable value with
            // change notification.
            set
            {
                _notificationToken = value;
                OnPropertyChanged("NotificationToken");
            }
        }
    }
}
