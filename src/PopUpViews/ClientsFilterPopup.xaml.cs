/*
 * Shows a clients filter popup bound to a view model built around the given clients view model,
 * and offers a cancel command that closes every open popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System.Windows.Input;
using ZenreVo.Helper;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ZenreVo.PopUpViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ClientsFilterPopup : PopupPage
    {
        public ClientsFilterPopup(ClientsViewModel clientsViewModel)
        {
            InitializeComponent();

            // Bindings in the XAML resolve against this wrapper view model, not the page.
            BindingContext = new ClientsFilterPopupViewModel(clientsViewModel);
        }

        public ICommand CancelClicked
        {
            get
            {
                // Each read of the property builds a new Command, and its parameter is ignored.
                return new Command(async (s) =>
                {
                    if (Settings.Instance.IsPopupStackContains())
                    {
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PopAllPopupAsync();
                    }
                });
            }
        }

    }
}
