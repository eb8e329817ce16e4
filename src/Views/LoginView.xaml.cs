using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginView : ContentPage
    {
        public LoginView()
        {
            InitializeComponent();
            // The new-user and forgot-password commands push onto the NavigationPage this page
            // is shown in.
            BindingContext = new LoginViewModel();
        }
    }
}
