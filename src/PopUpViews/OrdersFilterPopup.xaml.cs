using Rg.Plugins.Popup.Pages;
using ZenreVo.ViewModels;
using Xamarin.Forms.Xaml;

namespace ZenreVo.PopUpViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrdersFilterPopup : PopupPage
    {
        public OrdersFilterPopup()
        {
            InitializeComponent();
            // Submitting fetches the filtered orders and opens them on a new orders page.
            BindingContext = new OrdersFilterPopupViewModel();
        }
    }
}
