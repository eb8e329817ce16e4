using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LeadsDetailPage : ContentPage
    {
        public LeadsDetailPage()
        {
            InitializeComponent();
            // The new-lead form gets this view model and reloads the list through it.
            BindingContext = new LeadViewModel();
        }
    }
}
