using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientActiveOrdersPage : ContentPage {

        /// <summary>
        /// This page use to display active orders to user
        /// </summary>
        public ClientActiveOrdersPage(ClientsOrdersTabbedPageViewModel _clientsOrdersTabbedPageViewModel) {
            // Must run before the handler is attached, since it creates ActiveOrdersListView.
            InitializeComponent();
            //We bind View model to Loaded page
            BindingContext = _clientsOrdersTabbedPageViewModel;
            //This is user defined method to unselect items on every selection 
            ActiveOrdersListView.ItemSelected += (s, e) => {
                // Clearing SelectedItem raises ItemSelected again with null; this return stops
                // that second pass from looping and leaves the bound SelectedActiveOrder null.
                if (e.SelectedItem is null) return;
                ((ListView)s).SelectedItem = null;
            };

        }
    }
}
