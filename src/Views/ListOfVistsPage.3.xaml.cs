using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using ZenreVo.Services.DataStore;
using ZenreVo.ViewModels;
using ZenreVo.Views.Items;
using Xamarin.Forms;
using ZenreVo.Helpers;
using ZenreVo.Services.Api;
using ZenreVo.Services.Settings;
using Refit;
using ZenreVo.Models;

namespace ZenreVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListOfVistsPage : ContentPage
	{

	}
}
