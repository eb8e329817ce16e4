/*
 * Pairs a user id, held as text, with whether the OTP passed.
 */
namespace ZenreVo.Models
{
  public partial class ValidateOTPModel
    {
        public string UserId { get; set; }

        public bool IsValidOTP { get; set; }
    }
}
