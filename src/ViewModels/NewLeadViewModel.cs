/*
 * Collects the fields of one new lead into a single LeadsModel, writing into it from property
 * setters as the user edits the page, and then submits it through AddCommand. On construction it
 * loads the type, sub-type and specialization lists, from the API when the device is online or
 * from the local cache otherwise. The two file commands read a picked file into memory and store
 * it Base64-encoded in the model, and the popup commands open SuggetionListPopup with this view
 * model so a choice can come back through the selection properties. AddCommand validates the page
 * in a fixed order, then either posts the lead to the API or, offline, appends it to the cached
 * lead list and queues it for a later sync. The suggestion search lists are BindableProperty
 * values whose change callbacks filter static string arrays.
 */
using Plugin.FilePicker;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.PopUpViews;
using Xamarin.Forms;

namespace ZenreVo.ViewModels
{
    /// <summary>
    /// View model class for NewLeadPage.
    /// Inherits <see cref="ZenreVo.ViewModels.BindableViewModel"/>
    /// </summary>
    public class NewLeadViewModel : BindableViewModel
    {
        /// <summary>
        /// The one record every setter writes into and AddCommand submits; it lives as long as the
        /// view model, so values entered on the page build up here until they are sent.
        /// </summary>
        LeadsModel leadsModel;
        /// <summary>
        /// The lead list's view model, passed in by the constructor; after a lead is added its
        /// GetListOfLeads is called so the list reloads.
        /// </summary>
        LeadViewModel leadViewModel;
        #region Constructor

        /// <summary>
        /// Initializes the NewLeadViewModel instance
        /// </summary>
        public NewLeadViewModel(LeadViewModel leadViewModel)
        {
            // Created before GetClientTypeList runs, because loading the sub-type list selects a
            // sub-type whose setter writes into this model.
            leadsModel = new LeadsModel();
            this.leadViewModel = leadViewModel;
            // The call is async void, so the constructor returns before the lists arrive; bound
            // controls pick them up later through the setters' OnPropertyChanged.
            GetClientTypeList();
        }
        #endregion
        #region Methods

        /// <summary>
        /// Reads the stored user profile and uses the token of its first entry; with no stored
        /// profile nothing is loaded and the three lists stay null. Each list is assigned only when
        /// its source returned data, so a missing list leaves the earlier value in place.
        /// </summary>
        private async void GetClientTypeList()
        {
            try
            {
                List<UserModel> userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                if (userdata != null && userdata.Count != 0)
                {
                    // Online, the lists come from three API calls made one after another; offline,
                    // they come from the local cache keys that were saved earlier.
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        // If any of these awaited calls throws, control goes to the catch block
                        // and only the lists assigned before the failure are kept.
                        var leadTypes = await APIManager.Instance.GetClientTypeList(userdata[0].Token);
                        if (leadTypes.Data != null)
                            ListOfType = leadTypes.Data;
                        // Assigning ListOfSubType also selects the sub-type whose Value is 2,
                        // through that property's setter.
                        var subTypes = await APIManager.Instance.GetClientSubTypeList(userdata[0].Token);
                        if (subTypes.Data != null)
                            ListOfSubType = subTypes.Data;
                        var specializations = await APIManager.Instance.GetSpecializationList(userdata[0].Token);
                        if (specializations.Data != null)
                        {
                            // The same list feeds two properties: DoctorSpecializationList is
                            // searched by text in DoctorSpecializationListSelected, while
                            // ListOfDoctorSpecialization raises a change notification for binding.
                            DoctorSpecializationList = specializations.Data;
                            ListOfDoctorSpecialization = specializations.Data;
                        }
                    }
                    else
                    {
                        // The cached lists are read under fixed keys; a null result leaves the
                        // property unchanged.
                        var leadTypes = LocalManager<ClientListModel>.Instance.ReadListOfData("LeadTypeList");
                        if (leadTypes != null)
                            ListOfType = leadTypes;
                        var subTypes = LocalManager<AlongWithUserList>.Instance.ReadListOfData("LeadSubTypeList");
                        if (subTypes != null)
                            ListOfSubType = subTypes;
                        var specializations = LocalManager<ClientListModel>.Instance.ReadListOfData("SpecializationList");
                        if (specializations != null)
                        {
                            DoctorSpecializationList = specializations;
                            ListOfDoctorSpecialization = specializations;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Closes any popups still on the stack so a failed load does not leave a popup
                // covering the page.
                if (Settings.Instance.IsPopupStackContains())
                {
                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                }
                System.Console.WriteLine("Error at Lead List api" + ex);
            }
        }


        /// <summary>
        /// Each read of this property builds a new Command. The picker is given a list of allowed
        /// types, but the file name test below decides whether the file is accepted.
        /// </summary>
        public ICommand PickPanCardCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        var file = await CrossFilePicker.Current.PickFile(new string[] { "net.daringfireball.markdown", ".png", ".jpeg", ".pdf" });
                        if (file != null)
                        {
                            // The test is a case-sensitive substring match on the name: "scan.pdf"
                            // is accepted, while "scan.PDF" goes to the else branch.
                            if (file.FileName.Contains(".png") || file.FileName.Contains(".jpg") || file.FileName.Contains(".jpeg") || file.FileName.Contains(".pdf"))
                            {

                                // The display name and the encoded content go into both the view
                                // model and leadsModel. The whole file is read into memory and
                                // Base64 adds about a third, so a 300 KB file becomes a 400 KB
                                // string.
                                PANCardFile = file.FileName;
                                var fileData = System.IO.File.ReadAllBytes(file.FilePath);
                                PANCardFileConverted = Convert.ToBase64String(fileData);
                                leadsModel.PAN = PANCardFileConverted;
                                leadsModel.PANFileName = PANCardFile;
                            }
                            else
                            {
                                // A rejected file resets the label to its default and clears the
                                // earlier PAN content and name in the model, so a bad second pick
                                // also removes a good first one.
                                await Application.Current.MainPage.DisplayAlert("Validation Error", "Please select only image or pdf file", "OK");
                                PANCardFile = "Select file";
                                leadsModel.PAN = string.Empty;
                                leadsModel.PANFileName = string.Empty;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures, including errors reading the file, are only written to the
                        // console, and the model keeps whatever it held before.
                        Console.WriteLine("Error : " + ex);
                    }

                });
            }
        }

