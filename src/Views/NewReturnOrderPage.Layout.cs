/*
 * Builds the return-order page in code: cards for client, seller and invoice, an add-items form
 * with an ADD button, a list of added items and a SUBMIT button. Every value, list, visibility
 * flag and command is bound by path to the page's BindingContext, so the page only shows data and
 * forwards taps. Rows of the added-items list come from an AddedItemTemplate that is handed the
 * enclosing containers and the page.
 */
using ZenreVo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenreVo.Views
{
    public partial class NewReturnOrderPage : ContentPage
    {
        /// <summary>
        /// Kept as a field so Handle_TextChanged can react to typed quantities; its Text binds
        /// two-way to QuantityForAddItem.
        /// </summary>
        private Entry additemsquantity;
        private ListView AddItemsSelectedList;

        public NewReturnOrderPage()
        {
            // Only builds controls; bindings stay empty until a BindingContext is assigned.
            InitializeComponent();
        }

        /// <summary>
        /// The scroll view and page layout are created first because the template loader receives
        /// them in parentValues before they are filled. The order of formLayout.Children.Add calls
        /// is the on-screen order.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = ResourceColor("PageBackgroundColor");
            Title = "Return Order";

            var pageLayout = new StackLayout();
            var formLayout = new StackLayout { Margin = 0, Spacing = 5, Padding = new Thickness(8, 6) };
            var scrollView = new ScrollView { Margin = 0, Padding = 0 };

            formLayout.Children.Add(CreateSelectionCard("Client", "ClientName", "OpenClientPopUpCommand"));
            formLayout.Children.Add(CreateSelectionCard("Seller", "SellerName", "OpenPopUpForSellerNameCommand"));
            formLayout.Children.Add(CreateCard("Invoice",
                CreateFieldFrame(new Thickness(0, 0, 0, 5), 10,
                    CreatePicker("InvoiceList", "SelectedInvoice", " Select invoice"))));
            formLayout.Children.Add(CreateCaption("Add Items", FontAttributes.Bold));

            // Item entry: item, batch, return reason and quantity
            var addItemsFields = new StackLayout { Margin = new Thickness(2, 0, 2, 20), Spacing = 10 };
            addItemsFields.Children.Add(CreateCaption("Add item", FontAttributes.None));
            var itemFrame = CreateFieldFrame(new Thickness(0, -5, 0, 0), 7, CreateDropDown("ItemName", 2));
            AddTapCommand(itemFrame, "OpenPopUpForItemNameCommand");
            addItemsFields.Children.Add(itemFrame);

            addItemsFields.Children.Add(CreateCaption("Batch", FontAttributes.None));
            var batchDropDown = CreateDropDown("SelectedBatchText", 2);
            AddTapCommand(batchDropDown, "OpenPopUpForBatchCommand");
            addItemsFields.Children.Add(CreateFieldFrame(new Thickness(0, -5, 0, 0), 7, batchDropDown));

            addItemsFields.Children.Add(CreateCaption("Return reason", FontAttributes.None));
            var reasonGrid = new Grid { Padding = 0 };
            reasonGrid.Children.Add(CreatePicker("ReturnReasonList", "SelectedReturnReason", " Select reason "));
            addItemsFields.Children.Add(CreateFieldFrame(new Thickness(0, -5, 0, 0), 7, reasonGrid));

            additemsquantity = new Entry
            {
                Placeholder = "Quantity",
                Keyboard = Keyboard.Numeric,
                PlaceholderColor = Color.Gray,
                Margin = new Thickness(10, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Entry)),
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Center
            };
            additemsquantity.SetBinding(Entry.TextProperty, "QuantityForAddItem");
            additemsquantity.TextChanged += Handle_TextChanged;
            var quantityLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            quantityLayout.Children.Add(CreateFieldFrame(new Thickness(0, 5, 0, 0), 10, additemsquantity));
            addItemsFields.Children.Add(quantityLayout);

            var addItemsCard = new MaterialFrame
            {
                BackgroundColor = Color.White,
                BorderColor = Color.White,
                CornerRadius = 10,
                HasShadow = false,
                Margin = new Thickness(4, 0, 4, 20),
                Content = addItemsFields
            };
            addItemsCard.SetValue(MaterialFrame.ElevationProperty, 5f);
            addItemsCard.SetBinding(IsVisibleProperty, "IsAddVisible");
            Grid.SetRow(addItemsCard, 0);
            Grid.SetRowSpan(addItemsCard, 2);

            var addButton = new MaterialButton
            {
                Text = "ADD",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Button)),
                BackgroundColor = ResourceColor("AddBlueButtonColor"),
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                WidthRequest = 80,
                HeightRequest = 40
            };
            addButton.SetValue(MaterialButton.ElevationProperty, 5f);
            addButton.SetBinding(IsVisibleProperty, "IsAddVisible");
            addButton.SetBinding(Button.CommandProperty, "AddItemAddCommand");
            Grid.SetRow(addButton, 1);

            var addItemsGrid = new Grid();
            addItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            addItemsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            addItemsGrid.Children.Add(addItemsCard);
            addItemsGrid.Children.Add(addButton);

            var addItemsSection = new StackLayout { Margin = new Thickness(0, -5, 0, 0) };
            addItemsSection.SetBinding(IsVisibleProperty, "IsAddItemsVisible");
            addItemsSection.Children.Add(addItemsGrid);
            formLayout.Children.Add(addItemsSection);

            // List of the items added so far
            var addedItemsFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 8,
                Padding = 0,
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromHex("#E9E9E9"),
                Margin = new Thickness(0, 5, 0, 0)
            };
            Grid.SetRow(addedItemsFrame, 2);
            addedItemsFrame.SetBinding(IsVisibleProperty, "IsAddItemSelectedListVisible");

            AddItemsSelectedList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                SeparatorColor = Color.Silver,
                Margin = 0,
                BackgroundColor = Color.Transparent
            };
            AddItemsSelectedList.SetBinding(IsVisibleProperty, "IsAddItemSelectedListVisible");
            AddItemsSelectedList.SetBinding(HeightRequestProperty, "AddItemListHeight");
            AddItemsSelectedList.SetBinding(ListView.ItemsSourceProperty, "AddedItemsList");

            var addedItemTemplate = new DataTemplate();
            var templateLoader = new AddedItemTemplate
            {
                parentValues = new object[] { addedItemTemplate, AddItemsSelectedList, addedItemsFrame, formLayout, scrollView, pageLayout, this },
                root = this
            };
            ((IDataTemplate)addedItemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
            AddItemsSelectedList.ItemTemplate = addedItemTemplate;

            addedItemsFrame.Content = AddItemsSelectedList;
            formLayout.Children.Add(addedItemsFrame);

            scrollView.Content = formLayout;
            pageLayout.Children.Add(scrollView);

            var submitButton = new Button
            {
                CornerRadius = 0,
                BorderRadius = 0,
                Margin = 0,
                Text = "SUBMIT",
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                BackgroundColor = ResourceColor("BlueButtonColor"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            submitButton.SetBinding(Button.CommandProperty, "SubmitCommand");
            submitButton.SetBinding(IsEnabledProperty, "IsAddVisible");
            pageLayout.Children.Add(submitButton);

            Content = pageLayout;
        }

        private static Color ResourceColor(string key)
        {
            // A missing key or a value that is not a Color makes this throw.
            return (Color)Application.Current.Resources[key];
        }

        private static void AddTapCommand(View view, string commandPath)
        {
            var tap = new TapGestureRecognizer();
            // The path is resolved against the recognizer's inherited BindingContext, so the
            // command comes from the view model once the view is attached.
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            view.GestureRecognizers.Add(tap);
        }

        private static View CreateSelectionCard(string caption, string textPath, string commandPath)
        {
            // A maxLines of -1 leaves the label unlimited; the item and batch fields pass 2.
            var fieldFrame = CreateFieldFrame(new Thickness(0, 0, 0, 5), 10, CreateDropDown(textPath, -1));
            AddTapCommand(fieldFrame, commandPath);
            return CreateCard(caption, fieldFrame);
        }

        private static MaterialFrame CreateCard(string caption, View field)
        {
            var content = new StackLayout { Margin = new Thickness(0, 0, 0, 2), Padding = new Thickness(10, 5) };
            content.Children.Add(new Label
            {
                Text = caption,
                TextColor = ResourceColor("InitialTextColor"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start
            });
            content.Children.Add(field);

            var card = new MaterialFrame
            {
                HasShadow = false,
                BorderColor = Color.FromHex("#0094DE"),
                CornerRadius = 10,
                Margin = new Thickness(4, 6),
                Padding = 0,
                BackgroundColor = Color.White
            };
            card.SetValue(MaterialFrame.ElevationProperty, 3f);
            card.OutlineColor = Color.White;
            card.Content = content;
            return card;
        }

        private static Frame CreateFieldFrame(Thickness margin, double iosVerticalPadding, View content)
        {
            // Vertical padding applies only on iOS, for example 10 gives Thickness(0, 10); other
            // platforms get zero padding.
            return new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BorderColor = ResourceColor("FrameBorderColor"),
                Margin = margin,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, iosVerticalPadding) : new Thickness(0),
                Content = content
            };
        }

        private static Grid CreateDropDown(string textPath, int maxLines)
        {
            var grid = new Grid { Margin = 0, Padding = 0 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The star column holds the bound text and takes the leftover width; the auto column
            // fits the glyph label.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var valueLabel = new Label
            {
                MaxLines = maxLines,
                Margin = new Thickness(10, 8),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.Fill,
                TextColor = Color.Gray
            };
            valueLabel.SetBinding(Label.TextProperty, textPath);
            grid.Children.Add(valueLabel, 0, 0);

            var chevron = new Label
            {
                Text = "\uF078",
                TextColor = ResourceColor("GrayBackground"),
                FontFamily = "fontawesome",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            grid.Children.Add(chevron, 1, 0);
            return grid;
        }

        private static Picker CreatePicker(string itemsPath, string selectedPath, string title)
        {
            // ItemDisplayBinding on "Text" requires each source item to expose a Text property.
            var picker = new Picker
            {
                ItemDisplayBinding = new Binding("Text"),
                Title = title,
                TitleColor = Color.Gray,
                Margin = new Thickness(6, 0, 3, 0),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Picker)),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(picker, 0);
            picker.SetBinding(Picker.ItemsSourceProperty, itemsPath);
            // SelectedItem binds two-way by default, so a choice is written back to the view
            // model.
            picker.SetBinding(Picker.SelectedItemProperty, selectedPath);
            return picker;
        }

        private static Label CreateCaption(string text, FontAttributes attributes)
        {
            return new Label
            {
                Text = text,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = attributes,
                HorizontalOptions = LayoutOptions.Start
            };
        }
    }
}
