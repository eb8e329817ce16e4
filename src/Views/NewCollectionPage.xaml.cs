/*
 * Page for creating a collection: its binding context is a NewCollectionViewModel wrapping the
 * list view model passed in, and leaving the page turns the main page's swipe gesture back on.
 */
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewCollectionPage : ContentPage
    {
        public NewCollectionPage(CollectionsListViewModel collectionsListViewModel)
        {
            InitializeComponent();
            BindingContext = new NewCollectionViewModel(collectionsListViewModel);
        }
        void Handle_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {

        }
        /// <summary>
        /// Assumes Application.Current.MainPage is a MasterDetailPage, since the as-cast result is
        /// used without a null check.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (Application.Current.MainPage as MasterDetailPage).IsGestureEnabled = true;
        }
    }
}
