/*
 * Builds the row layout for the list of selected items. Each row is a grid with seller, product
 * and quantity labels in columns 0 to 2, plus a cancel icon in column 2 that shows only while the
 * item's IsAddVisible is true. Tapping the icon runs a remove command taken from the list's
 * binding context and passes it the tapped item. AddedItemCellTemplate produces one row per call,
 * and CreateSelectedItemLabel gives every label the same styling.
 */
using ZenreVo.Helper;
using ZenreVo.Models;
using ZenreVo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Newtonsoft.Json;

namespace ZenreVo.Views
{
    public partial class NewsOrderPage : ContentPage
    {
        private DataTemplate CreateSelectedItemTemplate()
        {
            // The factory runs once per created cell, so each row gets its own grid, labels and
            // tap recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(15, 7, 0, 0),
                    HeightRequest = 44
                };
                // Binds the grid to the row's own item, so the label paths and IsAddVisible
                // resolve against that item.
                grid.SetBinding(BindableObject.BindingContextProperty, ".");

                grid.Children.Add(CreateSelectedItemLabel("SellerName", new Thickness(10), 0));
                grid.Children.Add(CreateSelectedItemLabel("ProductName", new Thickness(10), 1));
                // The wider right margin keeps the quantity text clear of the icon that shares
                // column 2.
                grid.Children.Add(CreateSelectedItemLabel("Quantity", new Thickness(10, 10, 20, 10), 2));

                var removeLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0),
                    Padding = new Thickness(7, 2)
                };
                // Sharing column 2 with Quantity and aligning to End places the icon at the row's
                // right edge.
                Grid.SetColumn(removeLayout, 2);
                removeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");

                var removeTap = new TapGestureRecognizer();
                // The command is read from the list's BindingContext, not from the row's item, and
                // "." passes the tapped item so the handler knows which entry to remove.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OnRemoveStockFromAddItemListTapped", source: AddItemsSelectedList));
                removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                removeLayout.GestureRecognizers.Add(removeTap);

                removeLayout.Children.Add(new Image
                {
                    Margin = new Thickness(0, 0, 8, 0),
                    Source = ImageSource.FromFile("cancelIcon.png"),
                    HeightRequest = 18,
                    WidthRequest = 18,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Aspect = Aspect.AspectFit
                });
                grid.Children.Add(removeLayout);

                // The grid is wrapped in a ViewCell because list rows are supplied as cells.
                return new ViewCell { View = grid };
            });
        }

        /// <summary>
        /// Loads the rows of the added items list: each call builds one row from the page's
        /// selected-item template. parentValues holds the views the page built around the list.
        /// </summary>
        class AddedItemCellTemplate
        {
            public NewsOrderPage root;
            public object[] parentValues;

            public object LoadDataTemplate()
            {
                // Creates a new template on each call and runs its factory once, returning one
                // ViewCell.
                return root.CreateSelectedItemTemplate().CreateContent();
            }
        }

        private static Label CreateSelectedItemLabel(string path, Thickness margin, int column)
        {
            var label = new Label
            {
                Margin = margin,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            Grid.SetColumn(label, column);
            // The path is resolved against the row's item, and tail truncation cuts off long
            // values instead of wrapping them.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
