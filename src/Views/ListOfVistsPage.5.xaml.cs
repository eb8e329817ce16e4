using Refit;
using Rg.Plugins.Popup.Services;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;
using ZenreVo.Models;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOfVistsPage : ContentPage
    {
    }
}
