/*
 * Builds a tabbed orders screen with All Orders, Pending and Dispatched tabs, and chooses which
 * tab opens first from the constructor flag.
 */
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : TabbedPage
    {
        public OrderPage(bool callingFromDashboard)
        {
            InitializeComponent();
            BindingContext = new AllOrdersViewModel(true);
            this.Children.Add(new AllOrdersPage()
            {
                Title = "All Orders"
            });
            this.Children.Add(new PendingOrdersPage()
            {
                Title = "Pending"
            });
            this.Children.Add(new DispatchedOrdersPage()
            {
                Title = "Dispatched"
            });
            if (callingFromDashboard)
            {
                // Index 1 is the Pending tab only because of the order of the Add calls above, so
                // reordering those calls changes what dashboard callers see.
                this.CurrentPage = this.Children[1];
            }
            else
            {
                // Any other caller opens on All Orders.
                this.CurrentPage = this.Children[0];
            }
        }
    }
}
