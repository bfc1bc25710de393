/*
 * Builds the page for adding a counted product in code. A search grid holds the title, brand and
 * category, the scan button, the search box and the search button. A horizontally scrolling list
 * of results sits under five caption buttons. An input grid holds the box, per-box and single
 * counts, the added quantity and two finishing buttons. Handlers are attached as controls are
 * made, and resources must be loaded before InitializeComponent runs.
 */
using SelmeZa.CommonPage;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    public partial class Insert_WHQ : ContentPage
    {
        private Label L_Brand;
        private Label L_Maincategory;
        private Button B_Scan;
        private Entry E_Search;
        private Button B_Check;
        private ListView LV_SearchList;
        private Entry E_Box;
        private Entry E_BoxBulk;
        private Entry E_Bulk;
        private Button B_Add;
        private Label L_Checkq;
        private Button B_Complete;


        /// <summary>
        /// B_Add and B_Complete both raise B_Complete_Clicked and differ only in text, style and
        /// StyleId ("BS_Add" and "BS_Scan").
        /// </summary>
        private void InitializeComponent()
        {
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

            // 상단 네비게이션
            StackLayout headerStack = new StackLayout { VerticalOptions = LayoutOptions.Start };
            headerStack.Children.Add(new HeaderNavigationBar());

            // 제품 정보 및 검색
            Grid searchGrid = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 300d
            };
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            searchGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.3, GridUnitType.Star) });

            Label titleLabel = new Label
            {
                Text = "재고조사 - 실사 제품 추가",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = StaticResource<double>("InputHeight"),
                MinimumHeightRequest = StaticResource<double>("InputHeight")
            };
            titleLabel.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            PlaceInGrid(titleLabel, 0, 0, 1, 4);
            searchGrid.Children.Add(titleLabel);

            L_Brand = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            L_Maincategory = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label))
            };
            StackLayout productInfoStack = new StackLayout();
            productInfoStack.Children.Add(L_Brand);
            productInfoStack.Children.Add(L_Maincategory);
            Frame productInfoFrame = new Frame
            {
                BorderColor = StaticResource<Color>("TopColor1"),
                Content = new ScrollView { Content = productInfoStack }
            };
            PlaceInGrid(productInfoFrame, 1, 0, 1, 4);
            searchGrid.Children.Add(productInfoFrame);

            B_Scan = new Button { Text = "스캔" };
            B_Scan.Clicked += B_Scan_Clicked;
            PlaceInGrid(B_Scan, 2, 0);
            B_Scan.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            searchGrid.Children.Add(B_Scan);

            E_Search = new Entry
            {
                Placeholder = "제품을 검색하세요",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)),
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            E_Search.Completed += E_Search_Completed;
            PlaceInGrid(E_Search, 2, 1, 1, 2);
            searchGrid.Children.Add(E_Search);

            B_Check = new Button { Text = "검색" };
            B_Check.Clicked += Search_Clicked;
            PlaceInGrid(B_Check, 2, 3);
            B_Check.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            searchGrid.Children.Add(B_Check);

            // 검색 결과 목록
            Grid listGrid = new Grid();
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.2, GridUnitType.Star) });
            listGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });

            Grid listHeaderGrid = new Grid();
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(4, GridUnitType.Star) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            listHeaderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1.5, GridUnitType.Star) });
            listHeaderGrid.Children.Add(CreateListHeaderButton("바코드", 0));
            listHeaderGrid.Children.Add(CreateListHeaderButton("품목명", 1));
            listHeaderGrid.Children.Add(CreateListHeaderButton("품목코드", 2));
            listHeaderGrid.Children.Add(CreateListHeaderButton("형태코드", 3));
            listHeaderGrid.Children.Add(CreateListHeaderButton("대분류", 4));

            StackLayout listHeaderStack = new StackLayout
            {
                HeightRequest = StaticResource<double>("UImageSize80"),
                Margin = StaticResource<Thickness>("PopMarginT")
            };
            PlaceInGrid(listHeaderStack, 0, 0);
            listHeaderStack.Children.Add(listHeaderGrid);
            listGrid.Children.Add(listHeaderStack);

            LV_SearchList = new ListView
            {
                WidthRequest = StaticResource<double>("ListHolLargeScroll")
            };
            PlaceInGrid(LV_SearchList, 1, 0);
            LV_SearchList.SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.ListView.RowAnimationsEnabledProperty, false);
            LV_SearchList.ItemTemplate = new DataTemplate(LoadSearchListItem);
            LV_SearchList.ItemSelected += LV_SearchList_ItemSelected;
            listGrid.Children.Add(LV_SearchList);

            ScrollView listScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                Content = listGrid
            };

            // 수량 입력
            Grid inputGrid = new Grid
            {
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 380d
            };

            E_Box = CreateCountEntry("박스 수");
            E_Box.Completed += E_Box_Completed;
            inputGrid.Children.Add(CreateCountFrame("계산 - 박스수", E_Box, 0));

            E_BoxBulk = CreateCountEntry("입수량");
            E_BoxBulk.Completed += E_BoxBulk_Completed;
            inputGrid.Children.Add(CreateCountFrame("계산 - 입수량", E_BoxBulk, 1));

            E_Bulk = CreateCountEntry("단품수");
            E_Bulk.Completed += E_Bulk_Completed;
            inputGrid.Children.Add(CreateCountFrame("계산 - 단품수", E_Bulk, 2));

            B_Add = new Button
            {
                StyleId = "BS_Add",
                Text = "완료",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                TextColor = Color.White,
                FontAttributes = FontAttributes.Bold
            };
            B_Add.Clicked += B_Complete_Clicked;
            B_Add.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            PlaceInGrid(B_Add, 1, 0);
            inputGrid.Children.Add(B_Add);

            L_Checkq = new Label
            {
                TextColor = StaticResource<Color>("BotColor1"),
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            StackLayout checkStack = new StackLayout();
            checkStack.Children.Add(new Label
            {
                Text = "추가(실사)수량",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            checkStack.Children.Add(new BoxView
            {
                Color = StaticResource<Color>("BotColor1"),
                HeightRequest = 2d,
                HorizontalOptions = LayoutOptions.Fill
            });
            checkStack.Children.Add(L_Checkq);
            Frame checkFrame = new Frame
            {
                BorderColor = StaticResource<Color>("BotColor1"),
                Content = checkStack
            };
            PlaceInGrid(checkFrame, 1, 1);
            inputGrid.Children.Add(checkFrame);

            B_Complete = new Button
            {
                StyleId = "BS_Scan",
                Text = "완료후 스캔",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Button)),
                FontAttributes = FontAttributes.Bold
            };
            B_Complete.Clicked += B_Complete_Clicked;
            B_Complete.SetDynamicResource(VisualElement.BackgroundColorProperty, "DynamicColor");
            PlaceInGrid(B_Complete, 1, 2);
            inputGrid.Children.Add(B_Complete);

            StackLayout bodyStack = new StackLayout();
            bodyStack.Children.Add(searchGrid);
            bodyStack.Children.Add(listScroll);
            bodyStack.Children.Add(inputGrid);

            StackLayout rootStack = new StackLayout
            {
                Margin = StaticResource<Thickness>("PageMargin")
            };
            rootStack.Children.Add(headerStack);
            rootStack.Children.Add(bodyStack);

            Content = rootStack;
        }

        static T StaticResource<T>(string key)
        {
            // A missing key throws KeyNotFoundException, and a value of another type fails the
            // cast.
            return (T)Application.Current.Resources[key];
        }

        /// <summary>
        /// The spans default to 1, so each call also resets any earlier span.
        /// </summary>
        static void PlaceInGrid(View view, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(view, row);
            Grid.SetRowSpan(view, rowSpan);
            Grid.SetColumn(view, column);
            Grid.SetColumnSpan(view, columnSpan);
        }

        /// <summary>
        /// These buttons get no Clicked handler and act as column captions. The five columns are
        /// sized 1.5:4:1.5:1:1.5, so the name column takes 4 of 9.5 parts of the width.
        /// </summary>
        Button CreateListHeaderButton(string text, int column)
        {
            Button headerButton = new Button
            {
                Text = text,
                BackgroundColor = StaticResource<Color>("TopColor1"),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Button))
            };
            PlaceInGrid(headerButton, 0, column);
            return headerButton;
        }

        /// <summary>
        /// Only Unfocused is attached here, and each caller adds its own Completed handler.
        /// </summary>
        Entry CreateCountEntry(string placeholder)
        {
            Entry countEntry = new Entry
            {
                Placeholder = placeholder,
                Keyboard = Keyboard.Numeric,
                ClearButtonVisibility = ClearButtonVisibility.WhileEditing,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalTextAlignment = TextAlignment.Center
            };
            countEntry.Unfocused += Entry_Unfocused;
            return countEntry;
        }

        /// <summary>
        /// Every count frame goes on row 0 of the input grid, in columns 0 to 2. The finishing
        /// buttons and the quantity frame take row 1.
        /// </summary>
        Frame CreateCountFrame(string title, Entry countEntry, int column)
        {
            StackLayout countStack = new StackLayout();
            countStack.Children.Add(new Label
            {
                Text = title,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            });
            countStack.Children.Add(new BoxView
            {
                Color = StaticResource<Color>("TopColor1"),
                HeightRequest = 2d,
                HorizontalOptions = LayoutOptions.Fill
            });
            countStack.Children.Add(countEntry);

            Frame countFrame = new Frame
            {
                BorderColor = StaticResource<Color>("TopColor1"),
                Content = countStack
            };
            PlaceInGrid(countFrame, 0, column);
            return countFrame;
        }
    }
}
