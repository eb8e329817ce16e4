/*
 * Shows one visit's details by binding the page to a VisitDetailViewModel, and builds the template
 * for the uploaded-photo list in code. Each photo item becomes a 100×100 rounded tile showing the
 * item's Image, with a small cancel badge pinned to the top-right corner. Tapping the badge passes
 * that item to the view model's RemoveImageFromUploadList command.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using ZenreVo.ViewModels;
using ZenreVo.Helper;
using ZenreVo.Models;

namespace ZenreVo.Views
{
	public partial class VisitDetailPage : ContentPage
	{
		/// <summary>
		/// The same instance that is set as BindingContext, kept so the page can reach the view
		/// model directly.
		/// </summary>
		VisitDetailViewModel viewModel;
		/// <summary>
		/// Opens the visit for check-out, or read-only when callingFrom is MyVisitStatus.Completed.
		/// </summary>
		public VisitDetailPage(VisitScheduleListModel visit, long callingFrom) : this(new VisitDetailViewModel(visit, callingFrom))
		{
		}
		public VisitDetailPage(VisitDetailViewModel viewModel)
		{
			// Must run before the template is built, because the template uses the UploadImgList
			// and pageLayout elements that it creates.
			InitializeComponent();
			BindingContext = this.viewModel = viewModel;
			UploadImgList.ItemTemplate = new DataTemplate(() =>
			{
				MaterialFrame frame = new MaterialFrame()
				{
					Elevation = 5,
					HasShadow = false,
					CornerRadius = 7,
					OutlineColor = (Color)Application.Current.Resources["BlueButtonColor"],
					Padding = 0,
					Margin = 3,
					HeightRequest = 100,
					MinimumHeightRequest = 100,
					WidthRequest = 100,
					MinimumWidthRequest = 100
				};
				// Each tile's context is its photo item, so the "Image" and "IsAddVisible" paths
				// below resolve against that item.
				frame.SetBinding(BindingContextProperty, ".");
				Grid grid = new Grid()
				{
					Margin = 0,
					Padding = 0,
				};
				grid.SetBinding(BindingContextProperty, ".");
				Image image = new Image()
				{
					BackgroundColor = Color.Silver,
					Aspect = Aspect.AspectFill
				};
				image.SetBinding(Image.SourceProperty, "Image", BindingMode.TwoWay);
				grid.Children.Add(image);
				Frame imgFrame = new Frame()
				{
					CornerRadius = 6,
					HeightRequest = 30, MinimumHeightRequest = 30,
					WidthRequest = 30, MinimumWidthRequest = 30,
					VerticalOptions = LayoutOptions.Start,
					HorizontalOptions = LayoutOptions.End,
					HasShadow = false,
					Padding = 0,
					Margin = new Thickness(0, 1, 1, 0)
				};
				imgFrame.SetBinding(BindingContextProperty, ".");
				// The badge, and with it the remove tap, only appears when the item's IsAddVisible
				// is true.
				imgFrame.SetBinding(IsVisibleProperty, "IsAddVisible");
				TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
				// The command lives on the page's view model, not on the photo item, so it is
				// resolved through the element named pageLayout; the photo item itself is passed as the
				// parameter.
				gestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("BindingContext.RemoveImageFromUploadList", source: pageLayout));
				gestureRecognizer.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
				imgFrame.GestureRecognizers.Add(gestureRecognizer);
				imgFrame.Content = new Image
				{
					Source = "cancelIcon.png",
					HeightRequest = 15,
					WidthRequest = 15,
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Aspect = Aspect.AspectFit
				};
				grid.Children.Add(imgFrame);
				frame.Content = grid;
				return frame;
			});
		}
	}
}
