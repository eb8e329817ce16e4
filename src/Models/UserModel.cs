/*
 * Signed-in user record stored in LiteDB under UserId. It holds the token that is sent on API
 * calls and a menu tree of menus and sub-menus.
 */
using LiteDB;
using System.Collections.Generic;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public class UserModel
    {
        [BsonId]
        public int UserId { get; set; }
        /// <summary>
        /// UserName and Password are typed as object, so any value can be stored and callers must
        /// cast it.
        /// </summary>
        public object UserName { get; set; }
        public object Password { get; set; }
        public bool TermSelect { get; set; }
        public string Token { get; set; }
        public List<Menu> MenuList { get; set; }
        public bool IsMobileAccess { get; set; }
        public string NotificationDeviceId { get; set; }
    }

    public class Menu
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public List<SubMenu> lstSubMenues { get; set; }
        /// <summary>
        /// SequenceNo is nullable, so a menu may have no position.
        /// </summary>
        public int? SequenceNo { get; set; }
    }

    public class SubMenu
    {
        public long Id { get; set; }
        public string SubMenuName { get; set; }
    }
}
