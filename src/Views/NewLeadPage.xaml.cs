using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewLeadPage : ContentPage
    {
        /// <summary>
        /// Takes the list view model so the form can reload the leads after adding one.
        /// </summary>
        public NewLeadPage(LeadViewModel leadViewModel)
        {
            InitializeComponent();
            BindingContext = new NewLeadViewModel(leadViewModel);
        }

        /// <summary>
        /// Restores the menu swipe gesture on leaving the page.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (Application.Current.MainPage is MasterDetailPage masterDetailPage)
            {
                masterDetailPage.IsGestureEnabled = true;
            }
        }
    }
}
