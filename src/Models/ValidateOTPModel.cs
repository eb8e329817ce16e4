namespace ZenreVo.Models
{
  /// <summary>
  /// OTP check. IsValidOTP carries the result back.
  /// </summary>
  public  class ValidateOTPModel
    {
        public int OTP { get; set; }

        public string UserId { get; set; }

        public bool IsValidOTP { get; set; }
    }
}
