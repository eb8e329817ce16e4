/*
 * Shows pending orders in a list, clearing each row selection right after it is made, and builds a
 * fresh view model for the pending status every time the page appears.
 */
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PendingOrdersPage : ContentPage
    {
        public PendingOrdersPage()
        {
            InitializeComponent();
            orderListView.ItemSelected += (s, e) =>
            {
                // Setting SelectedItem to null below raises ItemSelected again with a null item,
                // and this check ends that second call.
                if (e.SelectedItem == null)
                    return;
                ((ListView)s).SelectedItem = null;
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.BindingContext = new AllOrdersViewModel((int)MyVisitStatus.Pending);
        }
    }
}
