/*
 * Builds one list cell in code: a rounded frame holding a grid with a thin colored strip on the
 * left and a content area on the right. Each view binds to the row item for the client name, the
 * address, the strip color and the status flags. Tapping anywhere in the row runs the item's
 * ItemSelectedCommand. The cancel button instead binds to a command on assignedListView's context,
 * and that field is read each time a cell is built. Four views share the right-hand column and are
 * shown or hidden by bound flags.
 */
using ZenreVo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenreVo.Views {
	public partial class ListOfVistsPage : ContentPage {
		ViewCell CreateVisitCell ()
		{
			var cell = new ViewCell ();
			var mainFram = new MaterialFrame ();
			var nameScope = new NameScope ();
			// The name scope registers the frame under "mainFram" so that name can be looked up
			// within this cell.
			NameScope.SetNameScope (cell, nameScope);
			((INameScope)nameScope).RegisterName ("mainFram", mainFram);
			// StyleId is set only when it is still empty, so a value assigned elsewhere is kept.
			if (mainFram.StyleId == null)
				mainFram.StyleId = "mainFram";
			// Elevation is set through its bindable property because there is no plain property
			// setter here.
			mainFram.SetValue (MaterialFrame.ElevationProperty, 5f);
			mainFram.HasShadow = false;
			mainFram.BorderColor = Color.White;
			mainFram.CornerRadius = 10f;
			mainFram.Margin = new Thickness (3, 8);
			mainFram.Padding = new Thickness (0);
			mainFram.HeightRequest = 90;
			mainFram.MinimumHeightRequest = 90;
			// Binding to "." passes the cell's item on explicitly, so the frame's context always
			// matches the row.
			mainFram.SetBinding (BindableObject.BindingContextProperty, ".");

			var outerGrid = new Grid { ColumnSpacing = 5 };
			outerGrid.SetBinding (BindableObject.BindingContextProperty, ".");
			// The first column is fixed at 5 units wide for the sync strip, and the star column
			// takes the rest of the width.
			outerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = new GridLength (5) });
			outerGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			var selectTap = new TapGestureRecognizer ();
			// Because outerGrid's context is the row item, this command is resolved on the item
			// and not on the page.
			selectTap.SetBinding (TapGestureRecognizer.CommandProperty, "ItemSelectedCommand");
			outerGrid.GestureRecognizers.Add (selectTap);

			var syncBox = new BoxView {
				CornerRadius = new CornerRadius (0),
				VerticalOptions = LayoutOptions.Fill
			};
			Grid.SetColumn (syncBox, 0);
			// The strip has no fixed color; it is painted only by the item's SyncingColor.
			syncBox.SetBinding (VisualElement.BackgroundColorProperty, "SyncingColor");
			outerGrid.Children.Add (syncBox);

			var contentGrid = new Grid {
				Padding = new Thickness (15, 15, 5, 15),
				ColumnSpacing = 5
			};
			Grid.SetColumn (contentGrid, 1);
			contentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Star });
			// The star column holds the client text, and the auto column sizes to the widest
			// visible view in column 1.
			contentGrid.ColumnDefinitions.Add (new ColumnDefinition { Width = GridLength.Auto });

			var clientStack = new StackLayout ();
			Grid.SetColumn (clientStack, 0);

			var nameLabel = new Label {
				FontSize = Device.GetNamedSize (NamedSize.Medium, typeof (Label)),
				TextColor = Color.Black,
				MaxLines = 1,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			nameLabel.SetBinding (Label.TextProperty, "ClientName");
			clientStack.Children.Add (nameLabel);

			var addressLabel = new Label {
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			addressLabel.SetBinding (Label.TextProperty, "ClientAddress");
			object grayTextColor;
			// The page's resources are checked first, then the application's. If neither has the
			// key, the indexer throws, and the cast needs the value to be a Color.
			if (!Resources.TryGetValue ("GrayTextColor", out grayTextColor))
				grayTextColor = Application.Current.Resources ["GrayTextColor"];
			addressLabel.TextColor = (Color)grayTextColor;
			addressLabel.MaxLines = 2;
			addressLabel.LineBreakMode = LineBreakMode.TailTruncation;
			clientStack.Children.Add (addressLabel);
			contentGrid.Children.Add (clientStack);

			var cancelStack = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (0, 10),
				VerticalOptions = LayoutOptions.Center
			};
			Grid.SetColumn (cancelStack, 1);
			// The cancel button is shown only while IsCancelable is true.
			cancelStack.SetBinding (VisualElement.IsVisibleProperty, "IsCancelable");
			var cancelTap = new TapGestureRecognizer ();
			// The cancel command is on the list view's binding context rather than on the row
			// item, so it is reached through assignedListView. The row item itself is passed as
			// the parameter.
			cancelTap.SetBinding (TapGestureRecognizer.CommandProperty,
				new Binding ("BindingContext.CancelClientVisit", source: assignedListView));
			cancelTap.SetBinding (TapGestureRecognizer.CommandParameterProperty, ".");
			cancelStack.GestureRecognizers.Add (cancelTap);

			var cancelImage = new Image {
				Margin = new Thickness (0, 5, 0, 5),
				Source = ImageSource.FromFile ("cancelIcon.png"),
				HeightRequest = 12,
				WidthRequest = 12,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Center,
				Aspect = Aspect.AspectFit
			};
			cancelStack.Children.Add (cancelImage);

			var cancelLabel = new Label {
				Margin = new Thickness (0, 5, 5, 5),
				Text = "Cancel",
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label)),
				VerticalOptions = LayoutOptions.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			cancelStack.Children.Add (cancelLabel);
			contentGrid.Children.Add (cancelStack);

			var cancelledLabel = new Label {
				Margin = new Thickness (5, 0, 6, 0),
				Text = "Cancelled",
				MaxLines = 2,
				TextColor = Color.Gray,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
			};
			// The cancel button and the three status labels all sit in column 1 and overlap. If
			// more than one of their flags is true, the views draw on top of each other.
			Grid.SetColumn (cancelledLabel, 1);
			cancelledLabel.SetBinding (VisualElement.IsVisibleProperty, "IsCancelledVisible");
			contentGrid.Children.Add (cancelledLabel);

			var completedLabel = new Label {
				Margin = new Thickness (5, 0, 6, 0),
				Text = "Completed",
				MaxLines = 2,
				TextColor = Color.Green,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
			};
			Grid.SetColumn (completedLabel, 1);
			completedLabel.SetBinding (VisualElement.IsVisibleProperty, "IsCompletedVisible");
			contentGrid.Children.Add (completedLabel);

			var checkOutPendingLabel = new Label {
				Margin = new Thickness (5, 0, 6, 0),
				Text = "Check out pending",
				MaxLines = 2,
				TextColor = Color.FromHex ("#0094DE"),
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize (NamedSize.Small, typeof (Label))
			};
			Grid.SetColumn (checkOutPendingLabel, 1);
			checkOutPendingLabel.SetBinding (VisualElement.IsVisibleProperty, "IsCheckOutPendingVisible");
			contentGrid.Children.Add (checkOutPendingLabel);

			outerGrid.Children.Add (contentGrid);
			// The views are nested only after they are all built: frame, then outerGrid, then the
			// strip and contentGrid.
			mainFram.Content = outerGrid;
			cell.View = mainFram;
			return cell;
		}
	}
}
