/*
 * Xamarin.Forms page that loads its compiled XAML layout and can bind it to a profile model.
 */
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyProfileView : ContentPage
    {
        public MyProfileView()
        {
            InitializeComponent();
        }

        public MyProfileView(MyProfileModel Data)
        {
            InitializeComponent();
            // The page's XAML bindings resolve against Data, while the parameterless constructor
            // sets no binding context.
            BindingContext = Data;
        }
    }
}
