/*
 * Carries a new user's name, id and email; UserId is a string.
 */
using LiteDB;

namespace ZenreVo.Models
{
    public partial class CreateNewUserModel
    {
        public string UserName { get; set; }
        public string UserId { get; set; }
        public string EmailId { get; set; }
    }
}
