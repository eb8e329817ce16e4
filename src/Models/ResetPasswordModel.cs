/*
 * Carries a user name and password text for a password reset.
 */
namespace ZenreVo.Models
{
   public partial class ResetPasswordModel
    {
        public string UserName { get; set; }
        public string Password { get; set; }

    }
}
