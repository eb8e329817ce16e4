/*
 * Code-behind for a Grid-based view that only loads its XAML-defined layout.
 */
using ZenreVo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.ContentViews 
{
    public partial class ItemView : Grid
    {
        public ItemView ()
        {
            InitializeComponent();
        }
    }
}
