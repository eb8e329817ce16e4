/*
 * Page that binds its XAML layout to a CollectionsListViewModel created when the page is
 * constructed.
 */
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CollectionsListPage : ContentPage
	{
		public CollectionsListPage()
		{
            InitializeComponent();
            // Each page instance creates its own view model instance.
            BindingContext = new CollectionsListViewModel();
        }
    }
}
