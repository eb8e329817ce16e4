/*
 * Code-behind for a Grid-based view whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Helper;

namespace ZenreVo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageToUploadView : Grid
    {

        public ImageToUploadView()
        {
            InitializeComponent();

        }
    }
}
