using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Refit;
using ZenreVo.Models;

namespace ZenreVo.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ListOfVistsPage : ContentPage
	{

	}
}
