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
    [XamlCompilation(XamlCompilationOptions.Compile)]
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
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = (GridLength)Application.Current.Resources["SumHeight"] });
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
            dl templateLoader = new dl { root = this };
            DataTemplate salesTemplate = new DataTemplate(templateLoader.LoadDataTemplate);
            templateLoader.parentValues = new object[] { salesTemplate, LV_SalesData, mainGrid, bodyLayout, rootLayout, this };
            LV_SalesData.ItemTemplate = salesTemplate;
            mainGrid.Children.Add(LV_SalesData, 0, 3, 4, 5);

            bodyLayout.Children.Add(mainGrid);
            rootLayout.Children.Add(bodyLayout);
            Content = rootLayout;
        }

        /// <summary>
        /// This is an async void handler, so every failure is caught here. Otherwise it would
        /// escape to the UI thread.
        /// </summary>
        public async void B_SearchBrandMainCategory_Clicked(object sender, EventArgs e)
        {
            try
            {
                // SelectedIndex is -1 while no store is picked, and SelectedItem would be null, so
                // stop before reading it.
                if (P_SelectWH.SelectedIndex == -1) 
                { 
                    await DisplayAlert("알림", "매장을 선택해주세요!", "확인");
                    return; 
                }

                activityIndicator.IsRunning = true;



                // 1. 조건 
                string WH的 = P_SelectWH.SelectedItem.ToString();
                // Both dates go to the procedures as eight digits, year then month then day, so
                // the date picker's time part is dropped.
                string 시작일 = DP_Sdate.Date.ToString("yyyyMMdd");
                string 종료일 = DP_Edate.Date.ToString("yyyyMMdd");
                // 2. 브랜드별 판매 데이터 받아오기
                Dictionary<string, string>[] 결과들;
                Dictionary<string, object>[] SP_ParametersS = {
                    new Dictionary<string, object>
                    {

                        { "WH的", WH的 },
                        { "시작일", 시작일 },
                        { "종료일", 종료일 }

                    }
                };

                ObservableCollection<Lv_Item_SalesListView> 브랜드별판매데이터수량순 = new ObservableCollection<Lv_Item_SalesListView>();
                ObservableCollection<Lv_Item_SalesListView> 브랜드별판매데이터금액순 = new ObservableCollection<Lv_Item_SalesListView>();

                    // Both procedure calls share the same parameter set. Only this first list is
                    // bound to the list view and feeds the summary labels.
                    결과들 = await App.TorriZoWebService.ProcedureCallAsync("Get_BrandMainCategory수량순", new string[] { "판매합계", "수량합계", "품목수" }, SP_ParametersS);
                foreach (Dictionary<string, string> s in 결과들)
                {
                    Lv_Item_SalesListView lItem = new Lv_Item_SalesListView()
                    {

                        브랜드명 = s["품목"],
                        수량 = s["수량"],
                        판매합계 = Convert.ToInt32(s["판매합계"]).ToString("#,#"),
                        판매합계수치 = Convert.ToInt32(s["판매합계"]),
                    };
                    브랜드별판매데이터수량순.Add(lItem);
                }

                    결과들 = await App.TorriZoWebService.ProcedureCallAsync("Get_BrandMainCategory금액순", new string[] { "판매합계", "수량합계", "품목수" }, SP_ParametersS);
                foreach (Dictionary<string, string> s in 결과들)
                {
                    Lv_Item_SalesListView lItem = new Lv_Item_SalesListView()
                    {

                        브랜드명 = s["품목"],
                        수량 = s["수량"],
                        판매합계 = Convert.ToInt32(s["판매합계"]).ToString("#,#"),
                        판매합계수치 = Convert.ToInt32(s["판매합계"]),
                    };
                    브랜드별판매데이터금액순.Add(lItem);
                }

                // 합계
                L_Cnt.Text = 브랜드별판매데이터수량순[0].품목수;
                L_Q.Text = 브랜드별판매데이터수량순[0].수량;
                L_Sum.Text = 브랜드별판매데이터수량순[0].판매합계;
                // 데이터 추가대입
                LV_SalesData.ItemsSource = 브랜드별판매데이터수량순;
                activityIndicator.IsRunning = false;

                activityIndicator.IsRunning = false;
            }
            catch (Exception ex)
            {
                // Failures in the call or the number conversion end up here, and the spinner
                // stops.
                await DisplayAlert("오류", ex.Message, "OK");
                activityIndicator.IsRunning = false;
            }
        }

        public void Tapped_Main(object sender, EventArgs e)
        {
            // Scroll only if there is at least one item, because First() throws on an empty
            // sequence.
            if (LV_SalesData.ItemsSource != null && LV_SalesData.ItemsSource.GetEnumerator().MoveNext())
            {
                LV_SalesData.ScrollTo(LV_SalesData.ItemsSource.Cast<object>().First(), ScrollToPosition.Start, true);
            }
        }

        private void LV_SalesData_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection means no row stays highlighted and a tapped row can be tapped
            // again.
            LV_SalesData.SelectedItem = null;
        }

        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Sorting is refused while the amount label reads "0".
                if(L_Sum.Text == "0")
                {
                    await DisplayAlert("알림", "데이터가 없습니다.\n검색을 이용해주세요", "확인");
                    return;
                }

                activityIndicator.IsRunning = true;
                // All three sort buttons share this handler and branch on the button text. Any
                // text other than "판매수량", including B_Gb's, takes the else branch, so renaming a
                // button changes which list is shown.
                if (((Button)sender).Text == "판매수량")
                {
                    ObservableCollection<Lv_Item_SalesListView> 브랜드별판매데이터수량순 = new ObservableCollection<Lv_Item_SalesListView>();

                    await Task.Run(() =>
                    {
                        // ItemsSource must be set on the UI thread. The await returns once the
                        // update is queued, not once it has been applied.
                        Dispatcher.BeginInvokeOnMainThread(() =>
                        {
                            // 데이터 추가대입
                            LV_SalesData.ItemsSource = 브랜드별판매데이터수량순;
                        });
                    });
                    activityIndicator.IsRunning = false;

                    activityIndicator.IsRunning = false;
                }
                else
                {
                    ObservableCollection<Lv_Item_SalesListView> 브랜드별판매데이터금액순 = new ObservableCollection<Lv_Item_SalesListView>();


                    await Task.Run(() =>
                    {
                        Dispatcher.BeginInvokeOnMainThread(() =>
                        {
                            // 데이터 추가대입
                            LV_SalesData.ItemsSource = 브랜드별판매데이터금액순;
                        });
                    });
                    activityIndicator.IsRunning = false;

                    activityIndicator.IsRunning = false;
                }
                

            }
            catch (Exception ex)
            {
                await DisplayAlert("오류", ex.Message, "OK");
                activityIndicator.IsRunning = false;
            }
        }
    }
}
