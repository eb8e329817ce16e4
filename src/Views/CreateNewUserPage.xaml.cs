/*
 * Builds the page from its XAML, then binds one new CreateNewUserViewModel that stays for the
 * page's whole life.
 */
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateNewUserPage : ContentPage
    {
        public CreateNewUserPage()
        {
            InitializeComponent();
            BindingContext = new CreateNewUserViewModel();
        }
    }
}
