/*
 * Groups a list of notifications under a date label held as text.
 */
using System.Collections.Generic;
using ZenreVo.ViewModels;

namespace ZenreVo.Models
{
    public class NotificationModel : BaseViewModel
    {
        public string NotificationDate { get; set; }

        public List<NotificationInfo> NotificationList { get; set; }
    }
}
