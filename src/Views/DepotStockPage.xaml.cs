/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML layout and binds it to a depot
 * stock view model.
 */
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepotStockPage : ContentPage
    {
        public DepotStockPage()
        {
            InitializeComponent();
            // Each page instance creates its own new view model, and the XAML bindings resolve
            // against it.
            this.BindingContext = new DepotStockViewModel();
        }
    }
}
