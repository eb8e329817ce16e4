/*
 * Builds the new-order screen in code and binds every control by property name to a
 * NewOrderViewModel, which supplies the data, visibility flags and commands. Tapping the client,
 * seller, item or depot frames runs view-model commands through tap recognizers. The ADD button
 * adds to AddedItemsList, and SUBMIT runs NewOrderSubmitCommand. Small static helpers build the
 * repeated labels and bordered frames. Rows of the added-items list come from
 * AddedItemCellTemplate, which is handed this page and its layouts.
 */
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using ImageCircle.Forms;
using ZenreVo.Helper;
using ZenreVo.Models;
using ZenreVo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenreVo.Views
{
    public partial class NewsOrderPage : ContentPage
    {
        NewOrderViewModel viewModel;
        /// <summary>
        /// The quantity box shown when no depot is picked, and the list of items added so far;
        /// both are built in InitializeComponent.
        /// </summary>
        Entry additemsquantity;
        ListView AddItemsSelectedList;

        public NewsOrderPage()
        {
            InitializeComponent();
            // Bindings set up in InitializeComponent only resolve once this view model becomes the
            // BindingContext on the next line.
            viewModel = new NewOrderViewModel();
            BindingContext = viewModel;
        }

        /// <summary>
        /// Binding paths are plain strings, so renaming a view-model property leaves its control
        /// blank without an error. Both quantity entries bind QuantityForAddItem, so a typed
        /// quantity carries over when switching between depot and no-depot mode.
        /// </summary>
        void InitializeComponent()
        {
            Title = "New Order";

            // Client and seller selection
            var clientNameLabel = new Label
            {
                Margin = new Thickness(10, 8),
                HorizontalOptions = LayoutOptions.Fill,
                IsEnabled = true
            };
            Grid.SetRow(clientNameLabel, 0);
            clientNameLabel.SetBinding(Label.TextProperty, "ClientNameForNewOrder");
            clientNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, clientNameLabel);

            var clientArrow = CreateDropDownArrow();
            Grid.SetColumn(clientArrow, 1);

            var clientGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            clientGrid.Children.Add(clientNameLabel);
            clientGrid.Children.Add(clientArrow);

            var clientFrame = CreateBorderedFrame(new Thickness(0), new Thickness(0, 10));
            AddTapCommand(clientFrame, "OpenPopUpCommand");
            clientFrame.Content = clientGrid;

            var sellerNameLabel = new Label
            {
                Margin = new Thickness(10, 8),
                HorizontalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(sellerNameLabel, 0);
            sellerNameLabel.SetBinding(Label.TextProperty, "SellerNameForNewOrder");
            sellerNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, sellerNameLabel);

            var sellerArrow = CreateDropDownArrow();
            Grid.SetColumn(sellerArrow, 1);

            var sellerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            sellerGrid.Children.Add(sellerNameLabel);
            sellerGrid.Children.Add(sellerArrow);

            var sellerFrame = CreateBorderedFrame(new Thickness(0), new Thickness(0, 10));
            AddTapCommand(sellerFrame, "OpenPopUpCommandForSellerSeletion");
            sellerFrame.Content = sellerGrid;

            var clientSellerStack = new StackLayout();
            clientSellerStack.Children.Add(CreateCaption("Client"));
            clientSellerStack.Children.Add(clientFrame);
            clientSellerStack.Children.Add(CreateCaption("Seller"));
            clientSellerStack.Children.Add(sellerFrame);

            var clientSellerCard = new MaterialFrame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                Padding = new Thickness(10),
                HasShadow = false,
                CornerRadius = 10,
                Content = clientSellerStack
            };
            clientSellerCard.SetValue(MaterialFrame.ElevationProperty, 5f);
            clientSellerCard.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");

            // Item selection
            var itemNameLabel = new Label
            {
                MaxLines = 2,
                Margin = new Thickness(10, 8),
                HorizontalOptions = LayoutOptions.Fill,
                IsEnabled = true
            };
            Grid.SetRow(itemNameLabel, 0);
            itemNameLabel.SetBinding(Label.TextProperty, "ItemNameForNewOrder");
            itemNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, itemNameLabel);

            var itemGrid = new Grid { Padding = new Thickness(0) };
            itemGrid.Children.Add(itemNameLabel);
            itemGrid.Children.Add(CreateDropDownArrow());

            var itemFrame = CreateBorderedFrame(new Thickness(0, -5, 0, 0), new Thickness(0, 7));
            AddTapCommand(itemFrame, "OpenPopUpCommandForItemSeletion");
            itemFrame.Content = itemGrid;

            // Depot selection with its quantity
            var depotNameLabel = new Label
            {
                MaxLines = 1,
                Margin = new Thickness(10, 2),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = Color.Gray
            };
            Grid.SetColumn(depotNameLabel, 0);
            depotNameLabel.SetBinding(Label.TextProperty, "SelectItemNameForDepot");
            depotNameLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, depotNameLabel);

            var depotArrow = CreateDropDownArrow();
            Grid.SetColumn(depotArrow, 1);

            var depotNameGrid = new Grid
            {
                Margin = new Thickness(0, 2),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            depotNameGrid.Children.Add(depotNameLabel);
            depotNameGrid.Children.Add(depotArrow);

            var depotFrame = CreateBorderedFrame(new Thickness(0, 5, 0, 0), new Thickness(0, 7));
            Grid.SetColumn(depotFrame, 0);
            AddTapCommand(depotFrame, "OpenSelectDepotPopUpCommand");
            depotFrame.Content = depotNameGrid;

            var depotQuantityEntry = new Entry
            {
                Placeholder = "Quantity",
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric
            };
            depotQuantityEntry.SetBinding(Entry.TextProperty, "QuantityForAddItem");
            depotQuantityEntry.FontSize = Device.GetNamedSize(NamedSize.Medium, depotQuantityEntry);

            var depotQuantityFrame = CreateBorderedFrame(new Thickness(0, 5, 0, 0), new Thickness(0, 7));
            Grid.SetColumn(depotQuantityFrame, 1);
            depotQuantityFrame.Content = depotQuantityEntry;

            var depotGrid = new Grid
            {
                Margin = new Thickness(0, 5),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            depotGrid.SetBinding(VisualElement.IsVisibleProperty, "IsDepotVisible");
            depotGrid.Children.Add(depotFrame);
            depotGrid.Children.Add(depotQuantityFrame);

            // Quantity without depot
            additemsquantity = new Entry
            {
                Placeholder = "Quantity",
                Keyboard = Keyboard.Numeric,
                MaxLength = 15,
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center
            };
            additemsquantity.SetBinding(Entry.TextProperty, "QuantityForAddItem");
            additemsquantity.FontSize = Device.GetNamedSize(NamedSize.Medium, additemsquantity);

            var quantityFrame = CreateBorderedFrame(new Thickness(0, 5, 0, 0), new Thickness(0, 10));
            quantityFrame.Content = additemsquantity;

            var quantityStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            quantityStack.SetBinding(VisualElement.IsVisibleProperty, "IsOnlyQuantityVisible");
            quantityStack.Children.Add(quantityFrame);

            // Stock information
            var sellerStockStack = new StackLayout();
            Grid.SetColumn(sellerStockStack, 0);
            sellerStockStack.SetBinding(VisualElement.IsVisibleProperty, "IsOnlyQuantityVisible");
            sellerStockStack.Children.Add(CreateCaption("Seller stock"));
            sellerStockStack.Children.Add(CreateStockValue("SellerStockForAddItem"));

            var depotStockStack = new StackLayout();
            Grid.SetColumn(depotStockStack, 0);
            depotStockStack.SetBinding(VisualElement.IsVisibleProperty, "IsDepotVisible");
            depotStockStack.Children.Add(CreateCaption("Depot stock"));
            depotStockStack.Children.Add(CreateStockValue("DepotStockForAddItem"));

            var stockGrid = new Grid();
            stockGrid.Children.Add(sellerStockStack);
            stockGrid.Children.Add(depotStockStack);

            var itemStack = new StackLayout
            {
                Margin = new Thickness(2, 0, 2, 20),
                Spacing = 10
            };
            itemStack.Children.Add(CreateCaption("Item"));
            itemStack.Children.Add(itemFrame);
            itemStack.Children.Add(depotGrid);
            itemStack.Children.Add(quantityStack);
            itemStack.Children.Add(stockGrid);

            var itemCard = new MaterialFrame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                CornerRadius = 10,
                HasShadow = false,
                Margin = new Thickness(0, 0, 0, 20),
                Content = itemStack
            };
            itemCard.SetValue(MaterialFrame.ElevationProperty, 5f);
            Grid.SetRow(itemCard, 0);
            Grid.SetRowSpan(itemCard, 2);
            itemCard.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");

            var addButton = new MaterialButton
            {
                Text = "ADD",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = ResourceColor("AddBlueButtonColor"),
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                WidthRequest = OnPlatformValue(80d, 80d),
                HeightRequest = OnPlatformValue(40d, 40d)
            };
            addButton.SetValue(MaterialButton.ElevationProperty, 5f);
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");
            addButton.SetBinding(Button.CommandProperty, "AddItemAddCommand");
            addButton.FontSize = Device.GetNamedSize(NamedSize.Medium, addButton);
            Grid.SetRow(addButton, 1);

            var addItemsGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            addItemsGrid.Children.Add(itemCard);
            addItemsGrid.Children.Add(addButton);

            var addItemsStack = new StackLayout { Margin = new Thickness(0, -5, 0, 0) };
            addItemsStack.SetBinding(VisualElement.IsVisibleProperty, "IsAddItemsVisible");
            addItemsStack.Children.Add(addItemsGrid);

            // Added items list
            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(15, 5, 0, 5)
            };
            headerGrid.Children.Add(CreateListHeaderLabel("Seller Name", 0));
            headerGrid.Children.Add(CreateListHeaderLabel("Item", 1));
            headerGrid.Children.Add(CreateListHeaderLabel("Quantity", 2));

            var headerFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 8,
                BackgroundColor = Color.FromHex("#CFD0D1"),
                Padding = new Thickness(0),
                HeightRequest = 50,
                Content = headerGrid
            };

            AddItemsSelectedList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                SeparatorColor = Color.Silver,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Header = headerFrame
            };
            AddItemsSelectedList.SetBinding(VisualElement.IsVisibleProperty, "IsAddItemSelectedListVisible");
            AddItemsSelectedList.SetBinding(VisualElement.HeightRequestProperty, "AddItemListHeight");
            AddItemsSelectedList.SetBinding(ListView.ItemsSourceProperty, "AddedItemsList");

            var addedItemsFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 8,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("#E9E9E9"),
                Margin = new Thickness(0, 5, 0, 0),
                Content = AddItemsSelectedList
            };
            Grid.SetRow(addedItemsFrame, 2);
            addedItemsFrame.SetBinding(VisualElement.IsVisibleProperty, "IsAddItemSelectedListVisible");

            // Expected delivery date
            var deliveryDatePicker = new DatePicker
            {
                Format = "dd MMM yyyy",
                FontAttributes = FontAttributes.None,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(10, 7, 0, 7)
            };
            deliveryDatePicker.SetBinding(DatePicker.DateProperty, "ExpectedDeliveryDate");
            deliveryDatePicker.SetBinding(DatePicker.MinimumDateProperty, "MinimumExpectedDate");
            deliveryDatePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, deliveryDatePicker);

            var calendarIcon = new Label
            {
                Text = "\uF073",
                TextColor = ResourceColor("BlueButtonColor"),
                FontFamily = "fontawesome",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 5, 0)
            };
            calendarIcon.FontSize = Device.GetNamedSize(NamedSize.Large, calendarIcon);

            var deliveryGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0)
            };
            deliveryGrid.Children.Add(deliveryDatePicker);
            deliveryGrid.Children.Add(calendarIcon);

            var deliveryFrame = CreateBorderedFrame(new Thickness(0), new Thickness(0, 10));
            deliveryFrame.Content = deliveryGrid;

            var deliveryCard = new MaterialFrame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                Padding = new Thickness(10),
                HasShadow = false,
                CornerRadius = 10,
                Margin = new Thickness(0, -5, 0, 0),
                Content = deliveryFrame
            };
            deliveryCard.SetValue(MaterialFrame.ElevationProperty, 5f);
            deliveryCard.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");

            var contentStack = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(8)
            };
            contentStack.SetBinding(VisualElement.IsVisibleProperty, "IsAddItemsVisible");
            contentStack.Children.Add(clientSellerCard);
            contentStack.Children.Add(CreateCaption("Add Items"));
            contentStack.Children.Add(addItemsStack);
            contentStack.Children.Add(addedItemsFrame);
            contentStack.Children.Add(CreateCaption("Expected Delivery Date"));
            contentStack.Children.Add(deliveryCard);

            var scrollView = new ScrollView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = contentStack
            };

            var submitButton = new Button
            {
                CornerRadius = 0,
                Margin = new Thickness(0),
                Text = "SUBMIT",
                TextColor = Color.White,
                BackgroundColor = ResourceColor("BlueButtonColor"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            submitButton.SetValue(Button.BorderRadiusProperty, 0);
            submitButton.SetBinding(Button.CommandProperty, "NewOrderSubmitCommand");
            submitButton.SetBinding(VisualElement.IsEnabledProperty, "IsAddVisible");
            submitButton.FontSize = Device.GetNamedSize(NamedSize.Large, submitButton);

            var pageStack = new StackLayout { Spacing = 0 };
            pageStack.Children.Add(scrollView);
            pageStack.Children.Add(submitButton);

            var addedItemTemplate = new AddedItemCellTemplate { root = this };
            var itemTemplate = new DataTemplate(addedItemTemplate.LoadDataTemplate);
            addedItemTemplate.parentValues = new object[] { itemTemplate, AddItemsSelectedList, addedItemsFrame, contentStack, scrollView, pageStack, this };
            AddItemsSelectedList.ItemTemplate = itemTemplate;

            Content = pageStack;
        }

        static Color ResourceColor(string key)
        {
            // Throws if the key is missing from the app resources or its value is not a Color.
            return (Color)Application.Current.Resources[key];
        }

        /// <summary>
        /// Returns default(T) on any platform other than iOS or Android, for example 0 for a double
        /// size or a zero Thickness.
        /// </summary>
        static T OnPlatformValue<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                default:
                    return default(T);
            }
        }

        static Label CreateCaption(string text)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.Start
            };
            label.FontSize = Device.GetNamedSize(NamedSize.Small, label);
            return label;
        }

        static Label CreateStockValue(string path)
        {
            var label = new Label
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                HorizontalOptions = LayoutOptions.Start
            };
            label.SetBinding(Label.TextProperty, path);
            label.FontSize = Device.GetNamedSize(NamedSize.Small, label);
            return label;
        }

        static Label CreateDropDownArrow()
        {
            var label = new Label
            {
                Text = "\uF078",
                TextColor = ResourceColor("GrayBackground"),
                FontFamily = "fontawesome",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            label.FontSize = Device.GetNamedSize(NamedSize.Small, label);
            return label;
        }

        static Label CreateListHeaderLabel(string text, int column)
        {
            var label = new Label
            {
                Margin = new Thickness(10),
                Text = text,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetColumn(label, column);
            label.FontSize = Device.GetNamedSize(NamedSize.Small, label);
            return label;
        }

        /// <summary>
        /// Padding is iOSPadding on iOS and zero on Android or any other platform.
        /// </summary>
        static Frame CreateBorderedFrame(Thickness margin, Thickness iOSPadding)
        {
            return new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                OutlineColor = ResourceColor("FrameBorderColor"),
                Margin = margin,
                Padding = OnPlatformValue(iOSPadding, new Thickness(0))
            };
        }

        static void AddTapCommand(View view, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // The command path resolves against the BindingContext the view inherits, here the
            // page's view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tap);
        }
    }
}
