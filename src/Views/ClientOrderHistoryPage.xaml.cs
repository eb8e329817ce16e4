using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientOrderHistoryPage : ContentPage {

        /// <summary>
        /// This page use to display order history to user
        /// </summary>
        public ClientOrderHistoryPage(ClientsOrdersTabbedPageViewModel _clientsOrdersTabbedPageViewModel) {
            InitializeComponent();
            // Shares the tabbed page's view model, which loads the history.
            BindingContext = _clientsOrdersTabbedPageViewModel;
            // Clears the highlight after each pick; the null this raises is ignored.
            OrderHistoryListView.ItemSelected += (s, e) => {
                if (e.SelectedItem is null) return;
                ((ListView)s).SelectedItem = null;
            };

        }
    }
}
