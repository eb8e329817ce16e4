using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Manager;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.PopUpViews
{
    /// <summary>
    /// A search box over a list. Each constructor picks, from its flags, the caller's list, the
    /// property shown for each item and the caller's property that receives the pick. Tapping an
    /// item closes the popup and then assigns it, so a setter that opens a popup of its own does
    /// so after this one is gone.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuggetionListPopup : PopupPage
    {
        /// <summary>
        /// The full list the search filters; empty for an address search.
        /// </summary>
        private List<object> items = new List<object>();
        /// <summary>
        /// Name of the item property shown in the list and matched by the search.
        /// </summary>
        private string textPath;
        /// <summary>
        /// Assigns the tapped item to the caller's property.
        /// </summary>
        private Action<object> pick;
        /// <summary>
        /// True when the list shows the maps service's predictions for the typed text.
        /// </summary>
        private bool isAddressSearch;

        private SuggetionListPopup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// One flag per picker of the visit screen, in the order stock product, seller, order
        /// item, depot, discussed item, discussed item type, sample product, sample batch, gift,
        /// gift batch.
        /// </summary>
        public SuggetionListPopup(VisitDetailViewModel viewModel, bool isStockProduct = false, bool isSeller = false, bool isItem = false, bool isDepot = false, bool isDiscussedItem = false, bool isDiscussedItemType = false, bool isSampleProduct = false, bool isSampleBatch = false, bool isGift = false, bool isGiftBatch = false) : this()
        {
            if (isStockProduct)
                Load(viewModel.AddStockDetailsList, "Text", s => viewModel.SelectedProduct = s);
            else if (isSeller)
                Load(viewModel.SellerNameListForAddItems, "Text", s => viewModel.SelectedSellerNameForAddItem = s);
            else if (isItem)
                Load(viewModel.ItemsListForAddItems, "Text", s => viewModel.SelectedItemForAddItem = s);
            else if (isDepot)
                Load(viewModel.AreaDepoIntersectedList, "DepoCode", s => viewModel.SelectedItemForDepo = s);
            else if (isDiscussedItem)
                Load(viewModel.ItemsListForDiscussedItem, "Text", s => viewModel.SelectedItemForDiscussedItem = s);
            else if (isDiscussedItemType)
                Load(viewModel.TypeListForDiscussedItem, "Text", s => viewModel.SelectedTypeDiscussedItem = s);
            else if (isSampleProduct)
                Load(viewModel.SampleProductsList, "Text", s => viewModel.SamplePreoductSelectedProduct = s);
            else if (isSampleBatch)
                Load(viewModel.BatchListSampleProduct, "Text", s => viewModel.SelectedBatchSampleProduct = s);
            else if (isGift)
                Load(viewModel.GiftsListLocal, "Text", s => viewModel.GiftSelecteds = s);
            else if (isGiftBatch)
                Load(viewModel.BatchListGift, "Text", s => viewModel.SelectedBatchGift = s);
        }

        /// <summary>
        /// Either the colleagues to check in with, or an address search that sets Address and
        /// then PlaceId (whose setter looks up the place's position).
        /// </summary>
        public SuggetionListPopup(CheckInPageViewModel viewModel, bool isAlongWithSearch, bool isAddressSearch) : this()
        {
            if (isAlongWithSearch)
                Load(viewModel.AlongWithUserList, "Text", s => viewModel.AlongwithuserSelected = s);
            else if (isAddressSearch)
                LoadAddressSearch(s =>
                {
                    viewModel.Address = s.description;
                    viewModel.PlaceId = s.place_id;
                });
        }

        /// <summary>
        /// Flags in the order client, seller, item, depot.
        /// </summary>
        public SuggetionListPopup(NewOrderViewModel viewModel, bool isClient, bool isSeller, bool isItem, bool isDepot) : this()
        {
            if (isClient)
                Load(viewModel.ListOfClients, "Text", s => viewModel.ClientForNewOrderSelected = s);
            else if (isSeller)
                Load(viewModel.ListOfSellerSelection, "Text", s => viewModel.SellerForNewOrderSelected = s);
            else if (isItem)
                Load(viewModel.ListOfItemSelection, "Text", s => viewModel.ItemForNewOrderSelected = s);
            else if (isDepot)
                Load(viewModel.AreaDepoIntersectedList, "DepoCode", s => viewModel.SelectedItemForDepo = s);
        }

        /// <summary>
        /// Flags in the order client, seller, item, batch.
        /// </summary>
        public SuggetionListPopup(NewReturnOrderViewModel viewModel, bool isClient, bool isSeller, bool isItem, bool isBatch) : this()
        {
            if (isClient)
                Load(viewModel.ListOfClients, "Text", s => viewModel.ClientSelected = s);
            else if (isSeller)
                Load(viewModel.ListOfSellerName, "Text", s => viewModel.SellerSelected = s);
            else if (isItem)
                Load(viewModel.ListOfItemName, "Text", s => viewModel.ItemSelected = s);
            else if (isBatch)
                Load(viewModel.BatchList, "Text", s => viewModel.SelectedBatch = s);
        }

        public SuggetionListPopup(PrimaryStockViewModel viewModel, bool isClient, bool isProduct) : this()
        {
            if (isClient)
                Load(viewModel.ClientList, "Text", s => viewModel.ClientSelected = s);
            else if (isProduct)
                Load(viewModel.ProductList, "Text", s => viewModel.ProductSelected = s);
        }

        public SuggetionListPopup(DepotStockViewModel viewModel, bool isDepot, bool isProduct) : this()
        {
            if (isDepot)
                Load(viewModel.DepotList, "Text", s => viewModel.DepotSelected = s);
            else if (isProduct)
                Load(viewModel.ProductList, "Text", s => viewModel.ProductSelected = s);
        }

        public SuggetionListPopup(VisitScheduleViewModel viewModel) : this()
        {
            Load(viewModel.ClientsList, "Text", s => viewModel.ClientSelectedModel = s);
        }

        public SuggetionListPopup(NewCollectionViewModel viewModel) : this()
        {
            Load(viewModel.ClientsList, "Text", s => viewModel.ClientSelected = s);
        }

        /// <summary>
        /// The lead type, the doctor specialization, or with no flag an address search that sets
        /// Address and then PlaceId.
        /// </summary>
        public SuggetionListPopup(NewLeadViewModel viewModel, bool type = false, bool specialization = false) : this()
        {
            if (type)
                Load(viewModel.ListOfType, "Text", s => viewModel.SelectedTypeFromList = s);
            else if (specialization)
                Load(viewModel.ListOfDoctorSpecialization, "Text", s => viewModel.SelectedDoctorSpecializationFromList = s);
            else
                LoadAddressSearch(s =>
                {
                    viewModel.Address = s.description;
                    viewModel.PlaceId = s.place_id;
                });
        }

        /// <summary>
        /// Shows the list (none yet loaded shows empty), each row the item's textPath property.
        /// </summary>
        private void Load<T>(IEnumerable<T> list, string textPath, Action<T> pick)
        {
            this.items = list == null ? new List<object>() : list.Cast<object>().ToList();
            this.textPath = textPath;
            this.pick = s => pick((T)s);
            SuggestionList.ItemTemplate = new DataTemplate(() =>
            {
                Label label = new Label()
                {
                    TextColor = Color.Black,
                    Margin = new Thickness(10, 8)
                };
                label.SetBinding(Label.TextProperty, textPath);
                return new ViewCell { View = label };
            });
            SuggestionList.ItemsSource = items;
        }

        /// <summary>
        /// Starts with an empty list; typing fills it with the maps service's predictions.
        /// </summary>
        private void LoadAddressSearch(Action<Prediction> pick)
        {
            Load(new List<Prediction>(), "description", pick);
            isAddressSearch = true;
        }

        /// <summary>
        /// Case-insensitive contains over the shown text; for an address search, the predictions
        /// for the text. A reply that arrives after the text changed again is dropped.
        /// </summary>
        private async void OnSearchTextChanged(object sender, TextChangedEventArgs e)
        {
            string text = e.NewTextValue ?? string.Empty;
            if (isAddressSearch)
            {
                var result = await APIManager.Instance.GooglemapAddresses(text);
                if (text == (SearchEntry.Text ?? string.Empty))
                {
                    SuggestionList.ItemsSource = result != null && result.predictions != null ? result.predictions : new List<Prediction>();
                }
            }
            else
            {
                SuggestionList.ItemsSource = items.Where(s => (ItemText(s) ?? string.Empty).ToLower().Contains(text.ToLower())).ToList();
            }
        }

        private string ItemText(object item)
        {
            return item.GetType().GetProperty(textPath)?.GetValue(item) as string;
        }

        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item == null)
                return;
            await Application.Current.MainPage.Navigation.PopPopupAsync();
            pick(e.Item);
        }

        protected override bool OnBackButtonPressed()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return true;
        }

        protected override bool OnBackgroundClicked()
        {
            Application.Current.MainPage.Navigation.PopPopupAsync();
            return false;
        }
    }
}