        /// <summary>
        /// Works like PickPanCardCommand, but the picker is opened without a type list, so only the
        /// file name test limits what is accepted.
        /// </summary>
        public ICommand PickFSSILicenseCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    try
                    {
                        var file = await CrossFilePicker.Current.PickFile();
                        if (file != null)
                        {
                            if (file.FileName.Contains(".png") || file.FileName.Contains(".jpg") || file.FileName.Contains(".jpeg") || file.FileName.Contains(".pdf"))
                            {

                                // The accepted file goes into FSSI and FSSIFileName in the model,
                                // which are separate from the PAN fields.
                                FSSILicense = file.FileName;
                                var fileData = System.IO.File.ReadAllBytes(file.FilePath);
                                FSSILicenseFileConverted = Convert.ToBase64String(fileData);
                                leadsModel.FSSI = FSSILicenseFileConverted;
                                leadsModel.FSSIFileName = FSSILicense;

                            }
                            else
                            {
                                // A rejected file resets the label and clears the FSSI content and
                                // name in the model.
                                await Application.Current.MainPage.DisplayAlert("Validation Error", "Please select only image or pdf file", "OK");
                                FSSILicense = "Select file";
                                leadsModel.FSSI = string.Empty;
                                leadsModel.FSSIFileName = string.Empty;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error : " + ex);
                    }

                });
            }
        }


        /// <summary>
        /// Gets the AddCommand.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                // The checks run in a fixed order and the first one that fails shows its alert and
                // ends the command; the loading popup is pushed only after all of them pass.
                return new Command(async (s) =>
                {
                    try
                    {
                        // Name was already copied into leadsModel by its setter; this check only
                        // blocks submission while it is null or empty.
                        if (string.IsNullOrEmpty(Name))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter name", "OK");
                            return;
                        }
                        else if (SelectedType == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please select type", "OK");
                            return;
                        }
                        else if (SubTypeSelected == null)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please select sub-type", "OK");
                            return;
                        }
                        else if (string.IsNullOrEmpty(Address))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter address", "OK");
                            return;
                        }
                        else if (string.IsNullOrEmpty(MobileNumber1))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter mobile number1", "OK");
                            return;
                        }
                        else if (MobileNumber1.Length < 10)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter 10 digit mobile number in mobile number 1 field", "OK");
                            return;
                        }
                        else if (!string.IsNullOrEmpty(MobileNumber2) && MobileNumber2.Length < 10)
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter 10 digit mobile number in mobile number 2 field", "OK");
                            return;
                        }
                        else if (string.IsNullOrEmpty(EmailAddress))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter email address", "OK");
                            return;
                        }
                        else if (!Regex.IsMatch(EmailAddress, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase))
                        {
                            await Application.Current.MainPage.DisplayAlert("Validation Error", "Please enter valid email address", "OK");
                            return;
                        }
                        // The loading popup opened here is closed on each branch below once the
                        // outcome is known.
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new LoadingPopup());
                        // The profile is read again for the user id and token; the lead is built
                        // and sent only when at least one profile entry exists.
                        List<UserModel> userdata = LocalManager<UserModel>.Instance.ReadListOfData("userprofile");
                        if (userdata != null && userdata.Count != 0)
                        {
                            // The email is copied into the model only here, because the
                            // EmailAddress setter does not write to leadsModel. PostedDate is
                            // today's date formatted as two-digit day, full month name and
                            // four-digit year.
                            leadsModel.EmailId = EmailAddress;
                            leadsModel.UserId = userdata[0].UserId;
                            leadsModel.CreatedBy = userdata[0].UserId;
                            leadsModel.PostedDate = DateTime.Now.Date.ToString("dd MMMM yyyy");
                            // The API takes a wrapper holding a list of leads, so the single lead
                            // is wrapped here; the same wrapper is queued for sync when offline.
                            var newLead = new LeadListModel
                            {
                                lstLeadViewApiModel = new List<LeadsModel> { leadsModel }
                            };
                            if (Settings.Instance.IsInternetAvailable())
                            {
                                var responseStatus = await APIManager.Instance.AddLead(userdata[0].Token, newLead);
                                // Only the Success status counts as added; any other status code
                                // goes to the failure alert.
                                if (responseStatus.StatusCode == (int)StatusCode.Success)
                                {
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Lead added Successfully", "OK");
                                    // The page is closed by casting the main page to
                                    // MasterDetailPage and its Detail to NavigationPage; the menu
                                    // is hidden, swipe gestures are turned back on, and the
                                    // current page is popped.
                                    var masterPage = Application.Current.MainPage as MasterDetailPage;
                                    var navPage = masterPage.Detail as NavigationPage;
                                    masterPage.IsPresented = false;
                                    masterPage.IsGestureEnabled = true;
                                    await navPage.PopAsync();
                                    // The loading popup is removed after the page is popped, and
                                    // then the lead list is reloaded.
                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    }
                                    leadViewModel.GetListOfLeads();
                                }
                                else
                                {
                                    // On failure the loading popup is removed first so the alert
                                    // is not shown behind it.
                                    if (Settings.Instance.IsPopupStackContains())
                                    {
                                        await Application.Current.MainPage.Navigation.PopPopupAsync();
                                    }
                                    await Application.Current.MainPage.DisplayAlert("Alert", "Something went wrong", "OK");
                                }
                            }
                            else
                            {
                                // Offline, the lead is marked "Pending" and appended to the cached
                                // lead list, so it shows up in the list before it has been sent.
                                var cachedLeads = LocalManager<LeadsModel>.Instance.ReadListOfData("LeadList");
                                if (cachedLeads != null)
                                {
                                    newLead.lstLeadViewApiModel.First().CurrentStatus = "Pending";
                                    cachedLeads.Add(newLead.lstLeadViewApiModel.First());
                                }
                                // Each cached lead, including the new one, is written back under
                                // the same "LeadList" key with SaveData.
                                foreach (var item in cachedLeads)
                                {
                                    LocalManager<LeadsModel>.Instance.SaveData(item, "LeadList");
                                }
                                // The sync record's bsonId is one more than the id of the last
                                // queued record, or 1 for an empty queue; for example, a last id
                                // of 7 gives 8. This relies on the last record holding the highest
                                // id.
                                var records = LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync);
                                newLead.bsonId = records.Count() != 0 ? records.LastOrDefault().bsonId + 1 : 1;
                                // The queued wrapper has the same shape as the online request, so
                                // it can be posted later as it is.
                                LocalManager<LeadListModel>.Instance.SaveData(newLead, Constants.NEW_LEADS_Sync);
                                await Application.Current.MainPage.DisplayAlert("Alert", "Lead added Successfully", "OK");
                                var masterPage = Application.Current.MainPage as MasterDetailPage;
                                var navPage = masterPage.Detail as NavigationPage;
                                masterPage.IsPresented = false;
                                masterPage.IsGestureEnabled = true;
                                await navPage.PopAsync();
                                if (leadViewModel != null)
                                {
                                    leadViewModel.GetListOfLeads();
                                }
                                // Offline, every popup is removed, whereas the online success path
                                // removes only the top one.
                                if (Settings.Instance.IsPopupStackContains())
                                {
                                    await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception during validation or submission closes all popups and is
                        // only logged, so the page stays open with its entered values.
                        if (Settings.Instance.IsPopupStackContains())
                        {
                            await Application.Current.MainPage.Navigation.PopAllPopupAsync();
                        }
                        Console.WriteLine("Error : " + ex);
                    }
                });
            }
        }

        /// <summary>
        /// Opens the suggestion popup with flags (true, false); the specialization command passes
        /// (false, true) and the address command passes none. What each flag selects is decided
        /// inside the popup.
        /// </summary>
        public ICommand OpenPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, true, false));
                });
            }
        }

        public List<ClientListModel> listOfType;
        public List<ClientListModel> ListOfType
        {
            get { return listOfType; }
            set
            {
                listOfType = value;
                OnPropertyChanged("ListOfType");
            }
        }

        /// <summary>
        /// Placeholder text shown until a type is chosen; SelectedTypeFromList replaces it with the
        /// chosen item's Text.
        /// </summary>
        public string typeNameForNewLead = "Type here..";
        public string TypeNameForNewLead
        {
            get
            {
                return typeNameForNewLead;
            }
            set
            {
                typeNameForNewLead = value;
                OnPropertyChanged("TypeNameForNewLead");
            }
        }

        public ClientListModel selectedTypeFromList;
        /// <summary>
        /// The setter reads value.Text first, so it needs a non-null item. It also sets
        /// SelectedType, which writes the type id and text into leadsModel.
        /// </summary>
        public ClientListModel SelectedTypeFromList
        {
            get => selectedTypeFromList;
            set
            {
                selectedTypeFromList = value;
                TypeNameForNewLead = value.Text;
                SelectedType = value;
                OnPropertyChanged(nameof(SelectedTypeFromList));
            }
        }
        public ClientListModel clientForNewOrderSelected;

        /// <summary>
        /// Stores and notifies only; it does not write into leadsModel.
        /// </summary>
        public ClientListModel ClientForNewOrderSelected
        {
            get => clientForNewOrderSelected;
            set
            {
                clientForNewOrderSelected = value;
                OnPropertyChanged(nameof(ClientForNewOrderSelected));
            }
        }

        /// <summary>
        /// Opens the same suggestion popup in specialization mode; a choice comes back through
        /// SelectedDoctorSpecializationFromList.
        /// </summary>
        public ICommand OpenDoctorSpecializationPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this, false, true));
                });
            }
        }
        public List<ClientListModel> listOfDoctorSpecialization;
        public List<ClientListModel> ListOfDoctorSpecialization
        {
            get { return listOfDoctorSpecialization; }
            set
            {
                listOfDoctorSpecialization = value;
                OnPropertyChanged("ListOfDoctorSpecialization");
            }
        }

        /// <summary>
        /// Placeholder text until a specialization is chosen.
        /// </summary>
        public string doctorSpecializationNameForNewLeadName = "Type here..";
        public string DoctorSpecializationNameForNewLead
        {
            get
            {
                return doctorSpecializationNameForNewLeadName;
            }
            set
            {
                doctorSpecializationNameForNewLeadName = value;
                OnPropertyChanged("DoctorSpecializationNameForNewLead");
            }
        }

        public ClientListModel selectedDoctorSpecializationFromList;
        /// <summary>
        /// Needs a non-null item because value.Text is read. It writes only the specialization's
        /// Value into the model, as SpecializationId.
        /// </summary>
        public ClientListModel SelectedDoctorSpecializationFromList
        {
            get => selectedDoctorSpecializationFromList;
            set
            {
                selectedDoctorSpecializationFromList = value;
                DoctorSpecializationNameForNewLead = value.Text;
                leadsModel.SpecializationId = value.Value;
                OnPropertyChanged(nameof(SelectedDoctorSpecializationFromList));
            }
        }

        public string name;
        /// <summary>
        /// Every change to the name is copied into leadsModel.Name straight away, so the model
        /// always holds the current text.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
                leadsModel.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public List<AlongWithUserList> listOfSubType;
        /// <summary>
        /// A non-empty list selects the item whose Value is 2, or null if there is none; a null or
        /// empty list leaves the current selection unchanged.
        /// </summary>
        public List<AlongWithUserList> ListOfSubType
        {
            get { return listOfSubType; }
            set
            {
                listOfSubType = value;
                if (value != null && value.Count > 0)
                {
                    SubTypeSelected = listOfSubType.Where(x => x.Value == 2).FirstOrDefault();
                }
                OnPropertyChanged("ListOfSubType");
            }
        }
        public AlongWithUserList subTypeSelected;
        /// <summary>
        /// Once listOfSubType is set, the getter returns the Value 2 item from it and ignores the
        /// stored field; the field is returned only while the list is null. The setter updates the
        /// model and the display name only for a non-null value.
        /// </summary>
        public AlongWithUserList SubTypeSelected
        {
            get
            {
                if (listOfSubType != null)
                {
                    return listOfSubType.Where(x => x.Value == 2).FirstOrDefault();
                }
                return subTypeSelected;
            }
            set
            {
                subTypeSelected = value;
                if (value != null)
                {
                    leadsModel.LeadSubTypeId = value.Value;
                    leadsModel.LeadSubType = value.Text;
                    SubTypeNameForNewLead = value.Text;
                }

                OnPropertyChanged("SubTypeSelected");
            }
        }

        public string subTypeNameForNewLead;
        /// <summary>
        /// Display text for the sub-type, filled in by the SubTypeSelected setter.
        /// </summary>
        public string SubTypeNameForNewLead
        {
            get
            {
                return subTypeNameForNewLead;
            }
            set { subTypeNameForNewLead = value; OnPropertyChanged("SubTypeNameForNewLead"); }
        }

        public string placeId;
        /// <summary>
        /// A non-null place id starts a coordinate lookup. Because that call is async void, the
        /// latitude and longitude reach leadsModel only when the lookup finishes, after this setter
        /// has returned.
        /// </summary>
        public string PlaceId
        {
            get => placeId;
            set
            {
                placeId = value;
                if (value != null)
                {
                    GoogleLatLongAddresses(value);
                }
                OnPropertyChanged(nameof(PlaceId));
            }
        }
        public string address;
        /// <summary>
        /// Stored and notified only; AddCommand requires it to be non-empty before submitting.
        /// </summary>
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                address = value;
                OnPropertyChanged("Address");
            }
        }

        /// <summary>
        /// Uses the location of the first result only; a null or empty response leaves the model's
        /// earlier coordinates as they were.
        /// </summary>
        private async void GoogleLatLongAddresses(string value)
        {
            var response = await APIManager.Instance.GoogleLatLongAddresses(value);
            if (response != null && response.Count > 0)
            {
                leadsModel.Latitude = response[0].geometry.location.lat;
                leadsModel.Longitude = response[0].geometry.location.lng;
            }
        }

        public string pincode;
        /// <summary>
        /// Copied into leadsModel.PinCode on every change.
        /// </summary>
        public string Pincode
        {
            get
            {
                return pincode;
            }
            set
            {
                pincode = value;
                leadsModel.PinCode = value;
                OnPropertyChanged("Pincode");
            }
        }

        /// <summary>
        /// Default label for the PAN file picker, restored when a picked file is rejected.
        /// </summary>
        public string pANCardFile = "Select file";
        public string PANCardFile
        {
            get
            {
                return pANCardFile;
            }
            set
            {
                pANCardFile = value;
                OnPropertyChanged("PANCardFile");
            }
        }
        /// <summary>
        /// Base64 content of the accepted PAN file, also copied into leadsModel.PAN by the pick
        /// command.
        /// </summary>
        public string pANCardFileConverted;
        public string PANCardFileConverted
        {
            get
            {
                return pANCardFileConverted;
            }
            set
            {
                pANCardFileConverted = value;
                OnPropertyChanged("PANCardFileConverted");
            }
        }
        public string pannumber;
        /// <summary>
        /// Values longer than 10 characters are refused: the field keeps its previous value, but
        /// OnPropertyChanged still fires so the bound entry shows the old text again. Typing an
        /// 11th character therefore reverts to the first 10. Only accepted values reach leadsModel,
        /// and value.Length needs a non-null value.
        /// </summary>
        public string PANNumber
        {
            get
            {
                return pannumber;
            }
            set
            {
                if (value.Length > 10)
                {
                    pannumber = PANNumber;
                }
                else
                {
                    pannumber = value;
                    leadsModel.PanNumber = value;
                }
                OnPropertyChanged("PANNumber");
            }
        }

        public string fSSILicensefileconverted;
        /// <summary>
        /// Base64 content of the accepted FSSI file, mirrored in leadsModel.FSSI.
        /// </summary>
        public string FSSILicenseFileConverted
        {
            get
            {
                return fSSILicensefileconverted;
            }
            set
            {
                fSSILicensefileconverted = value;
                OnPropertyChanged("FSSILicenseFileConverted");
            }
        }
        public string fSSILicense = "Select file";
        /// <summary>
        /// Default label for the FSSI picker, reset when a picked file is rejected.
        /// </summary>
        public string FSSILicense
        {
            get
            {
                return fSSILicense;
            }
            set
            {
                fSSILicense = value;
                OnPropertyChanged("FSSILicense");
            }
        }
        public string fSSILicenseNumber = null;
        /// <summary>
        /// Same pattern as PANNumber with a limit of 14 characters: a longer value is refused, the
        /// old text is shown again, and only accepted values are written to leadsModel.FSSINumber.
        /// </summary>
        public string FSSILicenseNumber
        {
            get { return fSSILicenseNumber; }
            set
            {
                if (value.Length > 14)
                {
                    fSSILicenseNumber = FSSILicenseNumber;
                }
                else
                {
                    fSSILicenseNumber = value;
                    leadsModel.FSSINumber = value;
                }
                OnPropertyChanged("FSSILicenseNumber");
            }
        }


        public DateTime? expiryDate = DateTime.Now;
        /// <summary>
        /// The initial current time stays in this field only; leadsModel.FSSIExpiryDate is written
        /// only when the setter runs, and value.Value needs a non-null date.
        /// </summary>
        public DateTime? ExpiryDate
        {
            get
            {
                return expiryDate;
            }
            set
            {
                expiryDate = value;
                leadsModel.FSSIExpiryDate = value.Value;
                OnPropertyChanged("ExpiryDate");
            }
        }

        public DateTime? _minimumExpiryDate = DateTime.Now;
        /// <summary>
        /// Starts at the current time, like ExpiryDate; it is stored and notified only and is not
        /// copied into the model.
        /// </summary>
        public DateTime? MinimumExpiryDate
        {
            get
            {
                return _minimumExpiryDate;
            }
            set
            {
                _minimumExpiryDate = value;
                OnPropertyChanged("MinimumExpiryDate");
            }
        }

        public string mobileNumber1;
        /// <summary>
        /// Limited to 10 characters in the same way as PANNumber; with the length check in
        /// AddCommand, a submitted value has exactly 10 characters.
        /// </summary>
        public string MobileNumber1
        {
            get
            {
                return mobileNumber1;
            }
            set
            {
                if (value.ToString().Length > 10)
                {
                    mobileNumber1 = MobileNumber1;
                }
                else
                {
                    mobileNumber1 = value;
                    leadsModel.Mobile1 = value.ToString();
                }
                OnPropertyChanged("MobileNumber1");
            }
        }
        public string mobileNumber2;
        /// <summary>
        /// Same 10-character limit as MobileNumber1; AddCommand accepts it empty or with exactly 10
        /// characters.
        /// </summary>
        public string MobileNumber2
        {
            get
            {
                return mobileNumber2;
            }
            set
            {
                if (value.ToString().Length > 10)
                {
                    mobileNumber2 = MobileNumber2;
                }
                else
                {
                    mobileNumber2 = value;
                    leadsModel.Mobile2 = value.ToString();
                }
                OnPropertyChanged("MobileNumber2");
            }
        }
        public string landlinenumber;
        /// <summary>
        /// No length limit; each change is copied into leadsModel.Landline.
        /// </summary>
        public string Landlinenumber
        {
            get
            {
                return landlinenumber;
            }
            set
            {
                landlinenumber = value;
                leadsModel.Landline = value.ToString();
                OnPropertyChanged("Landlinenumber");
            }
        }
        public string emailAddress;
        /// <summary>
        /// Held only here until AddCommand validates it and copies it into leadsModel.EmailId.
        /// </summary>
        public string EmailAddress
        {
            get
            {
                return emailAddress;
            }
            set
            {
                emailAddress = value;
                OnPropertyChanged("EmailAddress");
            }
        }

        /// <summary>
        /// The address popup opens only when the device is online; offline, the command does
        /// nothing.
        /// </summary>
        public ICommand OpenAddressPopUpCommand
        {
            get
            {
                return new Command(async (s) =>
                {
                    if (Settings.Instance.IsInternetAvailable())
                    {
                        await Application.Current.MainPage.Navigation.PushPopupAsync(new SuggetionListPopup(this));
                    }
                });
            }
        }

        public ClientListModel selectedType;
        /// <summary>
        /// For a non-null value the setter writes the type id and text into leadsModel; null
        /// changes the model not at all, and AddCommand then refuses to submit.
        /// </summary>
        public ClientListModel SelectedType
        {
            get => selectedType;
            set
            {
                selectedType = value;
                if (value != null)
                {
                    leadsModel.LeadTypeId = value.Value;
                    leadsModel.LeadType = value.Text;
                }
                OnPropertyChanged(nameof(SelectedType));
            }
        }

        public AlongWithUserList selectedSuggestedDistributor;
        /// <summary>
        /// Set by SuggestedDistributorListSelected when the chosen text matches an entry in
        /// SuggestedDistributorList.
        /// </summary>
        public AlongWithUserList SelectedSuggestedDistributor
        {
            get
            {
                return selectedSuggestedDistributor;
            }
            set
            {
                selectedSuggestedDistributor = value;
                OnPropertyChanged("SelectedSuggestedDistributor");
            }
        }


        /// <summary>
        /// Gets/Sets the SuggestedDistributorList instance
        /// </summary>
        public List<AlongWithUserList> SuggestedDistributorList { get; set; }

        /// <summary>
        /// Gets/Sets the SuggestedDistributorListSelected instance
        /// </summary>
        public object SuggestedDistributorListSelected
        {
            // The value is held in SuggestedDistributorListSelectedProperty. Matching runs only
            // through this CLR setter, and a binding that writes through SetValue skips it; the
            // first entry whose Text equals value.ToString() is chosen, and no match leaves the
            // previous choice.
            get
            {
                return GetValue(SuggestedDistributorListSelectedProperty);
            }
            set
            {
                SetValue(SuggestedDistributorListSelectedProperty, value);
                if (value != null)
                {
                    if (SuggestedDistributorList != null && SuggestedDistributorList.Count > 0)
                    {
                        var code = SuggestedDistributorList.Where(s => s.Text == value.ToString()).FirstOrDefault();
                        if (code != null)
                        {
                            SelectedSuggestedDistributor = code;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets the SuggestedDistributorSearchList instance
        /// </summary>
        public ObservableCollection<string> SuggestedDistributorSearchList
        {
            // Read from the bindable property; it is refilled in place by
            // SuggestedDistributorNamePropertyChanged.
            get
            {
                return (ObservableCollection<string>)GetValue(SuggestedDistributorSearchListProperty);
            }
            set
            {
                SetValue(SuggestedDistributorSearchListProperty, value);
            }
        }
        /// <summary>
        /// Gets/Sets the SuggestedDistributorName instance
        /// </summary>
        public string SuggestedDistributorName
        {
            // Setting this runs SuggestedDistributorNamePropertyChanged through SetValue whenever
            // the value actually changes.
            get
            {
                return (string)GetValue(SuggestedDistributorNameTextProperty);
            }
            set
            {
                SetValue(SuggestedDistributorNameTextProperty, value);
                OnPropertyChanged("AddStockItemName");
            }
        }

        /// <summary>
        /// Case-insensitive "contains" filter followed by an alphabetical sort; for "ab" over
        /// {"Cab", "abc", "xyz"} the result is {"abc", "Cab"}.
        /// </summary>
        public Func<string, ICollection<string>, ICollection<string>> SortingAlgorithm { get; } =
        (text, values) => values.Where(x => x.ToLower().Contains(text.ToLower())).OrderBy(x => x).ToList();

        /// <summary>
        /// Clears the search list and refills it with entries from the static
        /// suggesteddistributordetails that contain the new text, ignoring case.
        /// newvalue.ToString() needs a non-null new value, and each Add raises its own collection
        /// change.
        /// </summary>
        private static void SuggestedDistributorNamePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var baseViewViewModel = (NewLeadViewModel)bindable;
            string search = newvalue.ToString();
            baseViewViewModel.SuggestedDistributorSearchList.Clear();
            List<string> result = suggesteddistributordetails.Where(w => w.ToLower().Contains(search.ToLower())).ToList();
            if (result.Count != 0)
            {
                foreach (var data in result)
                {
                    baseViewViewModel.SuggestedDistributorSearchList.Add(data);
                }
            }
        }

        /// <summary>
        /// Static, so it is shared by all instances; it starts empty, which leaves the search list
        /// empty until the array is replaced.
        /// </summary>
        public static string[] suggesteddistributordetails = { };
        public static readonly BindableProperty SuggestedDistributorListSelectedProperty = BindableProperty.Create("SuggestedDistributorListSelected", typeof(object), typeof(NewLeadViewModel), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The default collection is created once, when the property is registered, so every
        /// instance that never assigns its own list reads and clears the same collection.
        /// </summary>
        public static readonly BindableProperty SuggestedDistributorSearchListProperty = BindableProperty.Create("SuggestedDistributorSearchList", typeof(ObservableCollection<string>), typeof(NewLeadViewModel), new ObservableCollection<string>(), BindingMode.TwoWay, null, null, null, null, null);
        /// <summary>
        /// Registers SuggestedDistributorNamePropertyChanged as the change callback, which is what
        /// links typing a name to filtering the search list.
        /// </summary>
        public static readonly BindableProperty SuggestedDistributorNameTextProperty = BindableProperty.Create("SuggestedDistributorName", typeof(string), typeof(NewLeadViewModel), null, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(SuggestedDistributorNamePropertyChanged), null, null, null);



        /// <summary>
        /// Gets/Sets the DoctorSpecializationList instance
        /// </summary>
        public List<ClientListModel> DoctorSpecializationList { get; set; }

        /// <summary>
        /// Gets/Sets the DoctorSpecializationListSelected instance
        /// </summary>
        public object DoctorSpecializationListSelected
        {
            get
            {
                return GetValue(DoctorSpecializationListSelectedProperty);
            }
            set
            {
                SetValue(DoctorSpecializationListSelectedProperty, value);
                if (value != null)
                {
                    if (DoctorSpecializationList != null && DoctorSpecializationList.Count > 0)
                    {
                        var code = DoctorSpecializationList.Where(s => s.Text == value.ToString()).FirstOrDefault();
                    }
                }
            }
        }

        /// <summary>
        /// Gets/Sets the DoctorSpecializationSearchList instance
        /// </summary>
        public ObservableCollection<string> DoctorSpecializationSearchList
        {
            // Refilled in place by DoctorSpecializationNamePropertyChanged when
            // DoctorSpecializationName changes.
            get
            {
                return (ObservableCollection<string>)GetValue(DoctorSpecializationSearchListProperty);
            }
            set
            {
                SetValue(DoctorSpecializationSearchListProperty, value);
            }
        }
        /// <summary>
        /// Gets/Sets the DoctorSpecializationName instance
        /// </summary>
        public string DoctorSpecializationName
        {
            // Setting this runs DoctorSpecializationNamePropertyChanged through SetValue when the
            // value changes.
            get
            {
                return (string)GetValue(DoctorSpecializationNameTextProperty);
            }
            set
            {
                SetValue(DoctorSpecializationNameTextProperty, value);
                OnPropertyChanged("AddStockItemName");
            }
        }



        /// <summary>
        /// Same filtering as the distributor callback, over the static doctorspecializationdetails
        /// array; it needs a non-null new value.
        /// </summary>
        private static void DoctorSpecializationNamePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var baseViewViewModel = (NewLeadViewModel)bindable;
            string search = newvalue.ToString();
            baseViewViewModel.DoctorSpecializationSearchList.Clear();
            List<string> result = doctorspecializationdetails.Where(w => w.ToLower().Contains(search.ToLower())).ToList();
            if (result.Count != 0)
            {
                foreach (var data in result)
                {
                    baseViewViewModel.DoctorSpecializationSearchList.Add(data);
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances; while it is empty every search gives an empty list.
        /// </summary>
        public static string[] doctorspecializationdetails = { };
        public static readonly BindableProperty DoctorSpecializationListSelectedProperty = BindableProperty.Create("DoctorSpecializationListSelected", typeof(object), typeof(NewLeadViewModel), null, BindingMode.TwoWay, null, null, null, null, null);

        /// <summary>
        /// The default collection is a single instance shared by every view model that does not set
        /// its own.
        /// </summary>
        public static readonly BindableProperty DoctorSpecializationSearchListProperty = BindableProperty.Create("DoctorSpecializationSearchList", typeof(ObservableCollection<string>), typeof(NewLeadViewModel), new ObservableCollection<string>(), BindingMode.TwoWay, null, null, null, null, null);
        public static readonly BindableProperty DoctorSpecializationNameTextProperty = BindableProperty.Create("DoctorSpecializationName", typeof(string), typeof(NewLeadViewModel), null, BindingMode.TwoWay, null, new BindableProperty.BindingPropertyChangedDelegate(DoctorSpecializationNamePropertyChanged), null, null, null);

        /// <summary>
        /// IsValid becomes true only when Errors is empty, and the errors-changed event is then
        /// raised for the property. When no name is passed, the caller's member name is used.
        /// </summary>
        public override void ValidateProperty([CallerMemberName] string propertyName = null)
        {

            IsValid = Errors.Any() == false;
            RaiseErrorsChanged(propertyName);
        }
        #endregion
    }
}
