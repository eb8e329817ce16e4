/*
 * Drives the account screens end to end through their view models on a fresh app run: registering
 * a new user and resetting a forgotten password. Each test starts the app on the login page, runs
 * a command, waits for the next page, fills the form and checks the alert text. The backend
 * store's records are checked too. The reset is proved by logging in through APIManager with the
 * old and the new password.
 */
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using ZenreVo.Views;
using Backend;
using static Backend.Store;

namespace ZenreVo.Tests
{
    public class AccountTests
    {
        [Fact]
        public async Task New_user_is_registered_once_and_a_missing_field_or_foreign_email_is_refused()
        {
            await AppRun.Use(async run =>
            {
                run.Start();
                ((LoginViewModel)run.CurrentPage.BindingContext).NewUserCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is CreateNewUserPage);
                var form = (CreateNewUserViewModel)run.CurrentPage.BindingContext;

                form.UserId = "E1001";
                form.UserName = "Asha";
                // With id and name set but no email, submit is refused as incomplete. The next two
                // submits add an email outside the evtera domain, then one with no @.
                await Submit(form, "All fields are mandatory");
                form.EmailId = "asha@example.com";
                await Submit(form, "You can only register with valid evtera email Id");
                form.EmailId = "asha at evtera.com";
                await Submit(form, "Please enter valid email address");

                form.EmailId = "asha@evtera.com";
                // Once accepted, the app goes back to the login page, and exactly one
                // registrations record holds the id and email entered.
                await Submit(form, "Password has been send to your register email id.");
                await AppRun.WaitFor(() => run.CurrentPage is LoginView);
                var stored = run.Backend.GetStore().All("registrations").Single();
                Assert.Equal("E1001", Str(stored["userId"]));
                Assert.Equal("asha@evtera.com", Str(stored["emailId"]));

                ((LoginViewModel)run.CurrentPage.BindingContext).NewUserCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is CreateNewUserPage);
                form = (CreateNewUserViewModel)run.CurrentPage.BindingContext;
                form.UserId = "E1001";
                form.UserName = "Asha";
                form.EmailId = "asha@evtera.com";
                // Registering the same id and email again is refused, and the store still holds a
                // single registration.
                await Submit(form, "Unable to confirm");
                Assert.Single(run.Backend.GetStore().All("registrations"));
            });
        }

        [Fact]
        public async Task Forgot_password_resets_it_with_the_one_time_code_and_refuses_a_wrong_code()
        {
            await AppRun.Use(async run =>
            {
                run.Start();
                ((LoginViewModel)run.CurrentPage.BindingContext).ForgotPasswordCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is ForgotPasswordPage);
                var form = (ForgotPasswordViewModel)run.CurrentPage.BindingContext;

                form.UserName = "demo";
                form.SendOTPCommand.Execute(null);
                await AppRun.WaitFor(() => form.IsOTPStep);
                // The one-time code is read from the backend's record for the user with userId 1,
                // where sending the code stored it.
                var code = Str(run.Backend.GetStore().Find("users", 1, "userId")["otp"]);

                // Picks a code sure to differ from the real one. If the stored code is 111111 it
                // sends 222222; otherwise it sends 111111.
                form.OTP = code == "111111" ? "222222" : "111111";
                form.ValidateOTPCommand.Execute(null);
                // This waits for the count to reach 1 and reads index 0, so it relies on no
                // earlier alert in this run.
                await AppRun.WaitFor(() => Platform.Phone.Alerts.Count == 1);
                Assert.Equal("Invalid OTP", Platform.Phone.Alerts[0].Message);
                Assert.False(form.IsPasswordStep);

                form.OTP = code;
                form.ValidateOTPCommand.Execute(null);
                await AppRun.WaitFor(() => form.IsPasswordStep);
                form.Password = "fresh456";
                form.ResetPasswordCommand.Execute(null);
                await AppRun.WaitFor(() => run.CurrentPage is LoginView);

                // After the reset the old password no longer gets status 200, and the new one
                // does.
                Assert.NotEqual(200, (await APIManager.Instance.Login(new UserModel { UserName = "demo", Password = "demo123" })).StatusCode);
                Assert.Equal(200, (await APIManager.Instance.Login(new UserModel { UserName = "demo", Password = "fresh456" })).StatusCode);
            });
        }

        /// <summary>Taps submit and waits for the alert it shows.</summary>
        static async Task Submit(CreateNewUserViewModel form, string message)
        {
            Assert.Equal(message, (await AppRun.AlertAfter(form.SubmitBtnComand)).Message);
        }
    }
}
