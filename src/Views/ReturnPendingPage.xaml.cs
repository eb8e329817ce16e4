using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReturnPendingPage : ContentPage
    {
        public ReturnPendingPage()
        {
            InitializeComponent();
            // The view model is kept for the page's life, so a new return order can refresh it.
            BindingContext = new ReturnPendingViewModel();
            returnListView.ItemSelected += (s, e) =>
            {
                // Clearing the selection below raises ItemSelected again with null; this guard
                // stops that second call from looping.
                if (e.SelectedItem == null)
                    return;
                ((ListView)s).SelectedItem = null;
            };
        }
    }
}
