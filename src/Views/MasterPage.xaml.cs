using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    /// <summary>
    /// The side menu of the MasterDetailPage: the user's header, which opens the profile, and the
    /// menu the view model builds from the stored user's menu list.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MasterPage : ContentPage
    {
        public MasterPage()
        {
            InitializeComponent();
            BindingContext = new MasterViewModel();
        }
    }
}
