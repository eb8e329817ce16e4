/*
 * Builds, in code, the row template for the assigned visits list. Each row is a rounded frame
 * holding a two-column grid: a thin colored sync strip on the left and the client details on the
 * right. Every control binds to the row's visit item, except the cancel tap, which takes its
 * command from the list view's own binding context. The cancel control and three status labels
 * share the right-hand cell, so the item's visibility flags decide what appears there.
 */
using ZenreVo.Helper;
using Xamarin.Forms;

namespace ZenreVo.Views
{
    public partial class ListOfVistsPage : ContentPage
    {
        //Builds the card shown for each visit in the assigned visits list
        private DataTemplate CreateVisitItemTemplate(ListView assignedListView)
        {
            // The factory runs for each cell the list creates, so every row gets its own controls.
            // Rows share only the passed-in list view and the resources read below.
            return new DataTemplate(() =>
            {
                var mainFram = new MaterialFrame
                {
                    StyleId = "mainFram",
                    HasShadow = false,
                    BorderColor = Color.White,
                    CornerRadius = 10f,
                    Margin = new Thickness(3, 8),
                    Padding = new Thickness(0),
                    HeightRequest = 90,
                    MinimumHeightRequest = 90
                };
                mainFram.SetValue(MaterialFrame.ElevationProperty, 5f);
                // Binding the context to "." ties it explicitly to the inherited row item, which
                // here is the visit.
                mainFram.SetBinding(BindingContextProperty, ".");

                var cardGrid = new Grid { ColumnSpacing = 5 };
                cardGrid.SetBinding(BindingContextProperty, ".");
                // Column 0 is fixed at 5 units for the sync strip, and column 1 takes the
                // remaining width.
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(5) });
                cardGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var itemTap = new TapGestureRecognizer();
                // The command path is resolved on the visit item itself, so each item supplies its
                // own selection command. The tap covers the whole card grid.
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");
                cardGrid.GestureRecognizers.Add(itemTap);

                var syncIndicator = new BoxView
                {
                    CornerRadius = new CornerRadius(0),
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(syncIndicator, 0);
                // The strip's color comes entirely from the item, so the item sets what each sync
                // state looks like.
                syncIndicator.SetBinding(BackgroundColorProperty, "SyncingColor");
                cardGrid.Children.Add(syncIndicator);

                var contentGrid = new Grid
                {
                    Padding = new Thickness(15, 15, 5, 15),
                    ColumnSpacing = 5
                };
                Grid.SetColumn(contentGrid, 1);
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                // The Auto column sizes itself to the visible cancel or status content. The Star
                // column gives the client text whatever width remains, and that text is truncated
                // with an ellipsis.
                contentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                var clientStack = new StackLayout();
                Grid.SetColumn(clientStack, 0);

                var clientNameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Black,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                clientNameLabel.SetBinding(Label.TextProperty, "ClientName");
                clientStack.Children.Add(clientNameLabel);

                // A page-level resource wins. If the page has none, the application dictionary
                // must hold the key. Either way, the value is cast to Color below, so it must be a
                // Color.
                var grayTextColor = Resources != null && Resources.TryGetValue("GrayTextColor", out var pageColor)
                    ? pageColor
                    : Application.Current.Resources["GrayTextColor"];
                var clientAddressLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = (Color)grayTextColor,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                clientAddressLabel.SetBinding(Label.TextProperty, "ClientAddress");
                clientStack.Children.Add(clientAddressLabel);
                contentGrid.Children.Add(clientStack);

                var cancelStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 10),
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(cancelStack, 1);
                // The cancel control appears only while the item's IsCancelable is true.
                cancelStack.SetBinding(IsVisibleProperty, "IsCancelable");

                var cancelTap = new TapGestureRecognizer();
                // The command is not on the item. The explicit source reaches the list view's
                // binding context for CancelClientVisit, and the next line passes the visit item
                // as the command parameter.
                cancelTap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.CancelClientVisit", source: assignedListView));
                cancelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                cancelStack.GestureRecognizers.Add(cancelTap);

                cancelStack.Children.Add(new Image
                {
                    Margin = new Thickness(0, 5, 0, 5),
                    Source = ImageSource.FromFile("cancelIcon.png"),
                    HeightRequest = 12,
                    WidthRequest = 12,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Aspect = Aspect.AspectFit
                });
                cancelStack.Children.Add(new Label
                {
                    Margin = new Thickness(0, 5, 5, 5),
                    Text = "Cancel",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center
                });
                contentGrid.Children.Add(cancelStack);

                // All three labels sit in column 1, the same cell as the cancel control. If
                // several flags are true at once, they overlap.
                contentGrid.Children.Add(CreateStatusLabel("Cancelled", Color.Gray, "IsCancelledVisible"));
                contentGrid.Children.Add(CreateStatusLabel("Completed", Color.Green, "IsCompletedVisible"));
                contentGrid.Children.Add(CreateStatusLabel("Check out pending", Color.FromHex("#0094DE"), "IsCheckOutPendingVisible"));

                cardGrid.Children.Add(contentGrid);
                mainFram.Content = cardGrid;
                // The frame is wrapped in a ViewCell because a ListView's template must produce
                // cells, not bare views.
                return new ViewCell { View = mainFram };
            });
        }

        /// <summary>
        /// Makes a small label with fixed text and color, places it in column 1, and binds its
        /// visibility to the given property path on the row item.
        /// </summary>
        private static Label CreateStatusLabel(string text, Color textColor, string visibilityPath)
        {
            var statusLabel = new Label
            {
                Margin = new Thickness(5, 0, 6, 0),
                Text = text,
                MaxLines = 2,
                TextColor = textColor,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(statusLabel, 1);
            statusLabel.SetBinding(IsVisibleProperty, visibilityPath);
            return statusLabel;
        }
    }
}
