/*
 * Shows one sub-menu entry as a compiled XAML grid.
 */
using ZenreVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.ContentViews
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class MasterSubMenuItemView : Grid
    {
        public MasterSubMenuItemView (MasterMenuItem menuData)
        {
            InitializeComponent ();
            // Children inherit this context, so XAML bindings read from menuData.
            this.BindingContext = menuData;
        }
    }
}
