/*
 * Code-behind for a XAML-compiled view built on Helper.MaterialFrame; it loads its markup when
 * constructed and declares a tap handler.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.ContentViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VisitsAddressView : Helper.MaterialFrame
    {
        public VisitsAddressView()
        {
            // Creates the elements declared in the matching XAML, so named elements are only
            // usable after this call.
            InitializeComponent();
        }

        private async void OnCanceled_Tapped(object sender, EventArgs e)
        {
        }
    }
}
