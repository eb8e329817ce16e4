using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notifications : ContentPage
    {
        /// <summary>
        /// typeId and notificationInfo come from a notification tap; type "4" opens the joint-visit
        /// confirmation for notificationInfo. The menu passes "" and null.
        /// </summary>
        public Notifications(string typeId, NotificationInfo notificationInfo)
        {
            InitializeComponent();
            BindingContext = new NotificationsViewModel(typeId, notificationInfo);
        }
    }
}
