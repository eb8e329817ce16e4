using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOfExpensesPage : ContentPage
    {
        public ListOfExpensesPage()
        {
            InitializeComponent();
            // The view model is kept for the page's life, so a submitted expense can refresh it.
            BindingContext = new ListOfExpensesPageViewModel();
        }
    }
}
