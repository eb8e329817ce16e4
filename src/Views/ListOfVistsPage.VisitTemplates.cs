/*
 * Builds, in code, the card used as a row in the page's visit lists: a thin colour strip bound to
 * the item's SyncingColor, the client name and address, and a right-hand status column. That
 * column holds a Cancel button and three status labels, and the item's boolean flags choose which
 * are shown. LoadDataTemplate returns the DataTemplate. VisitTemplate and its four empty
 * subclasses reach it through their root page field and call CreateContent to build one ViewCell
 * per call. Tapping the card runs the item's ItemSelectedCommand, and tapping Cancel runs
 * CancelClientVisit on assignedListView's BindingContext with the item as the parameter.
 */
using ZenreVo.Helper;
using Xamarin.Forms;

namespace ZenreVo.Views
{
    public partial class ListOfVistsPage : ContentPage
    {
        /// <summary>
        /// Builds the per-row cell for the visit lists; the factory runs once per created cell, so
        /// each row gets its own controls and gesture recognizers.
        /// </summary>
        DataTemplate LoadDataTemplate()
        {
            return new DataTemplate(() =>
            {
                var clientNameLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    TextColor = Color.Black,
                    MaxLines = 1,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                // Relative paths like this resolve against the row's BindingContext, which is the
                // list item, so the item must expose ClientName.
                clientNameLabel.SetBinding(Label.TextProperty, "ClientName");

                var clientAddressLabel = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    VerticalOptions = LayoutOptions.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    MaxLines = 2,
                    LineBreakMode = LineBreakMode.TailTruncation
                };
                clientAddressLabel.SetBinding(Label.TextProperty, "ClientAddress");
                // The colour comes from a dynamic resource, so it follows changes to the
                // GrayTextColor resource without rebuilding the cell.
                clientAddressLabel.SetDynamicResource(Label.TextColorProperty, "GrayTextColor");

                var clientStack = new StackLayout
                {
                    Children =
                    {
                        clientNameLabel,
                        clientAddressLabel
                    }
                };
                // Column 0 of mainFrameside is the star column, so the client text takes whatever
                // width the status column leaves.
                Grid.SetColumn(clientStack, 0);

                var cancelTap = new TapGestureRecognizer();
                // Explicit source: the path is resolved on assignedListView rather than on the
                // item, so CancelClientVisit must live on that view's BindingContext, and cancel
                // taps from every list that uses this template go to that one object.
                cancelTap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.CancelClientVisit", source: assignedListView));
                // The "." path passes the row's own item, so the command knows which visit to
                // cancel.
                cancelTap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");

                var cancelStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(0, 10),
                    VerticalOptions = LayoutOptions.Center,
                    GestureRecognizers =
                    {
                        cancelTap
                    },
                    Children =
                    {
                        new Image
                        {
                            // Only top and bottom margins are set, so the icon sits flush against
                            // the Cancel label beside it.
                            Margin = new Thickness(0, 5, 0, 5),
                            Source = ImageSource.FromFile("cancelIcon.png"),
                            HeightRequest = 12,
                            WidthRequest = 12,
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.Center,
                            Aspect = Aspect.AspectFit
                        },
                        new Label
                        {
                            Margin = new Thickness(0, 5, 5, 5),
                            Text = "Cancel",
                            FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                            VerticalOptions = LayoutOptions.Center,
                            VerticalTextAlignment = TextAlignment.Center
                        }
                    }
                };
                Grid.SetColumn(cancelStack, 1);
                // cancelStack and the three status labels below all sit in column 1 of the same
                // grid row, so they overlap, and the item's visibility flags alone decide what
                // shows there.
                cancelStack.SetBinding(VisualElement.IsVisibleProperty, "IsCancelable");

                var cancelledLabel = new Label
                {
                    Margin = new Thickness(5, 0, 6, 0),
                    Text = "Cancelled",
                    MaxLines = 2,
                    TextColor = Color.Red,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                Grid.SetColumn(cancelledLabel, 1);
                cancelledLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCancelledVisible");

                var completedLabel = new Label
                {
                    Margin = new Thickness(5, 0, 6, 0),
                    Text = "Completed",
                    MaxLines = 2,
                    TextColor = Color.Green,
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                Grid.SetColumn(completedLabel, 1);
                completedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCompletedVisible");

                var checkOutPendingLabel = new Label
                {
                    Margin = new Thickness(5, 0, 6, 0),
                    Text = "Check out pending",
                    MaxLines = 2,
                    TextColor = Color.FromHex("#0094DE"),
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };
                Grid.SetColumn(checkOutPendingLabel, 1);
                checkOutPendingLabel.SetBinding(VisualElement.IsVisibleProperty, "IsCheckOutPendingVisible");

                // The Auto column sizes to the visible status element. For example, if only
                // "Completed" is visible, the client text gets the card width minus that label,
                // its 5+6 margins, the 5 spacing and the 15+5 padding.
                var mainFrameside = new Grid
                {
                    Padding = new Thickness(15, 15, 5, 15),
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    },
                    Children =
                    {
                        clientStack,
                        cancelStack,
                        cancelledLabel,
                        completedLabel,
                        checkOutPendingLabel
                    }
                };
                Grid.SetColumn(mainFrameside, 1);

                // With no fixed height and Fill, the strip stretches to the full card height and
                // shows only the bound SyncingColor.
                var syncingBox = new BoxView
                {
                    CornerRadius = new CornerRadius(0),
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(syncingBox, 0);
                syncingBox.SetBinding(VisualElement.BackgroundColorProperty, "SyncingColor");

                var itemTap = new TapGestureRecognizer();
                // Unlike the cancel command, this path is relative, so ItemSelectedCommand is
                // looked up on the item itself.
                itemTap.SetBinding(TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");

                // The 5-unit first column holds the sync strip. The tap recognizer sits on the
                // whole grid, so taps anywhere on the card not taken by cancelStack's own
                // recognizer run ItemSelectedCommand.
                var contentGrid = new Grid
                {
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(5) },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    GestureRecognizers =
                    {
                        itemTap
                    },
                    Children =
                    {
                        syncingBox,
                        mainFrameside
                    }
                };
                // Binding to "." gives the grid the same item as the cell, so the relative paths
                // above resolve against it.
                contentGrid.SetBinding(BindableObject.BindingContextProperty, ".");

                // The fixed 90 height and minimum keep every card the same size, whatever the
                // address wraps to within its two lines.
                var mainFram = new MaterialFrame
                {
                    StyleId = "mainFram",
                    Elevation = 5,
                    HasShadow = false,
                    BorderColor = Color.White,
                    CornerRadius = 10,
                    Margin = new Thickness(3, 8),
                    Padding = new Thickness(0),
                    HeightRequest = 90,
                    MinimumHeightRequest = 90,
                    Content = contentGrid
                };
                mainFram.SetBinding(BindableObject.BindingContextProperty, ".");

                return new ViewCell
                {
                    View = mainFram
                };
            });
        }

        /// <summary>
        /// Row factory for the page's visit lists: each row is one cell of LoadDataTemplate, so
        /// all four lists show the same card.
        /// </summary>
        class VisitTemplate
        {
            /// <summary>
            /// Must be set before LoadDataTemplate is called; a null root throws
            /// NullReferenceException there.
            /// </summary>
            public ListOfVistsPage root;

            /// <summary>
            /// Each call builds a new DataTemplate and runs its factory once, returning a fresh
            /// ViewCell whose controls and recognizers are not shared with other rows.
            /// </summary>
            public object LoadDataTemplate()
            {
                return root.LoadDataTemplate().CreateContent();
            }
        }

        /// <summary>
        /// None of these four subclasses adds members, so they inherit root and LoadDataTemplate
        /// unchanged and differ only in type.
        /// </summary>
        class AssignedVisitTemplate : VisitTemplate
        {
        }

        class UnassignedVisitTemplate : VisitTemplate
        {
        }

        class FollowupVisitTemplate : VisitTemplate
        {
        }

        class CancelledVisitTemplate : VisitTemplate
        {
        }
    }
}
