/*
 * Drives the leads screens end to end through the AppRun harness against an in-process backend
 * store. Each test signs in, opens the leads list or the new-lead form and fills it as a user
 * would. It then checks both the view models and the records the backend stored.
 * Connectivity.NetworkAccess is switched inside tests to reach the offline paths, where the app
 * reads lists saved on the phone and queues new leads under Constants.NEW_LEADS_Sync. The Submits
 * helper pairs a tap on ADD with the single validation alert it must raise.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Backend;
using Plugin.FilePicker;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xunit;
using ZenreVo.Helper;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using static Backend.Store;

namespace ZenreVo.Tests
{
    public class LeadsTests
    {
        [Fact]
        public async Task Lead_list_shows_the_users_leads_filters_by_status_and_offline_shows_the_stored_list()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var leads = await run.OpenLeads();

                Assert.Equal(new[] { "Chakan Feed Traders", "Wagholi Agro Mart", "Kothrud Pet Clinic" }, leads.LeadsList.Select(l => l.Name));
                var wagholi = leads.LeadsList.Single(l => l.Name == "Wagholi Agro Mart");
                Assert.Equal(("Retailer", "Pharmacy", "Pending", "01 June 2025", "9823022222"),
                    (wagholi.LeadType, wagholi.LeadSubType, wagholi.CurrentStatus, wagholi.PostedDate, wagholi.Mobile1));
                // The status choices load separately from the leads, so the test waits for
                // StatusList before reading it.
                await AppRun.WaitFor(() => leads.StatusList != null);
                Assert.Equal(new[] { "All", "Approved", "Pending", "Rejected" }, leads.StatusList.Select(s => s.Text));

                // Setting StatusSelected triggers the reload. With Rejected selected, the three
                // leads shrink to one, which the wait on Count == 1 detects.
                leads.StatusSelected = leads.StatusList.Single(s => s.Text == "Rejected");
                await AppRun.WaitFor(() => leads.LeadsList.Count == 1);
                Assert.Equal("Chakan Feed Traders", leads.LeadsList.Single().Name);

                // Offline the menu shows the last unfiltered list, stored on the phone.
                Connectivity.NetworkAccess = NetworkAccess.None;
                // Rejected was still selected before going offline, yet the reopened list holds
                // all 3 leads, including an Approved one. This shows the phone keeps the
                // unfiltered list, not the last filtered result.
                var offline = await run.OpenLeads();
                Assert.Equal(3, offline.LeadsList.Count);
                Assert.Contains(offline.LeadsList, l => l.Name == "Kothrud Pet Clinic" && l.CurrentStatus == "Approved");
            });
        }

        [Fact]
        public async Task New_lead_sends_the_entered_data_and_the_picked_address_position_and_the_list_shows_it()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var leads = await run.OpenLeads();
                var form = await run.OpenNewLead(leads);

                form.Name = "Aundh Vet Hospital";
                // Each popup command opens a list popup, and TapRow picks the row whose text
                // matches. That sets the type to Doctor here and the specialization to Surgery two
                // lines below.
                form.OpenPopUpCommand.Execute(null);
                AppRun.TapRow("Doctor");
                form.OpenDoctorSpecializationPopUpCommand.Execute(null);
                AppRun.TapRow("Surgery");
                await AppRun.PickAddress(form, "baner", "Baner Road, Baner, Pune, Maharashtra, India");
                form.Pincode = "411045";
                form.MobileNumber1 = "9876501234";
                form.MobileNumber2 = "9876501235";
                form.EmailAddress = "aundh.vet@example.com";
                form.PANNumber = "ABCPE1234K";
                var pan = AppRun.DataFile("pan-card.pdf", "%PDF-1.4 pan");
                // NextFile sets what the fake picker returns on the next pick. The form keeps only
                // the file name for display, as the next assertion shows.
                CrossFilePicker.Current.NextFile = pan;
                form.PickPanCardCommand.Execute(null);
                Assert.Equal("pan-card.pdf", form.PANCardFile);
                CrossFilePicker.Current.NextFile = AppRun.DataFile("licence.jpg", "jpeg bytes");
                form.PickFSSILicenseCommand.Execute(null);
                Assert.Equal("licence.jpg", form.FSSILicense);

                form.AddCommand.Execute(null);
                // The test waits for both the return to the list page and the fourth lead, because
                // saving, leaving the form and reloading the list all finish after the command
                // returns.
                await AppRun.WaitFor(() => run.CurrentPage is LeadsDetailPage && leads.LeadsList.Count == 4);

                Assert.Contains(("Alert", "Lead added Successfully"), Platform.Phone.Alerts);
                var stored = run.Backend.GetStore().All("leads").Last();
                // These ids are what the selections map to: user 1, type 1 for Doctor, sub-type 2,
                // and specialization 2 for Surgery. No sub-type is chosen in this test, so 2 is
                // the one the form fills in by itself.
                Assert.Equal(("Aundh Vet Hospital", 1L, 1L, 2L, 2L), (Str(stored["name"]), Long(stored["userId"]), Long(stored["leadTypeId"]), Long(stored["leadSubTypeId"]), Long(stored["specializationId"])));
                // No position is typed into the form. The latitude and longitude can only come
                // from the address picked above, so this checks that PickAddress carried its
                // position into the request.
                Assert.Equal((18.5590m, 73.7868m), (Dec(stored["latitude"]), Dec(stored["longitude"])));
                Assert.Equal(("9876501234", "9876501235", "aundh.vet@example.com", "411045", "ABCPE1234K"),
                    (Str(stored["mobile1"]), Str(stored["mobile2"]), Str(stored["emailId"]), Str(stored["pinCode"]), Str(stored["panNumber"])));
                // The PAN file travels as its name plus its bytes in Base64, compared against the
                // bytes DataFile wrote. For the licence, only the name is checked.
                Assert.Equal(("pan-card.pdf", Convert.ToBase64String(File.ReadAllBytes(pan)), "licence.jpg"),
                    (Str(stored["panFileName"]), Str(stored["pan"]), Str(stored["fssiFileName"])));
                // The new lead must appear at the top of the reloaded list. Its sub-type shows as
                // Pharmacy, the name of sub-type 2.
                var shown = leads.LeadsList.First();
                Assert.Equal(("Aundh Vet Hospital", "Doctor", "Pharmacy", "Pending", "9876501234"),
                    (shown.Name, shown.LeadType, shown.LeadSubType, shown.CurrentStatus, shown.Mobile1));
            });
        }

        [Fact]
        public async Task New_lead_refuses_each_missing_or_malformed_field_and_files_other_than_images_or_pdf_and_closes_its_popup_on_the_servers_refusal()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var leads = await run.OpenLeads();
                var form = await run.OpenNewLead(leads);

                // Each step fills one more field, so the reported error moves on to the next check
                // in a fixed order.
                await Submits(form, "Please enter name");
                form.Name = "Aundh Vet Hospital";
                await Submits(form, "Please select type");
                form.OpenPopUpCommand.Execute(null);
                AppRun.TapRow("Doctor");
                await Submits(form, "Please enter address");
                form.Address = "Baner Road, Baner, Pune, Maharashtra, India";
                await Submits(form, "Please enter mobile number1");
                form.MobileNumber1 = "98765";
                await Submits(form, "Please enter 10 digit mobile number in mobile number 1 field");
                form.MobileNumber1 = "9876501234";
                form.MobileNumber2 = "98765";
                await Submits(form, "Please enter 10 digit mobile number in mobile number 2 field");
                // Mobile number 2 is optional: once cleared, validation moves on to the email
                // instead of rejecting it.
                form.MobileNumber2 = "";
                await Submits(form, "Please enter email address");
                form.EmailAddress = "aundh.vet@example";
                await Submits(form, "Please enter valid email address");
                // The server refuses a mobile number that is not all digits; the loading popup closes.
                form.EmailAddress = "aundh.vet@example.com";
                form.MobileNumber1 = "98765-0123";
                // These inputs pass every check on the phone, so the request reaches the backend,
                // which refuses the hyphenated mobile number.
                Assert.Equal(("Alert", "Something went wrong"), await AppRun.AlertAfter(form.AddCommand));
                await AppRun.PopupsClosed();
                // The store still holds 4 leads, the same count the offline test sees when nothing
                // was sent, so the refused lead was not saved. The form also stays the current
                // page.
                Assert.Equal(4, run.Backend.GetStore().All("leads").Count());
                Assert.Same(form, run.CurrentPage.BindingContext);

                CrossFilePicker.Current.NextFile = AppRun.DataFile("pan-card.pdf", "%PDF-1.4 pan");
                form.PickPanCardCommand.Execute(null);
                // A valid PDF is picked first, so the refused .docx shows the label returning to
                // Select file rather than keeping the earlier pick.
                CrossFilePicker.Current.NextFile = AppRun.DataFile("pan-card.docx", "doc");
                form.PickPanCardCommand.Execute(null);
                Assert.Equal(("Validation Error", "Please select only image or pdf file"), Platform.Phone.Alerts.Last());
                Assert.Equal("Select file", form.PANCardFile);
                CrossFilePicker.Current.NextFile = AppRun.DataFile("licence.txt", "text");
                form.PickFSSILicenseCommand.Execute(null);
                Assert.Equal(("Validation Error", "Please select only image or pdf file"), Platform.Phone.Alerts.Last());
                Assert.Equal("Select file", form.FSSILicense);

                // With no sub-type to take from the server's list, the form asks for one.
                lock (run.Backend.GetStore().Sync)
                {
                    // The removal runs under the store's Sync lock, so it cannot interleave with
                    // other code holding that lock.
                    run.Backend.GetStore().Section("clientSubTypes").Remove(run.Backend.GetStore().Find("clientSubTypes", 2));
                }
                // A fresh form is opened because the sub-type is filled from the server's list
                // when the form loads. With sub-type 2 gone, nothing fills it and validation asks
                // for one.
                form = await run.OpenNewLead(leads);
                form.Name = "Aundh Vet Hospital";
                form.OpenPopUpCommand.Execute(null);
                AppRun.TapRow("Doctor");
                await Submits(form, "Please select sub-type");
            });
        }

        [Fact]
        public async Task New_lead_offline_is_queued_shown_as_pending_and_the_form_takes_its_lists_from_the_phone()
        {
            await AppRun.Use(async run =>
            {
                await run.SignIn();
                var leads = await run.OpenLeads();
                var form = await run.OpenNewLead(leads);
                // The address is picked while still online, because the address search needs a
                // connection, as checked near the end of this test.
                await AppRun.PickAddress(form, "market", "Market Yard, Gultekdi, Pune, Maharashtra, India");

                Connectivity.NetworkAccess = NetworkAccess.None;
                form.Name = "Gultekdi Agro Store";
                form.OpenPopUpCommand.Execute(null);
                AppRun.TapRow("Retailer");
                form.MobileNumber1 = "9876509999";
                form.EmailAddress = "gultekdi.agro@example.com";
                form.AddCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is LeadsDetailPage && leads.LeadsList.Count == 4);

                Assert.Contains(("Alert", "Lead added Successfully"), Platform.Phone.Alerts);
                // The store still holds 4 leads, so the offline add reached only the phone's queue
                // and the shown list, not the backend.
                Assert.Equal(4, run.Backend.GetStore().All("leads").Count());
                var shown = leads.LeadsList.Single(l => l.Name == "Gultekdi Agro Store");
                Assert.Equal(("Retailer", "Pharmacy", "Pending"), (shown.LeadType, shown.LeadSubType, shown.CurrentStatus));
                var queued = LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync).Single().lstLeadViewApiModel.Single();
                // The queued entry keeps latitude and longitude as doubles from the address picked
                // online. Type 2 is Retailer, and sub-type 2 is the default one.
                Assert.Equal(("Gultekdi Agro Store", 2L, 2L, 18.4886, 73.8656), (queued.Name, queued.LeadTypeId, queued.LeadSubTypeId, queued.Latitude, queued.Longitude));

                // A form opened offline has the lists stored on the phone; the address search needs a connection.
                form = await run.OpenNewLead(leads);
                // Offline, the form still fills its type list, default sub-type and specialization
                // list from data saved on the phone.
                Assert.Equal(new[] { "Doctor", "Retailer", "Distributor" }, form.ListOfType.Select(t => t.Text));
                Assert.Equal("Pharmacy", form.SubTypeNameForNewLead);
                form.OpenDoctorSpecializationPopUpCommand.Execute(null);
                AppRun.TapRow("Surgery");
                Assert.Equal("Surgery", form.DoctorSpecializationNameForNewLead);
                form.OpenAddressPopUpCommand.Execute(null);
                // With no connection, the address popup command opens nothing.
                Assert.Empty(PopupNavigation.Instance.PopupStack);

                // The queued entry is what the upload on reconnect sends.
                Connectivity.NetworkAccess = NetworkAccess.Internet;
                var token = LocalManager<UserModel>.Instance.ReadListOfData("userprofile")[0].Token;
                // The upload is called directly with the queued entry and the stored token. This
                // proves the queued data is a complete request that the server accepts and stores
                // last.
                var sent = await APIManager.Instance.AddLead(token, LocalManager<LeadListModel>.Instance.ReadListOfData(Constants.NEW_LEADS_Sync).Single());
                Assert.Equal(200, sent.StatusCode);
                Assert.Equal("Gultekdi Agro Store", Str(run.Backend.GetStore().All("leads").Last()["name"]));
            });
        }

        /// <summary>Taps ADD and waits for the form's one alert.</summary>
        static async Task Submits(NewLeadViewModel form, string message)
        {
            // AlertAfter runs the command and returns the alert it raises, whose title must be
            // Validation Error.
            Assert.Equal(("Validation Error", message), await AppRun.AlertAfter(form.AddCommand));
        }
    }
}
