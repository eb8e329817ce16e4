using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocksTabbedPage : TabbedPage
    {
        public StocksTabbedPage()
        {
            // The XAML adds the primary stock and depot stock tabs; each binds its own view model.
            InitializeComponent();
        }
    }
}
