/*
 * Grid-based view whose compiled XAML layout shows the one menu item passed to its constructor.
 */
using ZenreVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.ContentViews 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterMenuItemView : Grid
	{
		public MasterMenuItemView(MasterMenuItem menuData)
		{
			InitializeComponent ();
            // Bindings declared in the XAML read their values from this menu item.
            BindingContext = menuData;
        }
	}
}
