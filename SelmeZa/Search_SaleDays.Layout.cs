/*
 * Builds the daily sales search page in code, with the same arrangement as the brand page but
 * assembled through small factory helpers. InitializeComponent creates every field the rest of the
 * partial class uses. It places each element with Grid attached properties before adding it to the
 * main grid. It also wires the period tap, search, sort and list-selection handlers. The helpers
 * read their colours and sizes from the application resources, so those keys must be present
 * before the page is built.
 */
using SelmeZa.CommonPage;
using SelmeZa.CustomCS;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    public partial class Search_SaleDays : ContentPage
    {
        private Label L_ServerSalesDate;
        private Picker P_SelectWH;
        private DatePicker DP_Sdate;
        private DatePicker DP_Edate;
        private Button B_SearchDays;
        private Label L_Cnt;
        private Label L_Q;
        private Label L_Sum;
        private ActivityIndicator activityIndicator;
        private ListView LV_SearchDays;

        #region 화면 구성
        /// <summary>
        /// Must run before any code reads the fields, because all of them are created here.
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            StackLayout pageLayout = new StackLayout();
            pageLayout.Margin = (Thickness)StaticResource("PageMargin");

            // 상단 바
            StackLayout headerLayout = new StackLayout { VerticalOptions = LayoutOptions.Start };
            headerLayout.Children.Add(new HeaderNavigationBar());
            pageLayout.Children.Add(headerLayout);

            StackLayout bodyLayout = new StackLayout();

            // 검색 가능 기간
            Frame periodFrame = new Frame();
            periodFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            periodFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            TapGestureRecognizer tapMain = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapMain.Tapped += Tapped_Main;
            periodFrame.GestureRecognizers.Add(tapMain);

            StackLayout periodLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            Label periodTitle = new Label
            {
                Text = "일별 판매 데이터 검색 가능 기간",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)StaticResource("PrimaryColor"),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            periodTitle.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            periodLayout.Children.Add(periodTitle);

            L_ServerSalesDate = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            periodLayout.Children.Add(L_ServerSalesDate);
            periodFrame.Content = periodLayout;
            bodyLayout.Children.Add(periodFrame);

            Grid mainGrid = new Grid();
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)StaticResource("SumHeight")) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            // 매장 선택
            Frame storeFrame = new Frame();
            storeFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            Grid.SetRow(storeFrame, 0);
            Grid.SetRowSpan(storeFrame, 1);
            Grid.SetColumn(storeFrame, 0);
            Grid.SetColumnSpan(storeFrame, 2);
            StackLayout storeLayout = new StackLayout();
            storeLayout.Children.Add(CreateCaption("판매 데이터 검색 매장"));
            storeLayout.Children.Add(CreateUnderline());
            P_SelectWH = new Picker
            {
                Title = "매장선택",
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Picker)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start
            };
            storeLayout.Children.Add(P_SelectWH);
            storeFrame.Content = storeLayout;
            mainGrid.Children.Add(storeFrame);

            // 시작일
            Frame startFrame = new Frame();
            startFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            Grid.SetRow(startFrame, 1);
            Grid.SetRowSpan(startFrame, 1);
            Grid.SetColumn(startFrame, 0);
            Grid.SetColumnSpan(startFrame, 1);
            StackLayout startLayout = new StackLayout();
            startLayout.Children.Add(CreateCaption("시작일"));
            startLayout.Children.Add(CreateUnderline());
            DP_Sdate = new DatePicker { FontAttributes = FontAttributes.Bold };
            startLayout.Children.Add(DP_Sdate);
            startFrame.Content = startLayout;
            mainGrid.Children.Add(startFrame);

            // 종료일
            Frame endFrame = new Frame();
            endFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            Grid.SetRow(endFrame, 1);
            Grid.SetRowSpan(endFrame, 1);
            Grid.SetColumn(endFrame, 1);
            Grid.SetColumnSpan(endFrame, 1);
            StackLayout endLayout = new StackLayout();
            endLayout.Children.Add(CreateCaption("종료일"));
            endLayout.Children.Add(CreateUnderline());
            DP_Edate = new DatePicker { FontAttributes = FontAttributes.Bold };
            endLayout.Children.Add(DP_Edate);
            endFrame.Content = endLayout;
            mainGrid.Children.Add(endFrame);

            // 검색 버튼
            B_SearchDays = new Button { Text = "검색" };
            B_SearchDays.Clicked += B_SearchDays_Clicked;
            B_SearchDays.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            Grid.SetRow(B_SearchDays, 0);
            Grid.SetRowSpan(B_SearchDays, 2);
            Grid.SetColumn(B_SearchDays, 2);
            Grid.SetColumnSpan(B_SearchDays, 1);
            mainGrid.Children.Add(B_SearchDays);

            // 합계
            StackLayout sumLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetRow(sumLayout, 2);
            Grid.SetColumn(sumLayout, 0);
            Grid.SetColumnSpan(sumLayout, 3);
            Grid sumGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sumGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            L_Cnt = CreateSumLabel();
            sumGrid.Children.Add(CreateSumFrame("품목수", L_Cnt, 0));
            L_Q = CreateSumLabel();
            sumGrid.Children.Add(CreateSumFrame("수량합계", L_Q, 1));
            L_Sum = CreateSumLabel();
            sumGrid.Children.Add(CreateSumFrame("금액합계", L_Sum, 2));

            sumLayout.Children.Add(sumGrid);
            mainGrid.Children.Add(sumLayout);

            activityIndicator = new ActivityIndicator
            {
                IsEnabled = false,
                IsRunning = false,
                Opacity = 50.0
            };
            Grid.SetRow(activityIndicator, 0);
            Grid.SetRowSpan(activityIndicator, 3);
            Grid.SetColumn(activityIndicator, 0);
            Grid.SetColumnSpan(activityIndicator, 3);
            mainGrid.Children.Add(activityIndicator);

            // 정렬 버튼
            StackLayout sortLayout = new StackLayout();
            sortLayout.HeightRequest = (double)StaticResource("UImageSize80");
            Grid.SetRow(sortLayout, 3);
            Grid.SetColumn(sortLayout, 0);
            Grid.SetColumnSpan(sortLayout, 3);
            Grid sortGrid = new Grid();
            sortGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sortGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sortGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sortGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            sortGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            sortGrid.Children.Add(CreateSortButton("날짜", 0));
            sortGrid.Children.Add(CreateSortButton("요일", 1));
            sortGrid.Children.Add(CreateSortButton("판매수량", 2));
            sortGrid.Children.Add(CreateSortButton("판매금액", 3));
            sortLayout.Children.Add(sortGrid);
            mainGrid.Children.Add(sortLayout);

            // 일별 목록
            LV_SearchDays = new ListView();
            LV_SearchDays.ItemSelected += LV_SearchDays_ItemSelected;
            Grid.SetRow(LV_SearchDays, 4);
            Grid.SetColumn(LV_SearchDays, 0);
            Grid.SetColumnSpan(LV_SearchDays, 3);
            LV_SearchDays.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);
            DayItemTemplate dayItemTemplate = new DayItemTemplate();
            dayItemTemplate.root = this;
            LV_SearchDays.ItemTemplate = new DataTemplate(dayItemTemplate.LoadDataTemplate);
            mainGrid.Children.Add(LV_SearchDays);

            bodyLayout.Children.Add(mainGrid);
            pageLayout.Children.Add(bodyLayout);

            Content = pageLayout;
        }

        /// <summary>
        /// Each key must exist in the application resources before the page is built, or the lookup
        /// throws.
        /// </summary>
        private static object StaticResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static Label CreateCaption(string text)
        {
            return new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
        }

        private static BoxView CreateUnderline()
        {
            return new BoxView
            {
                Color = (Color)StaticResource("TopColor1"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };
        }

        private static Label CreateSumLabel()
        {
            return new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
        }

        /// <summary>
        /// The frame is placed in row 0 of the grid it is added to, at the given column.
        /// </summary>
        private static Frame CreateSumFrame(string title, Label value, int column)
        {
            Frame frame = new Frame();
            frame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            Grid.SetRow(frame, 0);
            Grid.SetColumn(frame, column);
            StackLayout layout = new StackLayout();
            layout.Children.Add(CreateCaption(title));
            layout.Children.Add(CreateUnderline());
            // The caller's label is added last, so the field it was assigned to, such as L_Cnt,
            // now sets the text shown inside this frame.
            layout.Children.Add(value);
            frame.Content = layout;
            return frame;
        }

        /// <summary>
        /// This is an instance method, unlike the other helpers, because it subscribes the page's
        /// LV_Sorting_Clicked handler, which all four sort buttons share. Each button sits in row 0
        /// of the 40-unit sort grid, at its given column.
        /// </summary>
        private Button CreateSortButton(string text, int column)
        {
            Button button = new Button { Text = text };
            button.Clicked += LV_Sorting_Clicked;
            button.BackgroundColor = (Color)StaticResource("TopColor1");
            Grid.SetRow(button, 0);
            Grid.SetColumn(button, column);
            button.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button));
            return button;
        }
        #endregion

    }//Search_SaleDays

}
