/*
 * Builds the row template for a transport-fare list. Each row is a ViewCell whose grid shows the
 * bound item's Mode, Distance and Fare in columns 0 to 2, with a cancel icon right-aligned in the
 * Fare column. Tapping the icon runs a command taken from the list's own binding context and
 * passes the row's item to it. CreateCellLabel gives the three text cells the same styling.
 */
using Refractored.XamForms.PullToRefresh;
using ZenreVo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    public partial class ExpensesPage : ContentPage
    {
        private DataTemplate CreateModeOfTransportTemplate()
        {
            // The factory runs for each cell the list creates, so every row gets its own grid,
            // labels and tap recognizer.
            return new DataTemplate(() =>
            {
                var grid = new Grid
                {
                    Margin = new Thickness(0),
                    Padding = new Thickness(15, 7, 0, 0),
                    HeightRequest = 44
                };
                grid.SetBinding(BindingContextProperty, ".");

                var modeLabel = CreateCellLabel("Mode", new Thickness(10), 0);
                // Keeps the mode text on one line inside the 44-unit row height.
                modeLabel.MaxLines = 1;
                grid.Children.Add(modeLabel);

                grid.Children.Add(CreateCellLabel("Distance", new Thickness(10, 10, 10, 10), 1));
                grid.Children.Add(CreateCellLabel("Fare", new Thickness(10, 10, 20, 10), 2));

                var removeLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(0),
                    Padding = new Thickness(7, 2)
                };
                // The icon shares column 2 with the Fare label, and End alignment pins it to the
                // right edge.
                Grid.SetColumn(removeLayout, 2);

                var removeTap = new TapGestureRecognizer();
                // The row's context is only the item, so the command is read from
                // ModeOfTransportDetailsList's BindingContext instead.
                removeTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.OnRemoveFareFromListTapped", source: ModeOfTransportDetailsList));
                // "." passes the row's own item as the command parameter, so the command knows
                // which entry to remove.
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

                return new ViewCell { View = grid };
            });
        }

        private static Label CreateCellLabel(string path, Thickness margin, int column)
        {
            var label = new Label
            {
                Margin = margin,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.None
            };
            Grid.SetColumn(label, column);
            // The path is resolved against the row item, for example "Fare" reads that item's Fare
            // property.
            label.SetBinding(Label.TextProperty, path);
            return label;
        }
    }
}
