// SKELETON: placeholder so that src compiles; replaced by the real file.
using System.Collections.Generic;
using Xamarin.Forms;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.PopUpViews
{
    public partial class OfflineSyncLoadingPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        public OfflineSyncLoadingPopUp() { }
    }
}
