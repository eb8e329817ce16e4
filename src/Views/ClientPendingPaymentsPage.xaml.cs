/*
 * Builds a compiled XAML page whose bindings resolve against the view model passed to its
 * constructor, which the page uses as its binding context without creating its own.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;
using ZenreVo.Models;

namespace ZenreVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClientPendingPaymentsPage : ContentPage
	{
        public ClientPendingPaymentsPage(ClientsOrdersTabbedPageViewModel _clientsOrdersTabbedPageViewModel)
		{
			InitializeComponent ();
            this.BindingContext = _clientsOrdersTabbedPageViewModel;

        }
    }
}
