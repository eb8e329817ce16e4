/*
 * Builds a visit-schedule page in code: a header with add-visit, info and start-trip controls,
 * four stacked visit lists and a check-out button, all inside a pull-to-refresh layout. Each
 * control binds by property name to the page's binding context. OnAppearing and
 * OnBackButtonPressed share the static CommonHelper.BackCount to decide how many back presses
 * leave the page.
 */
using Refractored.XamForms.PullToRefresh;
using System;
using System.Collections.Generic;
using ZenreVo.Helper;
using ZenreVo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenreVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListOfVistsPage : ContentPage
    {
        DateTime StartTime;
        bool IsFirstLoad = true;

        ListOfVistsPage listOfVisitPage;
        MaterialFrame mainFrame;
        ListView assignedListView;
        ListView unassignedListView;
        ListView followupListView;
        ListView cancelledListview;

        public ListOfVistsPage()
        {
            InitializeComponent();

            if (Device.RuntimePlatform == Device.iOS)
            {
                Padding = new Thickness(0, 20, 0, 0);
            }
        }

        private void InitializeComponent()
        {
            listOfVisitPage = this;

            var blueButtonColor = (Color)Application.Current.Resources["BlueButtonColor"];
            var grayBackground = (Color)Application.Current.Resources["GrayBackground"];
            var accentColor = Color.FromHex("#0094DE");

            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            Title = "List Of Visits";

            // Add visit
            var addVisitLayout = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 5),
                Spacing = 0,
                Margin = new Thickness(0),
                HorizontalOptions = LayoutOptions.Start
            };
            addVisitLayout.SetBinding(VisualElement.IsEnabledProperty, "IsAddVisitEnable");
            var addVisitTap = new TapGestureRecognizer();
            addVisitTap.SetBinding(TapGestureRecognizer.CommandProperty, "OpenAddVisitPopupCommand");
            addVisitLayout.GestureRecognizers.Add(addVisitTap);

            var addVisitLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span
                        {
                            Text = "+",
                            TextColor = blueButtonColor,
                            FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                            FontAttributes = FontAttributes.Bold
                        },
                        new Span
                        {
                            Text = "Add Visit",
                            TextColor = blueButtonColor,
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                        }
                    }
                }
            };
            addVisitLayout.Children.Add(addVisitLabel);

            addVisitLayout.Children.Add(new Label
            {
                Text = "Add more visits for today.",
                TextColor = grayBackground,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start
            });

            // Visit schedule information
            var infoLayout = new StackLayout
            {
                Padding = new Thickness(15, 5, 15, 5),
                Spacing = 0,
                Margin = new Thickness(0, 0, 20, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            var infoBehavior = new ViewTappedButtonBehavior();
            infoBehavior.SetBinding(ViewTappedButtonBehavior.CommandProperty, "OnVisitScheduleInformation_Tapped");
            infoBehavior.SetValue(ViewTappedButtonBehavior.AnimationTypeProperty, AnimationType.Scale);
            infoLayout.Behaviors.Add(infoBehavior);
            infoLayout.Children.Add(new Label
            {
                Text = "\uF129",
                TextColor = Color.Red,
                FontFamily = "fontawesome",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            });

            // Start trip
            mainFrame = new MaterialFrame
            {
                HasShadow = false,
                BorderColor = accentColor,
                CornerRadius = 10f,
                Margin = new Thickness(3, 4, 3, 7),
                Padding = new Thickness(0),
                HeightRequest = 60,
                MinimumHeightRequest = 60
            };
            mainFrame.SetBinding(VisualElement.IsEnabledProperty, "IsStartTripEnable");
            mainFrame.SetBinding(VisualElement.IsVisibleProperty, "IsStartTripVisible");
            mainFrame.SetValue(MaterialFrame.ElevationProperty, 5f);

            var tripGrid = new Grid
            {
                ColumnSpacing = 5,
                BackgroundColor = Color.FromHex("#D8E8EF"),
                Padding = new Thickness(10, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };

            var routeNameLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#313131"),
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center
            };
            routeNameLabel.SetBinding(Label.TextProperty, "RouteName");
            Grid.SetColumn(routeNameLabel, 0);
            tripGrid.Children.Add(routeNameLabel);

            var startTripLayout = new StackLayout
            {
                Margin = new Thickness(0),
                Padding = new Thickness(15),
                HorizontalOptions = LayoutOptions.End
            };
            Grid.SetColumn(startTripLayout, 1);
            startTripLayout.SetBinding(VisualElement.IsEnabledProperty, "IsStartTripEnable");
            var startTripLayoutTap = new TapGestureRecognizer();
            startTripLayoutTap.SetBinding(TapGestureRecognizer.CommandProperty, "StartTripCommand");
            startTripLayout.GestureRecognizers.Add(startTripLayoutTap);

            var startTripLabel = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = accentColor,
                FontAttributes = FontAttributes.Bold,
                MaxLines = 1,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };
            startTripLabel.SetBinding(Label.TextProperty, "StartTripText");
            var startTripLabelTap = new TapGestureRecognizer();
            startTripLabelTap.SetBinding(TapGestureRecognizer.CommandProperty, "StartTripCommand");
            startTripLabel.GestureRecognizers.Add(startTripLabelTap);
            startTripLayout.Children.Add(startTripLabel);
            tripGrid.Children.Add(startTripLayout);

            mainFrame.Content = tripGrid;

            var headerGrid = new Grid
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            Grid.SetColumn(addVisitLayout, 0);
            Grid.SetRow(addVisitLayout, 0);
            headerGrid.Children.Add(addVisitLayout);
            Grid.SetColumn(infoLayout, 1);
            Grid.SetRow(infoLayout, 0);
            headerGrid.Children.Add(infoLayout);
            Grid.SetRow(mainFrame, 1);
            Grid.SetColumnSpan(mainFrame, 2);
            headerGrid.Children.Add(mainFrame);

            // Visit lists
            assignedListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5, 0, 5, 0),
                Header = new Label
                {
                    Text = "Assigned visits",
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.Black,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                },
                ItemTemplate = new DataTemplate(new AssignedVisitTemplate { root = this }.LoadDataTemplate)
            };
            assignedListView.SetBinding(VisualElement.IsEnabledProperty, "IsListEnable");
            assignedListView.SetBinding(VisualElement.HeightRequestProperty, "AssignedListViewHeight");
            assignedListView.SetBinding(ListView.ItemsSourceProperty, "AssignedVisits");

            unassignedListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5, 0, 5, 0),
                Header = new Label
                {
                    Text = "Unassigned visits",
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                },
                ItemTemplate = new DataTemplate(new UnassignedVisitTemplate { root = this }.LoadDataTemplate)
            };
            unassignedListView.SetBinding(VisualElement.IsEnabledProperty, "IsListEnable");
            unassignedListView.SetBinding(VisualElement.HeightRequestProperty, "UnassignedListViewHeight");
            unassignedListView.SetBinding(ListView.ItemsSourceProperty, "UnAssignedVisits");

            followupListView = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5, 0, 5, 0),
                Header = new Label
                {
                    Text = "Follow-up visits",
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                },
                ItemTemplate = new DataTemplate(new FollowupVisitTemplate { root = this }.LoadDataTemplate)
            };
            followupListView.SetBinding(VisualElement.IsEnabledProperty, "IsListEnable");
            followupListView.SetBinding(VisualElement.HeightRequestProperty, "FollowupListViewHeight");
            followupListView.SetBinding(ListView.ItemsSourceProperty, "FollowUpVisits");

            cancelledListview = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                IsEnabled = false,
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(5, 0, 5, 0),
                Header = new Label
                {
                    Text = "Cancelled visits",
                    TextColor = Color.Black,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.Start
                },
                ItemTemplate = new DataTemplate(new CancelledVisitTemplate { root = this }.LoadDataTemplate)
            };
            cancelledListview.SetBinding(VisualElement.HeightRequestProperty, "CancelledListviewHeight");
            cancelledListview.SetBinding(ListView.ItemsSourceProperty, "CancelledVisits");

            var listsLayout = new StackLayout();
            listsLayout.Children.Add(assignedListView);
            listsLayout.Children.Add(unassignedListView);
            listsLayout.Children.Add(followupListView);
            listsLayout.Children.Add(cancelledListview);

            var listsScrollView = new ScrollView
            {
                Margin = new Thickness(0, 0, 0, 4),
                Padding = new Thickness(0),
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = listsLayout
            };

            // Check out
            var checkOutButton = new Button
            {
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#2194DC"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Button)),
                CornerRadius = 8,
                Margin = new Thickness(10, 0, 10, 8),
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android) ? 40 : 0
            };
            checkOutButton.SetBinding(VisualElement.IsEnabledProperty, "IsListEnable");
            checkOutButton.SetBinding(Button.TextProperty, "ButtonText");
            checkOutButton.SetBinding(Button.CommandProperty, "CheckOutForTheDayOrTrip");

            var pageLayout = new StackLayout
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.Transparent,
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            pageLayout.Children.Add(headerGrid);
            pageLayout.Children.Add(listsScrollView);
            pageLayout.Children.Add(checkOutButton);

            var refreshLayout = new PullToRefreshLayout
            {
                IsPullToRefreshEnabled = true,
                RefreshColor = Color.Blue,
                Content = pageLayout
            };
            refreshLayout.SetBinding(PullToRefreshLayout.IsRefreshingProperty, "IsRefreshing");
            refreshLayout.SetBinding(PullToRefreshLayout.RefreshCommandProperty, "RefreshCommand");

            Content = refreshLayout;
        }

        protected override void OnAppearing()
        {
            // The first appearance only records StartTime; later appearances also reload the
            // visits.
            if (IsFirstLoad == true)
            {
                IsFirstLoad = false;
                StartTime = DateTime.Now;
            }
            else
            {
                // Each return to the page reloads the list, so a visit checked in or out meanwhile
                // shows its new state.
                _ = ((VisitScheduleViewModel)BindingContext).GetVisitsList();
            }

            // Assumes the binding context is a VisitScheduleViewModel; any other context makes
            // ViewModel null and the next line throws.
            var ViewModel = this.BindingContext as VisitScheduleViewModel;

            // An open popup sets the count to 1, so two back presses are needed; otherwise 2 lets
            // one press leave.
            if (ViewModel.IsPopupOpen == true)
            {
                CommonHelper.BackCount = 0;
                CommonHelper.BackCount = 1;
            }
            else
            {
                CommonHelper.BackCount = 0;
                CommonHelper.BackCount = 2;
            }

            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // Example: from 2, one press reaches 3 and leaves; from 1, the first press only warns.
            CommonHelper.BackCount = CommonHelper.BackCount + 1;
            if (CommonHelper.BackCount > 2)
            {
                // Resetting to 2 means the next return to this page starts from the one-press
                // state.
                CommonHelper.BackCount = 2;
                CommonHelper.RequireGPSToTrack = false;
                return base.OnBackButtonPressed();
            }

            CommonHelper.ShowWarningMessage("Click again to exit it");

            return true;
        }
    }
}
