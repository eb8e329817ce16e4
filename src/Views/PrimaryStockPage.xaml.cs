/*
 * Builds the page's controls from its compiled XAML, then binds them to a fresh
 * PrimaryStockViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;

namespace ZenreVo.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrimaryStockPage :ContentPage {
        public PrimaryStockPage()
        {
            InitializeComponent();
            // Each page instance gets its own view model, which the XAML bindings read from.
            this.BindingContext = new PrimaryStockViewModel();
        }

    }
}
