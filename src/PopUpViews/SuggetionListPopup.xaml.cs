// SKELETON: placeholder so that src compiles; replaced by the real file.
using System.Collections.Generic;
using Xamarin.Forms;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.PopUpViews
{
    public partial class SuggetionListPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        public SuggetionListPopup(VisitDetailViewModel viewModel, bool a1 = false, bool a2 = false, bool a3 = false, bool a4 = false, bool a5 = false, bool a6 = false, bool a7 = false, bool a8 = false, bool a9 = false, bool a10 = false) { }
        public SuggetionListPopup(CheckInPageViewModel viewModel, bool isAlongWithSearch, bool isAddressSearch) { }
        public SuggetionListPopup(NewOrderViewModel viewModel, bool a1, bool a2, bool a3, bool a4) { }
        public SuggetionListPopup(NewReturnOrderViewModel viewModel, bool a1, bool a2, bool a3, bool a4) { }
        public SuggetionListPopup(PrimaryStockViewModel viewModel, bool a1, bool a2) { }
        public SuggetionListPopup(NewCollectionViewModel viewModel) { }
        public SuggetionListPopup(NewLeadViewModel viewModel, bool type = false, bool specialization = false) { }
        public SuggetionListPopup(VisitScheduleViewModel viewModel) { }
    }
}
