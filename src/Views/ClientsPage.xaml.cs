using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientsPage : ContentPage
    {
        public ClientsPage()
        {
            InitializeComponent();
            // The filter popup gets this view model and reloads the list through it.
            BindingContext = new ClientsViewModel();
        }
    }
}
