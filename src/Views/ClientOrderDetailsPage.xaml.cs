/*
 * A Xamarin.Forms page showing an order's details, bound to a view model built from the given
 * order header and clients list.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientOrderDetailsPage : ContentPage
    {
        public ClientOrderDetailsPage(ClientOrderHeaderViewModel clientOrderHeaderViewModel, ClientsListModel _clientsListModel)
        {
            InitializeComponent();
            Title = "Order Details";
            // Set after InitializeComponent, so the controls built from the XAML already exist
            // when their bindings resolve.
            BindingContext = new ClientOrderDetailsViewModel(clientOrderHeaderViewModel, _clientsListModel);
        }
    }
}
