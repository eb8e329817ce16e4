/*
 * Builds an expense-entry form entirely in code: a date and reason title, a mode-of-transport
 * section (picker, distance and fare, an ADD button and a list of added modes), a card of six fare
 * amounts with remarks, and a submit button, all inside a pull-to-refresh layout. Every control
 * binds by property-path string to whatever BindingContext holds, which the three-argument
 * constructor sets to an ExpenseViewModel. Amount entries come from one helper that also hooks
 * Handle_TextChanged. That handler tells entries apart by comparing the sender with the entry
 * fields, which are set only while InitializeComponent runs, so the UI must be built before any
 * text changes.
 */
using Refractored.XamForms.PullToRefresh;
using ZenreVo.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZenreVo.Models;
using ZenreVo.ViewModels;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpensesPage : ContentPage
    {
        /// <summary>
        /// Each amount Entry is kept here so Handle_TextChanged can match the event sender by
        /// reference; the fields are null until CreateModeOfTransportSection and CreateFaresCard
        /// assign them.
        /// </summary>
        private Entry distancelbl;
        private Entry farelbl;
        private ListView ModeOfTransportDetailsList;
        private Entry headquarterlbl;
        private Entry exheadquarter;
        private Entry osfare;
        private Entry miscfarelbl;
        private Entry phonefarelbl;
        private Entry otherfarelbl;

        public ExpensesPage()
        {
            // The title is assigned after the layout is built, so Constants.AddExpenses replaces
            // the literal title set inside InitializeComponent.
            InitializeComponent();
            Title = Constants.AddExpenses;
        }

        /// <summary>
        /// Opens the form for a visit's route, for an expense picked from the list, or, with
        /// neither, for a new standalone expense; the list view model is refreshed after a submit.
        /// </summary>
        public ExpensesPage(MyVisitsListModel myVisitsListModel, ListOfExpensesPageViewModel listOfExpensesPageViewModel, ExpensesPageModel expensesPageModel) : this()
        {
            // Setting the context after the controls exist resolves every string-path binding at
            // once; bound values arriving in the amount entries raise TextChanged, so
            // Handle_TextChanged writes those same values back to the view model.
            BindingContext = new ExpenseViewModel(myVisitsListModel, listOfExpensesPageViewModel, expensesPageModel);
        }
                        
        /// <summary>
        /// Copies an amount entry's new text into the matching view model property; it requires
        /// BindingContext to be an ExpenseViewModel, since the cast is unconditional.
        /// </summary>
        void Handle_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The sender is a single entry, so across these separate if-chains at most one
            // property is set; for example, typing in the OS entry only matches osfare and assigns
            // OSFare.
            if (distancelbl == sender)
            {
                ((ExpenseViewModel)BindingContext).ModeOfTransportDistance = e.NewTextValue;
            }
            else
                if (farelbl == sender)
            {
                ((ExpenseViewModel)BindingContext).ModeOfTransportFare = e.NewTextValue;
            }
            if (exheadquarter == sender)
            {
                ((ExpenseViewModel)BindingContext).ExHQFare = e.NewTextValue;
            }
            else
                if (headquarterlbl == sender)
            {
                ((ExpenseViewModel)BindingContext).HQFare = e.NewTextValue;
            }
            
            if (osfare == sender)
            {
                ((ExpenseViewModel)BindingContext).OSFare = e.NewTextValue;
            }
            if (miscfarelbl == sender)
            {
                ((ExpenseViewModel)BindingContext).MISCFare = e.NewTextValue;
            }
            else
                if (phonefarelbl == sender)
            {
                ((ExpenseViewModel)BindingContext).PhoneFare = e.NewTextValue;
            }
            else
                if (otherfarelbl == sender)
            {
                ((ExpenseViewModel)BindingContext).OtherFare = e.NewTextValue;
            }
            // Runs for every sender, matched or not, and raises the page's own PropertyChanged
            // using the view model's type name as the property name.
            OnPropertyChanged(nameof(ExpenseViewModel));
        }

        /// <summary>
        /// Children are added in on-screen order, top to bottom; the scroll view takes the form so
        /// the submit button stays below it, outside the scrolled area.
        /// </summary>
        private void InitializeComponent()
        {
            Title = "Add Expenses";

            var body = new StackLayout
            {
                Margin = new Thickness(0),
                Spacing = 5,
                Padding = new Thickness(8, 6)
            };

            var dateLabel = CreateHeading("Select date", new Thickness(0));
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, "VistplacenameIsVisible");
            body.Children.Add(dateLabel);

            var datePicker = new DatePicker
            {
                Margin = new Thickness(10),
                HorizontalOptions = LayoutOptions.Fill
            };
            datePicker.SetBinding(DatePicker.DateProperty, "Date");
            datePicker.SetBinding(DatePicker.MaximumDateProperty, "MaxDate");
            datePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, datePicker);
            var dateGrid = new Grid { Margin = new Thickness(0), Padding = new Thickness(0) };
            dateGrid.Children.Add(datePicker);
            var dateCard = CreateDetailCard(CreateBorderFrame(new Thickness(0, -5, 0, 0), 7, dateGrid));
            dateCard.SetBinding(VisualElement.IsVisibleProperty, "VistplacenameIsVisible");
            body.Children.Add(dateCard);

            var titleLabel = CreateHeading("Title", new Thickness(0));
            titleLabel.SetBinding(VisualElement.IsVisibleProperty, "VistplacenameIsVisible");
            body.Children.Add(titleLabel);

            var reasonEntry = new Entry
            {
                Placeholder = "Reason Title",
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Fill
            };
            reasonEntry.SetBinding(Entry.TextProperty, "ReasonTitle");
            reasonEntry.FontSize = Device.GetNamedSize(NamedSize.Medium, reasonEntry);
            var reasonGrid = new Grid { Margin = new Thickness(0), Padding = new Thickness(0) };
            reasonGrid.Children.Add(reasonEntry);
            var reasonCard = CreateDetailCard(CreateBorderFrame(new Thickness(0, -5, 0, 0), 7, reasonGrid));
            reasonCard.SetBinding(VisualElement.IsVisibleProperty, "VistplacenameIsVisible");
            body.Children.Add(reasonCard);

            body.Children.Add(CreateHeading("Mode of transport", new Thickness(0, 0, 0, 5)));
            body.Children.Add(CreateModeOfTransportSection());

            body.Children.Add(CreateFaresCard());

            var scrollView = new ScrollView
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Content = body
            };

            var submitButton = new Button
            {
                CornerRadius = 0,
                IsEnabled = false,
                Margin = new Thickness(0),
                Text = "SUBMIT",
                TextColor = Color.White,
                BackgroundColor = GetResourceColor("BlueButtonColor"),
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            submitButton.SetBinding(Button.CommandProperty, "SubmitExpensesCommand");
            submitButton.SetValue(Button.BorderRadiusProperty, 0);
            submitButton.FontSize = Device.GetNamedSize(NamedSize.Large, submitButton);

            var pageLayout = new StackLayout();
            pageLayout.Children.Add(scrollView);
            pageLayout.Children.Add(submitButton);

            var refreshLayout = new PullToRefreshLayout
            {
                IsPullToRefreshEnabled = true,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.Fill,
                RefreshColor = Color.Blue,
                Content = pageLayout
            };
            refreshLayout.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsRefreshing");
            refreshLayout.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");

            Content = refreshLayout;
        }

        /// <summary>
        /// Returns a three-row grid: row 0 holds the input card, row 1 the ADD button and row 2 the
        /// list of added modes; the whole grid is enabled or disabled through
        /// IsModeOfTransportEnabled.
        /// </summary>
        private View CreateModeOfTransportSection()
        {
            var section = new Grid();
            section.SetBinding(VisualElement.IsEnabledProperty, "IsModeOfTransportEnabled");
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            section.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var modePicker = new Picker
            {
                Title = "Select mode",
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemDisplayBinding = new Binding("Text")
            };
            Grid.SetColumn(modePicker, 0);
            modePicker.FontSize = Device.GetNamedSize(NamedSize.Medium, modePicker);
            // Items are shown by their Text property through ItemDisplayBinding, and the chosen
            // item flows to ModeOfTransportSelectedModel.
            modePicker.SetBinding(Picker.ItemsSourceProperty, "ModeOfTransportList", BindingMode.TwoWay);
            modePicker.SetBinding(Picker.SelectedItemProperty, "ModeOfTransportSelectedModel");

            // The glyph shares the picker's grid cell and is pushed to the end, so it is drawn
            // over the right edge of the picker.
            var arrowLabel = new Label
            {
                Text = "\uF078",
                TextColor = GetResourceColor("GrayBackground"),
                FontFamily = "fontawesome",
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 0, 10, 0)
            };
            arrowLabel.FontSize = Device.GetNamedSize(NamedSize.Small, arrowLabel);

            var pickerGrid = new Grid { Margin = new Thickness(0), Padding = new Thickness(0) };
            pickerGrid.Children.Add(modePicker);
            pickerGrid.Children.Add(arrowLabel);

            // These calls also set the fields that Handle_TextChanged compares against.
            distancelbl = CreateAmountEntry("distancelbl", "Distance", "ModeOfTransportDistance");
            farelbl = CreateAmountEntry("farelbl", "Fare", "ModeOfTransportFare");

            var inputs = new StackLayout
            {
                Margin = new Thickness(2, 10, 2, 20),
                Spacing = 10
            };
            inputs.Children.Add(CreateBorderFrame(new Thickness(0, -5, 0, 0), 7, pickerGrid));
            inputs.Children.Add(CreateBorderFrame(new Thickness(0, 5, 0, 0), 10, distancelbl));
            inputs.Children.Add(CreateBorderFrame(new Thickness(0, 5, 0, 0), 10, farelbl));

            // CreateCard puts the card in row 0 spanning two rows, so the ADD button in row 1 is
            // drawn over the card's lower part, inside the room left by the 20-unit bottom margin.
            var inputCard = CreateCard(new Thickness(0, 0, 0, 20));
            inputCard.SetBinding(VisualElement.IsVisibleProperty, "IsModeOfTransportVisible");
            inputCard.Content = inputs;
            section.Children.Add(inputCard);

            var addButton = new MaterialButton
            {
                Text = "ADD",
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold,
                BackgroundColor = GetResourceColor("AddBlueButtonColor"),
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 10,
                WidthRequest = ForMobilePlatforms(80),
                HeightRequest = ForMobilePlatforms(40)
            };
            addButton.SetValue(MaterialButton.ElevationProperty, 5f);
            addButton.SetBinding(Button.CommandProperty, "AddModeOfTransportCommand");
            // The ADD button and the input card share one visibility flag, so both appear or hide
            // together.
            addButton.SetBinding(VisualElement.IsVisibleProperty, "IsModeOfTransportVisible");
            addButton.FontSize = Device.GetNamedSize(NamedSize.Medium, addButton);
            Grid.SetRow(addButton, 1);
            section.Children.Add(addButton);

            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(15, 5, 0, 5)
            };
            // Star widths split the header as 0.8 : 1 : 1; on a 280-unit-wide header that gives
            // Mode 80 and Distance and Fare 100 each.
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.8, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.Children.Add(CreateColumnHeader("Mode", 0));
            headerGrid.Children.Add(CreateColumnHeader("Distance(km)", 1));
            headerGrid.Children.Add(CreateColumnHeader("Fare(Rs.)", 2));

            ModeOfTransportDetailsList = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                StyleId = "ModeOfTransportDetailsList",
                SelectionMode = ListViewSelectionMode.None,
                HasUnevenRows = true,
                SeparatorColor = Color.Silver,
                Margin = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Header = new Frame
                {
                    HasShadow = false,
                    CornerRadius = 8,
                    BackgroundColor = Color.FromRgb(207, 208, 209),
                    Padding = new Thickness(0),
                    HeightRequest = 50,
                    Content = headerGrid
                },
                ItemTemplate = CreateModeOfTransportTemplate()
            };
            ModeOfTransportDetailsList.SetBinding(VisualElement.IsVisibleProperty, "IsAddedModeOfTransportListVisible");
            ModeOfTransportDetailsList.SetBinding(ListView.ItemsSourceProperty, "AddedModeofTransportList");
            // The list height comes from the view model rather than from measuring the rows, so
            // rows beyond that height are only reachable by scrolling within the list.
            ModeOfTransportDetailsList.SetBinding(VisualElement.HeightRequestProperty, "AddedModeOfTransportListHeight");

            var listFrame = new Frame
            {
                HasShadow = false,
                CornerRadius = 8,
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgb(233, 233, 233),
                Margin = new Thickness(0, 5, 0, 0),
                Content = ModeOfTransportDetailsList
            };
            Grid.SetRow(listFrame, 2);
            section.Children.Add(listFrame);

            return section;
        }

        private View CreateFaresCard()
        {
            // All six entries use "Fare" as the placeholder, and each binds to its own view model
            // property; the order of the AddFareRow calls below, not the order here, sets the
            // display order.
            headquarterlbl = CreateAmountEntry("headquarterlbl", "Fare", "HQFare");
            exheadquarter = CreateAmountEntry("exheadquarter", "Fare", "ExHQFare");
            osfare = CreateAmountEntry("osfare", "Fare", "OSFare");
            miscfarelbl = CreateAmountEntry("miscfarelbl", "Fare", "MISCFare");
            phonefarelbl = CreateAmountEntry("phonefarelbl", "Fare", "PhoneFare");
            otherfarelbl = CreateAmountEntry("otherfarelbl", "Fare", "OtherFare");

            var fares = new StackLayout
            {
                Margin = new Thickness(5, 5),
                Spacing = 10,
                Padding = new Thickness(10)
            };
            // Disabling this stack disables all six fare entries and the remarks editor at once.
            fares.SetBinding(VisualElement.IsEnabledProperty, "IsExpensesDetailEnabled");

            AddFareRow(fares, "Head Quarters", headquarterlbl);
            AddFareRow(fares, "Ex-Head Quarters", exheadquarter);
            AddFareRow(fares, "OS", osfare);
            AddFareRow(fares, "MISC", miscfarelbl);
            AddFareRow(fares, "Phone", phonefarelbl);
            AddFareRow(fares, "Other", otherfarelbl);

            fares.Children.Add(CreateHeading("Remarks", new Thickness(0)));
            var remarksEditor = new CustomEditor
            {
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The placeholder color binds to a view model property named FrameBorderColor, a
            // different source from the FrameBorderColor application resource read by
            // CreateBorderFrame.
            remarksEditor.SetBinding(Editor.PlaceholderColorProperty, "FrameBorderColor");
            remarksEditor.SetBinding(Editor.TextProperty, "Remark");
            remarksEditor.FontSize = Device.GetNamedSize(NamedSize.Medium, remarksEditor);
            fares.Children.Add(CreateBorderFrame(new Thickness(0, -5, 0, 5), 7, remarksEditor));

            // The card's padding is cleared after creation so that the inner stack's own padding
            // alone sets the spacing.
            var card = CreateCard(new Thickness(0));
            card.Padding = new Thickness(0);
            card.Content = fares;
            return card;
        }

        /// <summary>
        /// Each row is a caption followed by the entry wrapped in a bordered frame with 10 units of
        /// iOS vertical padding.
        /// </summary>
        private void AddFareRow(StackLayout container, string caption, Entry entry)
        {
            container.Children.Add(CreateHeading(caption, new Thickness(0)));
            container.Children.Add(CreateBorderFrame(new Thickness(0, 5, 0, 0), 10, entry));
        }

        /// <summary>
        /// The handler is attached before the binding is set, so the handler sees every bound value
        /// that arrives once a binding context exists.
        /// </summary>
        private Entry CreateAmountEntry(string name, string placeholder, string bindingPath)
        {
            // StyleId carries the field name; the numeric keyboard guides input, but the text
            // still reaches the view model as an unparsed string.
            var entry = new Entry
            {
                StyleId = name,
                Keyboard = Keyboard.Numeric,
                Placeholder = placeholder,
                Margin = new Thickness(10, 0),
                HorizontalOptions = LayoutOptions.Fill
            };
            entry.TextChanged += Handle_TextChanged;
            entry.SetBinding(Entry.TextProperty, bindingPath);
            entry.FontSize = Device.GetNamedSize(NamedSize.Medium, entry);
            return entry;
        }

        /// <summary>
        /// Produces the black medium-size captions used for section and fare titles.
        /// </summary>
        private static Label CreateHeading(string text, Thickness margin)
        {
            var label = new Label
            {
                Text = text,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Start,
                Margin = margin
            };
            label.FontSize = Device.GetNamedSize(NamedSize.Medium, label);
            return label;
        }

        /// <summary>
        /// Sets the column for a header label of the list's header grid; columns 0 to 2 match the
        /// star widths defined there.
        /// </summary>
        private static Label CreateColumnHeader(string text, int column)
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
        /// Grid row 0 and span 2 only take effect when the card's parent is a Grid, as in the mode
        /// section; inside the page's StackLayout they are ignored.
        /// </summary>
        private static MaterialFrame CreateCard(Thickness margin)
        {
            var card = new MaterialFrame
            {
                CornerRadius = 10,
                BorderColor = Color.White,
                BackgroundColor = Color.White,
                HasShadow = false,
                Margin = margin
            };
            card.SetValue(MaterialFrame.ElevationProperty, 5f);
            Grid.SetRow(card, 0);
            Grid.SetRowSpan(card, 2);
            return card;
        }

        /// <summary>
        /// Wraps content in a stack whose enabled state follows IsExpensesDetailEnabled, then in a
        /// card with a 20-unit bottom margin.
        /// </summary>
        private static MaterialFrame CreateDetailCard(View content)
        {
            var stack = new StackLayout { Margin = new Thickness(2, 5, 2, 5) };
            stack.SetBinding(VisualElement.IsEnabledProperty, "IsExpensesDetailEnabled");
            stack.Children.Add(content);

            var card = CreateCard(new Thickness(0, 0, 0, 20));
            card.Content = stack;
            return card;
        }

        /// <summary>
        /// Padding applies only on iOS, and only vertically; with iosVerticalPadding 7 the frame
        /// gets 7 units above and below and none at the sides, while other platforms get zero
        /// padding.
        /// </summary>
        private static Frame CreateBorderFrame(Thickness margin, double iosVerticalPadding, View content)
        {
            return new Frame
            {
                HasShadow = false,
                CornerRadius = 10,
                BorderColor = GetResourceColor("FrameBorderColor"),
                Margin = margin,
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, iosVerticalPadding) : new Thickness(0),
                Content = content
            };
        }

        /// <summary>
        /// Returns the value unchanged on iOS or Android and 0 elsewhere; the ADD button therefore
        /// requests 80 by 40 on phones and 0 by 0 on other platforms.
        /// </summary>
        private static double ForMobilePlatforms(double value)
        {
            return Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android ? value : 0;
        }

        /// <summary>
        /// Reads from the application-wide resource dictionary; a missing key or a value that is
        /// not a Color raises an exception here rather than falling back to a default.
        /// </summary>
        private static Color GetResourceColor(string key)
        {
            return (Color)Application.Current.Resources[key];
        }
        
    }
}
