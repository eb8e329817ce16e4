/*
 * Carries a user name and an OTP type, with a flag that tells whether the user is valid.
 */
namespace ZenreVo.Models
{
    public partial class SendOTPModel
    {
        public string UserName { get; set; }

        public long? OTPType { get; set; }

        public bool IsValidUser { get; set; }
    }
}
