using SelmeZa.CommonPage;
using Plugin.BarcodeScanner.Mobile;
using System;
using System.Net.Http;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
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

        bool FourthClick_flag = false;
        public Insert_WHQ()
        {
            InitializeComponent();
            // Settings are reloaded before the scan colour is read from them.
            MyCurrentProcessInfo.ReloadWebSettingInfo();
            B_Scan.BackgroundColor = MyCurrentProcessInfo.CurrentScanFinalColor;
        }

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

        private async void InsertData(MyProductInfo ProductData, DateTime CurrentDateTime, int OriginalCheckStock ,int CurrentCheckStock)
        {
            int InsertCheckStockResult;
            // A stock of -2 is never sent. It is logged and handled as a full failure.
            if (CurrentCheckStock == -2)
            {
                await MyWebInfo.InsertErrorMessage("재고조사 - 추가 - InsertProductData", "CurrentCheckStock " + CurrentCheckStock);
                InsertCheckStockResult = -2;
            }
            else
            {
                // -1 means there is no earlier count, so no change amount is sent. Otherwise the
                // difference between the two counts is sent.
                if (CurrentCheckStock == -1)
                {
                    // 현재 개수를 넣소
                    InsertCheckStockResult = await MyWebInfo.InsertCheckStock(ProductData, CurrentDateTime, MyCurrentProcessInfo.CurrentUserInfo.Name, "", MyCurrentProcessInfo.WarehouseCode);
                }
                else
                {
                    // 증감 개수를 넣소
                    int ChangeStock = CurrentCheckStock - OriginalCheckStock;
                    InsertCheckStockResult = await MyWebInfo.InsertCheckStock(ProductData, CurrentDateTime, MyCurrentProcessInfo.CurrentUserInfo.Name, "", MyCurrentProcessInfo.WarehouseCode, ChangeStock);
                }
            }

            // Runs before any result alert, so the fields are already empty and the buttons
            // re-enabled when the user sees the outcome.
            EnableFalseAndClear(true);

            // -2 is a full failure and leaves the page at once. -1 and 0 show a failure message,
            // and any other value counts as success. Every path ends by leaving this page.
            switch (InsertCheckStockResult)
            {
                case -2:   // 완전실패
                    await DisplayAlert("재고 조사", "정보를 넣는데 실패하였습니다. 초기화면으로 돌아갑니다. (1)", "확인");
                    await Navigation.PopAsync();
                    return;
                case -1:   //rollback  // 부분적으로재 고정보는들어간 실패 또는 rollback 자동으로된 실패
                    // A ProductCheckStock of -1 means there was no earlier count, so the message
                    // reports that both product data and the first stock failed.
                    if (ProductData.ProductCheckStock == -1)
                    {
                        await DisplayAlert("재고 조사", ProductData.ProductName + " 정보와 최초의 재고를 넣는데 실패하였습니다.", "확인");
                    }
                    else
                    {
                        await DisplayAlert("재고 조사", "최초 재고를 넣는데 실패하였습니다. 이 제품은 추가재고가 추가되지 않습니다. 관리자에게 문의해주세요." + ProductData.ProductName, "확인");
                    }
                    GoEndFourthFragment(ProductData.ProductName);
                    break;
                case 0:    // 검색실패   // 넣으려는 정보가 없음
                    if (ProductData.ProductCheckStock == -1)
                    {
                        await DisplayAlert("재고 조사", ProductData.ProductName + " 정보와 최초의 재고를 넣는데 실패하였습니다.", "확인");
                    }
                    else
                    {
                        await DisplayAlert("재고 조사", "최초 재고를 넣는데 실패하였습니다. 이 제품은 추가재고가 추가되지 않습니다. 관리자에게 문의해주세요." + ProductData.ProductName, "확인");
                    }
                    GoEndFourthFragment(ProductData.ProductName);
                    break;
                default:   // 성공
                    await DisplayAlert("재고 조사", ProductData.ProductName + " 추가완료!", "확인");
                    GoEndFourthFragment("");
                    break;
            }
        }

        /// <summary>
        /// The three count fields are always emptied. The flag only controls whether the search,
        /// scan and both confirm buttons are enabled.
        /// </summary>
        void EnableFalseAndClear(bool flag)
        {
            E_Bulk.Text = "";
            E_BoxBulk.Text = "";
            E_Box.Text = "";



            B_Check.IsEnabled = flag;
            B_Add.IsEnabled = flag;
            B_Complete.IsEnabled = flag;
            B_Scan.IsEnabled = flag;

            B_Check.Text = "계산 TEST";
        }

        async void CalBulkToBoxBulk(bool flag = false)
        {
            // Both Completed handlers are detached for the whole conversion and reattached on each
            // exit path, including the early return. Any new return added here must reattach them
            // as well.
            E_Bulk.Completed -= E_Bulk_Completed;
            E_BoxBulk.Completed -= E_BoxBulk_Completed;
            int ProductBulkCount = 0;
            int ProductBoxBulkCount = 0;
            // Nothing is converted while the box count is empty or "0".
            if (string.IsNullOrWhiteSpace(E_Box.Text) ||
                string.IsNullOrEmpty(E_Box.Text) ||
                E_Box.Text == "0"
                )
            {
                E_Bulk.Completed += E_Bulk_Completed;
                E_BoxBulk.Completed += E_BoxBulk_Completed;
                return;
            }

            // With flag set, the per-box value is forced to "0", so it is always recomputed from
            // loose units.
            if (flag)
            {
                E_BoxBulk.Text = "0";
            }

            // A per-box value of "0" means it is derived from loose units; any other value drives
            // loose units instead. The field being read must hold integer text, or Convert.ToInt32
            // throws.
            if (E_BoxBulk.Text == "0")
            {
                ProductBulkCount = Convert.ToInt32(E_Bulk.Text); //단품
                E_BoxBulk.Text = CalculateBoxBulk(ProductBulkCount).ToString();
            }
            else
            {
                ProductBoxBulkCount = Convert.ToInt32(E_BoxBulk.Text); //입수
                E_Bulk.Text = CalculatePlaceBulk(ProductBoxBulkCount).ToString();
            }

            E_Bulk.Completed += E_Bulk_Completed;
            E_BoxBulk.Completed += E_BoxBulk_Completed;
            return;
        }

        /// <summary>
        /// Divides by 0.6 and rounds up, so 5 gives 8.33 and returns 9. Zero returns 0.
        /// </summary>
        int CalculateBoxBulk(int TargetBulk)
        {
            double TargetBoxBulk = TargetBulk / (double)0.6;
            TargetBoxBulk = Math.Ceiling(TargetBoxBulk);
            return Convert.ToInt32(TargetBoxBulk);
        }

        /// <summary>
        /// Multiplies by 0.6 and rounds up, so 9 gives 5.4 and returns 6. Converting 5 to 9 and
        /// back yields 6, not 5.
        /// </summary>
        int CalculatePlaceBulk(int TargetBoxBulk)
        {
            double TargetBulk = (int)TargetBoxBulk * 0.6;
            TargetBulk = Math.Ceiling(TargetBulk);
            return Convert.ToInt32(TargetBulk);
        }

        /// <summary>
        /// Stops at the first broken rule, clears the loose-unit field and returns false. The -1
        /// and -2 values are sentinels for empty or non-positive input.
        /// </summary>
        bool CheckInsertResult(string ProductName, int ProductBulk, int ProductBoxBulk, int ProductBox)
        {
            if (ProductBulk == -1)
            {
                DisplayAlert("오류", "단품수는" + ProductName + "의 입력 없는 값은 허용하지 않습니다.", "확인");
                E_Bulk.Text = "";
                return false;
            }
            if (ProductBulk == -2)
            {
                DisplayAlert("오류", "단품수에 " + ProductName + "의 0이하 값은 허용하지 않습니다.", "확인");
                E_Bulk.Text = "";
                return false;
            }
            if (ProductBoxBulk == -1)
            {
                DisplayAlert("오류", "입수량" + ProductName + "의 입력 없는 값은 허용하지 않습니다.", "확인");
                E_Bulk.Text = "";
                return false;
            }

            if (ProductBox == -2)
            {
                DisplayAlert("오류", "박스수" + ProductName + "의 입력 없는 값은 허용하지 않습니다.", "확인");
                E_Bulk.Text = "";
                return false;
            }
            if (ProductBox != 0)
            {
                // A negative total rejects the input. This includes a product that wraps past
                // int.MaxValue, since the arithmetic is unchecked.
                if ((ProductBox * ProductBoxBulk + ProductBulk) < 0)
                {
                    DisplayAlert("오류", "박스수의 값이 범위를 넘어갔습니다. 확인해주세요.", "확인");
                    E_Bulk.Text = "";
                    return false;
                }
            }

            // Rejects the input only when loose units and boxes are both negative. A single
            // negative value passes this check.
            if ((ProductBulk < 0) && (ProductBox < 0))
            {
                DisplayAlert("오류", "단포수와 " + ProductName + "의 박스수는 같이 0이하 값은 허용하지 않습니다.", "확인");
                E_Bulk.Text = "";
                return false;
            }

            return true;
        }
        void GoEndFourthFragment(string ProductName)
        {
            Navigation.PopAsync();
        }

        private async void E_Bulk_Completed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(E_Bulk.Text) ||
            string.IsNullOrEmpty(E_Bulk.Text) ||
            E_Bulk.Text == "0" ||
            E_Bulk.Text == "-"
            )
            {
                await DisplayAlert("재고 조사", "단품수는 0이상 값을 넣어주세요.", "확인");
                return;
            }

            CalBulkToBoxBulk();

        }

        private async void E_BoxBulk_Completed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(E_BoxBulk.Text) ||
            string.IsNullOrEmpty(E_BoxBulk.Text) ||
            E_BoxBulk.Text == "0" ||
            E_BoxBulk.Text == "-"
            )
            {
                await DisplayAlert("재고 조사", "입수량은 0이상 값을 넣어주세요.", "확인");
                return;
            }
            CalBulkToBoxBulk();
        }

        private async void E_Box_Completed(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(E_Box.Text) ||
            string.IsNullOrEmpty(E_Box.Text) ||
            E_Box.Text == "0" ||
            E_Box.Text == "-"
            )
            {
                await DisplayAlert("재고 조사", "박수는 0이상 값을 넣어주세요.", "확인");
                return;
            }
            CalBulkToBoxBulk();
        }



        private async void Search_Clicked(System.Object sender, System.EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(E_Search.Text) ||
            string.IsNullOrEmpty(E_Search.Text))
            {
                await DisplayAlert("내용없음", "검색할 내용을 먼저 입력해주세요.", "확인");
                return;
            }



            SqlParameter[] parameter = new SqlParameter[2];
            // Both parameters receive the same text, so one field searches by name or by barcode.
            parameter[0] = new SqlParameter("@x_Name", this.E_Search.Text);
            parameter[1] = new SqlParameter("@x_Barcode", this.E_Search.Text);

            MyProductInfo TemProductResultList = await MyWebInfo.GetRequestProduct(1, @"[Teldalor_WMS]..usp_UTIL_GetProduct_Select_PhpLike", parameter);
            // A null result ends the search without a message.
            if (TemProductResultList == null)
            {
                return;
            }

            // A non-empty result_production or category name is treated as a list result and shown
            // in the list rather than opened.
            if (!string.IsNullOrWhiteSpace(TemProductResultList.result_production))
            {
                SearchListFuncion(TemProductResultList);
                return;
            }

            if (!string.IsNullOrWhiteSpace(TemProductResultList.ProductUp_Category_Name))
            {
                SearchListFuncion(TemProductResultList);
                return;
            }

            if (string.IsNullOrWhiteSpace(TemProductResultList.ProductCode) ||
                string.IsNullOrEmpty(TemProductResultList.ProductCode))
            {
                await DisplayAlert("검색 실패", "검색에 실패하였습니다. ", "확인");
                return;
            }
            // A single match becomes the current product, and a fresh instance of this page is
            // pushed for it.
            MyCurrentProcessInfo.CurrentProductInfo = TemProductResultList;
            
            await Navigation.PushAsync(new Insert_WHQ());
        }

        async void SearchListFuncion(MyProductInfo CurrentResult)
        {
            LV_SearchList.WidthRequest = AppInformation.ScreenWidth;
            LV_SearchList.ItemsSource = CurrentResult.SearchList;
        }




        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            Page TemView = new BarcodeScannerPage();
            await Navigation.PushAsync(TemView);
        }

        private async void B_Complete_Clicked(object sender, EventArgs e)
        {
            // Clicks are ignored while a submission has set this flag.
            if (FourthClick_flag)
            {
                return;
            }
            // All three count fields must hold integer text here, or Convert.ToInt32 throws.
            if (!CheckInsertResult(MyCurrentProcessInfo.CurrentProductInfo.ProductName, Convert.ToInt32(E_Bulk.Text), Convert.ToInt32(E_BoxBulk.Text), Convert.ToInt32(E_Box.Text)))
            {
                return;
            }

            int CurrentCheckStock;
            int OriginalCheckStock;
            int TemProductCheckStock = MyCurrentProcessInfo.CurrentProductInfo.ProductCheckStock;
            // -1 passes through unchanged, and -2 stops with an alert before anything is sent. Any
            // other value starts with the original and current counts equal.
            if (TemProductCheckStock == -1)
            {
                CurrentCheckStock = -1;
                OriginalCheckStock = -1;
            }
            else if (TemProductCheckStock == -2)
            {
                CurrentCheckStock = -2;
                OriginalCheckStock = -2;

                await DisplayAlert("재고 조사", "창고 코드가 지정되지 않았습니다. LotNumber.", "확인");
                FourthClick_flag = false;
                return;
            }
            else
            {
                CurrentCheckStock = TemProductCheckStock;
                OriginalCheckStock = TemProductCheckStock;
            }

            FourthClick_flag = true;
            // The buttons are disabled before sending; InsertData re-enables them once the server
            // answers.
            EnableFalseAndClear(false);

            InsertData(MyCurrentProcessInfo.CurrentProductInfo, MyCurrentProcessInfo.CurrentInputTime, OriginalCheckStock, CurrentCheckStock);
            FourthClick_flag = false;
        }

        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // Leaving a count field with a non-empty, non-zero value recalculates, the same as
            // pressing return.
            Entry TemEntry = (Entry)sender;

            if (string.IsNullOrWhiteSpace(TemEntry.Text) ||
            string.IsNullOrEmpty(TemEntry.Text) ||
            TemEntry.Text == "0" ||
            TemEntry.Text == "-"
            )
            {
                return;
            }
            CalBulkToBoxBulk();
        }


    }
}
