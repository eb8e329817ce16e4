/*
 * Builds the view cell for each row of the added-items list. Each cell is a grid holding item,
 * quantity and return-reason labels plus a remove icon. The labels and the icon's visibility bind
 * to properties of the row item. The icon's tap command is resolved through the binding context of
 * AddItemsSelectedList, and the tapped row is passed as the command parameter. CreateDetailLabel
 * builds every caption-and-value label the same way.
 */
namespace ZenreVo.Views
{
    using System;
    using AutoMapper;
    using LiteDB;
    using Refractored.XamForms.PullToRefresh;
    using ZenreVo.Helper;
    using ZenreVo.Services;
    using Xamarin.Forms;
    public partial class NewReturnOrderPage : ContentPage
    {
        /// <summary>
        /// Loads the cells of the added-items list: InitializeComponent hands it the views the
        /// list sits in and the page, and LoadDataTemplate builds one selected-line cell per row.
        /// </summary>
        private class AddedItemTemplate
        {
            public object[] parentValues;
            /// <summary>
            /// Must be set before LoadDataTemplate is called, or that call throws a
            /// NullReferenceException.
            /// </summary>
            public NewReturnOrderPage root;

            public object LoadDataTemplate()
            {
                // Each call builds a fresh cell, so no two rows share view instances.
                return root.CreateAddItemsSelectedCell();
            }
        }

        private ViewCell CreateAddItemsSelectedCell()
        {
            // No row or column definitions are declared, so the grid creates them from the row and
            // column indexes set on its children below.
            var grid = new Grid
            {
                Margin = new Thickness(0),
                RowSpacing = 0
            };

            var itemLabel = CreateDetailLabel("Item \n", "ProductName", LayoutOptions.Start);
            Grid.SetRow(itemLabel, 0);
            Grid.SetColumn(itemLabel, 0);
            grid.Children.Add(itemLabel);

            var quantityLabel = CreateDetailLabel("Quantity \n", "Quantity", LayoutOptions.Start);
            Grid.SetRow(quantityLabel, 0);
            Grid.SetColumn(quantityLabel, 1);
            grid.Children.Add(quantityLabel);

            // Sits in the second row under the item label and is centred vertically there, unlike
            // the two top-row labels.
            var reasonLabel = CreateDetailLabel("Return reason \n", "ReasonOfReturn", LayoutOptions.Center);
            Grid.SetRow(reasonLabel, 1);
            Grid.SetColumn(reasonLabel, 0);
            grid.Children.Add(reasonLabel);

            var removeLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                Padding = new Thickness(7, 10, 7, 0)
            };
            Grid.SetRow(removeLayout, 0);
            // Shares the quantity label's cell. It is added to the grid later, so it is drawn on
            // top, and End alignment pins it to the right edge.
            Grid.SetColumn(removeLayout, 1);
            removeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAddVisible");

            var removeTap = new TapGestureRecognizer();
            // The cell's binding context is the row item, so the command is read from the list's
            // own binding context instead.
            removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.OnRemoveStockFromAddItemListTapped", source: AddItemsSelectedList));
            // Binds to the row item itself, so the command receives the row being removed.
            removeTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
            removeLayout.GestureRecognizers.Add(removeTap);

            removeLayout.Children.Add(new Image
            {
                Margin = new Thickness(0, 0, 8, 0),
                Source = "cancelIcon.png",
                HeightRequest = 18,
                WidthRequest = 18,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Aspect = Aspect.AspectFit
            });
            grid.Children.Add(removeLayout);

            return new ViewCell { View = grid };
        }

        private static Label CreateDetailLabel(string caption, string valuePath, LayoutOptions verticalOptions)
        {
            // Computed once per label so that the caption and value spans match in size.
            double fontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

            var captionSpan = new Span
            {
                Text = caption,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                FontSize = fontSize
            };

            var valueSpan = new Span
            {
                TextColor = Color.Black,
                FontAttributes = FontAttributes.None,
                FontSize = fontSize
            };
            // The caption ends in a newline, so the bound value starts on the second line. Because
            // MaxLines is 2, a value that wraps past that line is cut off with an ellipsis.
            valueSpan.SetBinding(Span.TextProperty, valuePath);

            var formatted = new FormattedString();
            formatted.Spans.Add(captionSpan);
            formatted.Spans.Add(valueSpan);

            return new Label
            {
                Margin = new Thickness(10),
                MaxLines = 2,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = verticalOptions,
                VerticalTextAlignment = TextAlignment.Center,
                FormattedText = formatted
            };
        }
    }
}
