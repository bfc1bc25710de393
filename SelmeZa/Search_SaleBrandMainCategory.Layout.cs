/*
 * Builds the brand sales search page in code. It creates a tappable period banner, a store picker,
 * start and end date pickers, a search button, the count, quantity and amount totals, three sort
 * buttons sharing one handler, and the sales ListView.
 */
using System;
using System.Collections.Generic;
using SelmeZa.CustomCS;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MySqlConnector;
using Xamarin.Essentials;
using BarcodeScanner.Mobile;
using System.Threading.Tasks;
using System.Data;

namespace SelmeZa
{
    public partial class Search_SaleBrandMainCategory : ContentPage
    {
        private Label L_ServerSalesDate;
        private Picker P_SelectWH;
        private DatePicker DP_Sdate;
        private DatePicker DP_Edate;
        private Button B_SearchBrandMainCategory;
        private Label L_Cnt;
        private Label L_Q;
        private Label L_Sum;
        /// <summary>
        /// Added after the pickers and totals and spanning rows 0 to 2, so it is drawn above them.
        /// </summary>
        private ActivityIndicator activityIndicator;
        private Button B_Gb;
        private ListView LV_SalesData;

        private void InitializeComponent()
        {
            SetValue(NavigationPage.HasBackButtonProperty, false);
            SetValue(NavigationPage.HasNavigationBarProperty, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            StackLayout rootLayout = new StackLayout
            {
                Margin = (Thickness)Application.Current.Resources["PageMargin"]
            };

            // 상단 헤더
            StackLayout headerLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Start
            };
            headerLayout.Children.Add(new SelmeZa.CommonPage.HeaderNavigationBar());
            rootLayout.Children.Add(headerLayout);

            StackLayout bodyLayout = new StackLayout();

            // 검색 가능 기간
            Frame periodFrame = new Frame();
            periodFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            periodFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            TapGestureRecognizer periodTap = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            periodTap.Tapped += Tapped_Main;
            periodFrame.GestureRecognizers.Add(periodTap);

            StackLayout periodLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };
            Label periodTitle = new Label
            {
                Text = "브랜드별 판매 데이터 검색 가능 기간",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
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
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength((double)Application.Current.Resources["SumHeight"]) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

            // 매장 선택
            Frame storeFrame = new Frame();
            storeFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout storeLayout = new StackLayout();
            storeLayout.Children.Add(new Label
            {
                Text = "판매 데이터 검색 매장",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            storeLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            P_SelectWH = new Picker
            {
                Title = "매장선택",
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Picker)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Start,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            storeLayout.Children.Add(P_SelectWH);
            storeFrame.Content = storeLayout;
            mainGrid.Children.Add(storeFrame, 0, 2, 0, 1);

            // 시작일
            Frame startFrame = new Frame();
            startFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout startLayout = new StackLayout();
            startLayout.Children.Add(new Label
            {
                Text = "시작일",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            startLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            DP_Sdate = new DatePicker
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            startLayout.Children.Add(DP_Sdate);
            startFrame.Content = startLayout;
            mainGrid.Children.Add(startFrame, 0, 1, 1, 2);

            // 종료일
            Frame endFrame = new Frame();
            endFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout endLayout = new StackLayout();
            endLayout.Children.Add(new Label
            {
                Text = "종료일",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            endLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            DP_Edate = new DatePicker
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            endLayout.Children.Add(DP_Edate);
            endFrame.Content = endLayout;
            mainGrid.Children.Add(endFrame, 1, 2, 1, 2);

            // 검색 버튼
            B_SearchBrandMainCategory = new Button
            {
                Text = "검색"
            };
            B_SearchBrandMainCategory.Clicked += B_SearchBrandMainCategory_Clicked;
            B_SearchBrandMainCategory.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            mainGrid.Children.Add(B_SearchBrandMainCategory, 2, 3, 0, 2);

            // 합계
            StackLayout summaryLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            Grid summaryGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            summaryGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            Frame countFrame = new Frame();
            countFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout countLayout = new StackLayout();
            countLayout.Children.Add(new Label
            {
                Text = "품목수",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            countLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            L_Cnt = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            countLayout.Children.Add(L_Cnt);
            countFrame.Content = countLayout;
            summaryGrid.Children.Add(countFrame, 0, 0);

            Frame quantityFrame = new Frame();
            quantityFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout quantityLayout = new StackLayout();
            quantityLayout.Children.Add(new Label
            {
                Text = "수량합계",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            quantityLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            L_Q = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            quantityLayout.Children.Add(L_Q);
            quantityFrame.Content = quantityLayout;
            summaryGrid.Children.Add(quantityFrame, 1, 0);

            Frame amountFrame = new Frame();
            amountFrame.SetDynamicResource(Frame.BorderColorProperty, "DynamicColor");
            StackLayout amountLayout = new StackLayout();
            amountLayout.Children.Add(new Label
            {
                Text = "금액합계",
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            amountLayout.Children.Add(new BoxView
            {
                Color = (Color)Application.Current.Resources["TopColor1"],
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            });
            L_Sum = new Label
            {
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            amountLayout.Children.Add(L_Sum);
            amountFrame.Content = amountLayout;
            summaryGrid.Children.Add(amountFrame, 2, 0);

            summaryLayout.Children.Add(summaryGrid);
            mainGrid.Children.Add(summaryLayout, 0, 3, 2, 3);

            activityIndicator = new ActivityIndicator
            {
                IsEnabled = false,
                IsRunning = false,
                Opacity = 50
            };
            mainGrid.Children.Add(activityIndicator, 0, 3, 0, 3);

            // 정렬 버튼
            StackLayout sortLayout = new StackLayout
            {
                HeightRequest = (double)Application.Current.Resources["UImageSize80"]
            };
            Grid sortGrid = new Grid();

            B_Gb = new Button
            {
                BackgroundColor = (Color)Application.Current.Resources["TopColor1"],
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button))
            };
            B_Gb.Clicked += LV_Sorting_Clicked;
            sortGrid.Children.Add(B_Gb, 0, 0);

            Button quantitySortButton = new Button
            {
                Text = "판매수량",
                BackgroundColor = (Color)Application.Current.Resources["TopColor1"],
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button))
            };
            quantitySortButton.Clicked += LV_Sorting_Clicked;
            sortGrid.Children.Add(quantitySortButton, 1, 0);

            Button amountSortButton = new Button
            {
                Text = "판매금액",
                BackgroundColor = (Color)Application.Current.Resources["TopColor1"],
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Button))
            };
            amountSortButton.Clicked += LV_Sorting_Clicked;
            sortGrid.Children.Add(amountSortButton, 2, 0);

            sortLayout.Children.Add(sortGrid);
            mainGrid.Children.Add(sortLayout, 0, 3, 3, 4);

            // 판매 데이터 목록
            LV_SalesData = new ListView();
            LV_SalesData.ItemSelected += LV_SalesData_ItemSelected;
            LV_SalesData.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);
            SalesDataItemTemplate templateLoader = new SalesDataItemTemplate { root = this };
            LV_SalesData.ItemTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            mainGrid.Children.Add(LV_SalesData, 0, 3, 4, 5);

            bodyLayout.Children.Add(mainGrid);
            rootLayout.Children.Add(bodyLayout);
            Content = rootLayout;
        }
    }
}
