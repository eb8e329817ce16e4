/*
 * Code-behind for a Frame-based view; its constructor builds the compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemHeaderView : Frame
    {
        public ItemHeaderView()
        {
            InitializeComponent();
        }
    }
}
