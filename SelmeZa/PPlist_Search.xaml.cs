/*
 * Searches products for the current store through the Torrizo_Cal2 procedure and adds the chosen
 * ones to the count list. Get_Product reads the brand label, category label and search text, fills
 * the shared Common_Datas.M_CommonList and binds it to CV_ProductList. Each button runs through
 * B_Check_Clicked, which picks its action by StyleId. B_Bot3 inserts each selected product with
 * 'inst1' and pops the page. The header and colour come from Selected_Gb and Selected_Num, which
 * the counter page has already set. OnDisappearing clears the scan flag and the barcode, so
 * PPList_Counter reloads its list when it appears again.
 */
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PPlist_Search : ContentPage
    {
        private bool isNavigating = false;
        /// <summary>
        /// Maps each sort button caption, without its ▼ marker, to a Model_Common property.
        /// Captions with no entry are ignored by LV_Sorting_Clicked, and the 매장 and 본사 columns
        /// (Str4, Str5) sort as numbers.
        /// </summary>
        private Dictionary<string, string> columnMappings = new Dictionary<string, string>
        {
            { "품목코드", nameof(Model_Common.Str0) },
            { "대분류", nameof(Model_Common.Str1) },
            { "품명", nameof(Model_Common.Str2) },
            { "바코드", nameof(Model_Common.Str3) },
            { "매장", nameof(Model_Common.Str4) },
            { "본사", nameof(Model_Common.Str5) },
            { "한글명", nameof(Model_Common.Str6) }
        };

        private Dictionary<string, bool> sortStates = new Dictionary<string, bool>();
        public int L_SelCount { get; set; }
        /// <summary>
        /// True while every item is selected. It decides whether B_Bot1 selects all or clears the
        /// selection, and it is reset whenever the selection is replaced or the list is empty.
        /// </summary>
        private bool _isAllSelected = false;

        public PPlist_Search()
        {
            InitializeComponent();
            CV_ProductList.ItemTemplate = new DataTemplate(LoadDataTemplate);

            // Only modes 1 to 3 have a title. Any other value is shown inside the header so it can
            // be seen.
            switch (Common_Datas.Selected_Gb)
            {
                case 1:
                    L_Head.Text = "본점 주문서 상품 검색 추가"; 
                    break;
                case 2:
                    L_Head.Text = "본점 선출고용 상품 검색 추가"; 
                    break;
                case 3:
                    L_Head.Text = "카운트 APP 상품 검색 추가"; 
                    break;
                default:
                    L_Head.Text = $"확인이 필요합니다. {Common_Datas.Selected_Gb} 상품 검색 추가"; 
                    break;
            }

            // Selected_Num picks the colour resource, e.g. 2 reads "ButColor2". The cast requires
            // that resource to be a Color.
            string S_Color = $"ButColor{Common_Datas.Selected_Num.ToString()}";
            this.Resources["DynamicColor"] = (Color)Application.Current.Resources[S_Color];
        }

        // SQL 문자열 리터럴에 넣을 값의 따옴표/역슬래시 처리
        private static string SqlText(string value)
        {
            // Null becomes empty. Backslashes and single quotes are doubled for a MySQL string
            // literal, e.g. a'b\ becomes a''b\\.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Runs the search, replaces the shared list with the result, rebinds the view, then clears
        /// the selection and rewrites the "N 중 M건 선택" summary.
        /// </summary>
        public async Task Get_Product()
        {
            string curpage = MethodBase.GetCurrentMethod().DeclaringType.FullName;

            string S_Sql = string.Empty;
            string P_Str1 = string.Empty; //fCode
            string P_Str2 = Common_Datas.Selected_WH; //User_Store
            // The label texts may be null. SqlText turns a null into an empty argument.
            string P_Str3 = L_Brand.Text; //Brand
            string P_Str4 = L_Maincategory.Text; //LargeCategory
            string P_Str5 = E_Search.Text; //SearchText

            // 재실행시 false 초기화
            isNavigating = false;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Two named stores call calc_cal5 and every other store calls calc_cal4, with the same
            // five arguments and four empty ones. Selected_WH must be non-null here because Equals
            // is called on it.
            if (P_Str2.Equals("가나상점_본점") || P_Str2.Equals("본사_main"))
            {
                S_Sql = $"CALL `Torrizo_Cal2`('calc_cal5', '{SqlText(P_Str1)}', '{SqlText(P_Str2)}', '{SqlText(P_Str3)}', '{SqlText(P_Str4)}', '{SqlText(P_Str5)}','' ,'' ,'' ,'')";
            }
            else
            {
                S_Sql = $"CALL `Torrizo_Cal2`('calc_cal4', '{SqlText(P_Str1)}', '{SqlText(P_Str2)}', '{SqlText(P_Str3)}', '{SqlText(P_Str4)}', '{SqlText(P_Str5)}','' ,'' ,'' ,'')";
            }

            DataTableReader SelectedData = await Common_Datas.ExeSQL(curpage, S_Sql, (int)Define.DBCon.DefaultCon);

            // M_CommonList is also the list PPList_Counter shows. PPList_Counter refills it with
            // Get_PPList when it reappears without a barcode.
            CV_ProductList.ItemsSource = null;
            Common_Datas.M_CommonList.Clear();

            if (SelectedData != null && SelectedData.HasRows)
            {
                if (SelectedData.HasRows)
                {
                    // Model_Common always takes 25 values. Columns past FieldCount become "", so a
                    // 7-column result fills Str0..Str6 and leaves the rest empty.
                    int I_FieldCount = SelectedData.FieldCount;

                    while (SelectedData.Read())
                    {
                        Common_Datas.M_CommonList.Add(new Model_Common(
                            I_FieldCount > 0 ? SelectedData[0]?.ToString() ?? "" : "",
                            I_FieldCount > 1 ? SelectedData[1]?.ToString() ?? "" : "",
                            I_FieldCount > 2 ? SelectedData[2]?.ToString() ?? "" : "",
                            I_FieldCount > 3 ? SelectedData[3]?.ToString() ?? "" : "",
                            I_FieldCount > 4 ? SelectedData[4]?.ToString() ?? "" : "",
                            I_FieldCount > 5 ? SelectedData[5]?.ToString() ?? "" : "",
                            I_FieldCount > 6 ? SelectedData[6]?.ToString() ?? "" : "",
                            I_FieldCount > 7 ? SelectedData[7]?.ToString() ?? "" : "",
                            I_FieldCount > 8 ? SelectedData[8]?.ToString() ?? "" : "",
                            I_FieldCount > 9 ? SelectedData[9]?.ToString() ?? "" : "",
                            I_FieldCount > 10 ? SelectedData[10]?.ToString() ?? "" : "",
                            I_FieldCount > 11 ? SelectedData[11]?.ToString() ?? "" : "",
                            I_FieldCount > 12 ? SelectedData[12]?.ToString() ?? "" : "",
                            I_FieldCount > 13 ? SelectedData[13]?.ToString() ?? "" : "",
                            I_FieldCount > 14 ? SelectedData[14]?.ToString() ?? "" : "",
                            I_FieldCount > 15 ? SelectedData[15]?.ToString() ?? "" : "",
                            I_FieldCount > 16 ? SelectedData[16]?.ToString() ?? "" : "",
                            I_FieldCount > 17 ? SelectedData[17]?.ToString() ?? "" : "",
                            I_FieldCount > 18 ? SelectedData[18]?.ToString() ?? "" : "",
                            I_FieldCount > 19 ? SelectedData[19]?.ToString() ?? "" : "",
                            I_FieldCount > 20 ? SelectedData[20]?.ToString() ?? "" : "",
                            I_FieldCount > 21 ? SelectedData[21]?.ToString() ?? "" : "",
                            I_FieldCount > 22 ? SelectedData[22]?.ToString() ?? "" : "",
                            I_FieldCount > 23 ? SelectedData[23]?.ToString() ?? "" : "",
                            I_FieldCount > 24 ? SelectedData[24]?.ToString() ?? "" : ""
                        ));

                        // These two assignments run once per row. The shared selection stays the
                        // first row, and the view ends bound to the full list.
                        Common_Datas.SEL_CommonList = Common_Datas.M_CommonList[0];
                        
                        //정렬을 위해 콜렉션 정리
                        CV_ProductList.ItemsSource = Common_Datas.M_CommonList;
                    }
                }
            }
            else
            {
                // Reached when the reader is null or has no rows. The list is already cleared, so
                // the view stays empty.
                DependencyService.Get<IMessage>().ShortAlert("검색된 데이터가 없습니다.");
                await Task.Delay(Common_Datas.Delay_1sec);
            }

            activityIndicator.IsRunning = false;

            int I_TotalCount = 0;

            if (CV_ProductList.ItemsSource == null)
            {
                CV_ProductList.SelectedItems.Clear();
                _isAllSelected = false;
                B_Bot1.Text = "전체 선택";
                I_TotalCount = 0;
            }
            else
            {
                I_TotalCount = CV_ProductList.ItemsSource.OfType<Model_Common>().Count();
            }

            // Every reload clears the selection, so the summary reads e.g. "12 중 0건 선택".
            CV_ProductList.SelectedItems.Clear();
            L_SelCount = CV_ProductList.SelectedItems.Count;
            L_Bot2.Text = $"{I_TotalCount} 중 {L_SelCount}건 선택";
        }

        /// <summary>
        /// Handles B_Check (search again), B_Bot1 (select or clear all) and B_Bot3 (insert the
        /// selected rows and close). The list and the clicked button are disabled while it runs.
        /// </summary>
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            // A label for ExeSQL built from the button caption and the method name. The cast
            // expects sender to be a Button.
            string curpage = $"[{((Button)sender).Text}] {MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}";

            string S_Sql = string.Empty;
            int I_TotalCount = 0;

            CV_ProductList.IsEnabled = false;
            // The selection is replaced in code below, so the handler is detached to keep it from
            // firing mid-action. It is reattached at the end.
            CV_ProductList.SelectionChanged -= CV_ProductList_SelectionChanged;

            if (sender is Button button)
            {
                button.IsEnabled = false;

                // StyleId is used because B_Bot1's text switches between "전체 선택" and "전체 해제".
                switch (button.StyleId)
                {
                    case "B_Check":
                        await Get_Product();
                        break;
                    case "B_Bot1":
                        if (CV_ProductList.ItemsSource is IEnumerable<object> items)
                        {
                            if (_isAllSelected)
                            {
                                CV_ProductList.SelectedItems = new List<object>();
                                _isAllSelected = false;
                                B_Bot1.Text = "전체 선택";
                            }
                            else
                            {
                                // A new list of every item currently bound, in the displayed sort
                                // order.
                                CV_ProductList.SelectedItems = items.ToList();
                                _isAllSelected = true;
                                B_Bot1.Text = "전체 해제";
                            }
                        }
                        break;
                    case "B_Bot3":
                        if (CV_ProductList.SelectedItems.Count > 0)
                        {
                            activityIndicator.IsRunning = true;
                            await Task.Delay(Common_Datas.Delay_msec);

                            // One 'inst1' call per selected row. Each call passes the row's Str0
                            // (the 품목코드 column), '0', the store, the user, four empty strings and
                            // the mode last. Three selected rows make three calls in selection
                            // order.
                            for (int i = 0; i < CV_ProductList.SelectedItems.Count; i++)
                            {
                                Model_Common selectedProduct = (Model_Common)CV_ProductList.SelectedItems[i];

                                //목록 화면이 사라지기 때문에 굳이 IDX값 저장하지 않음.
                                S_Sql = $"CALL `Torrizo_Cal2`('inst1', '{SqlText(selectedProduct.Str0)}', '{0}', '{SqlText(Common_Datas.Selected_WH)}', '{SqlText(Common_Datas.Uid)}', '','' ,'' ,'' ,'{Common_Datas.Selected_Gb.ToString()}')";
                                await Common_Datas.ExeSQL(curpage, S_Sql, (int)Define.DBCon.DefaultCon);
                            }
                            
                            // 선택 목록 초기화
                            CV_ProductList.SelectedItems = new List<object>();
                            _isAllSelected = false;
                            B_Bot1.Text = "전체 선택";

                            // 인디케이터 실행 정지
                            activityIndicator.IsRunning = false;

                            // 페이지 닫기
                            await Navigation.PopAsync();
                            // After the pop the page is closed, so the summary update and the
                            // handler reattach below are skipped on this path.
                            return;
                        }
                        else
                        {
                            // Nothing is selected, so nothing is sent. The short pause lets the
                            // alert show before the controls are re-enabled.
                            DependencyService.Get<IMessage>().ShortAlert("선택된 데이터가 없습니다.");
                            await Task.Delay(Common_Datas.Delay_1sec);
                        }
                        break;
                    default:
                        break;
                }

                // 액션 완료 후에 총 갯수 및 선택된 갯수를 카운트함
                if (CV_ProductList.ItemsSource == null)
                {
                    CV_ProductList.SelectedItems = new List<object>();
                    _isAllSelected = false;
                    B_Bot1.Text = "전체 선택";
                    I_TotalCount = 0;
                }
                else
                {
                    I_TotalCount = CV_ProductList.ItemsSource.OfType<Model_Common>().Count();
                }

                // SelectedItems is the source of the count after any of the three actions.
                L_SelCount = CV_ProductList.SelectedItems.Count;
                L_Bot2.Text = $"{I_TotalCount} 중 {L_SelCount}건 선택";

                // 실행한 버튼 다시 활성화
                if (sender is Button B_Bot)
                {
                    B_Bot.IsEnabled = true;
                }

                CV_ProductList.IsEnabled = true;
                CV_ProductList.SelectionChanged += CV_ProductList_SelectionChanged;

            }
        }

        /// <summary>
        /// Keeps the summary in step with taps. The handler detaches itself while it updates, so
        /// its own changes can't re-enter it.
        /// </summary>
        private void CV_ProductList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // 리스트 터치 가능여부를 FALSE 처리하여, 버튼이 실행되고 있는동안에만 클릭을 방지함.
            CV_ProductList.IsEnabled = false;
            CV_ProductList.SelectionChanged -= CV_ProductList_SelectionChanged;

            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                // This value is only logged. The next assignment replaces it with
                // SelectedItems.Count.
                L_SelCount = e.CurrentSelection.Count;
                Console.WriteLine($"몇개?: {L_SelCount}");
            }

            L_SelCount = CV_ProductList.SelectedItems.Count;
            // The total comes from the shared list, while the other summaries count the items
            // currently in ItemsSource.
            L_Bot2.Text = $"{Common_Datas.M_CommonList.Count} 중 {L_SelCount}건 선택";


            CV_ProductList.SelectionChanged += CV_ProductList_SelectionChanged;
            CV_ProductList.IsEnabled = true;
        }

        private void E_Search_Completed(object sender, EventArgs e)
        {
            // Pressing enter in the search box takes the same path as the search button. B_Check
            // is passed as sender, so its StyleId selects the reload.
            B_Check_Clicked(B_Check, e);
        }

        /// <summary>
        /// Opens Selected_Product for the tapped item, wrapped in a one-item collection. The brand
        /// and category filters are cleared first.
        /// </summary>
        private async void LV_Product_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (CV_ProductList.SelectedItem != null)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);

                // 브랜드 파라미터가 다른 페이지와 구분이 필요하여 페이지 이동전 파라미터를 공란 처리함.
                Common_Datas.Search_Brand = string.Empty;
                Common_Datas.Search_Category = string.Empty;

                ObservableCollection<Model_Product> products = new ObservableCollection<Model_Product>()
                {
                    (Model_Product)e.SelectedItem
                };

                activityIndicator.IsRunning = false;
                // Clearing the selection lets the same row be tapped again after returning.
                CV_ProductList.SelectedItem = null;

                await Navigation.PushAsync(new Selected_Product(products));
            }
        }

        /// <summary>
        /// An empty or null popup result updates the brand label from Search_Brand and clears the
        /// search text and the category. Any other result is passed on to ErrorPage together with
        /// Pop_Page and Pop_Err.
        /// </summary>
        private async void Tapped_Brand(object sender, EventArgs e)
        {
            var result = await Navigation.ShowPopupAsync(new Pop_SearchBM("brand"));

            string parsedResult = (string)result;

            if (string.IsNullOrEmpty(parsedResult))
            {
                L_Brand.Text = Common_Datas.Search_Brand;
                E_Search.Text = string.Empty;
                Common_Datas.Search_Category = string.Empty;
                L_Maincategory.Text = Common_Datas.Search_Category;
                return;
            }

            await Navigation.PushAsync(new ErrorPage(Common_Datas.Pop_Page, Common_Datas.Pop_Err));
        }

        private async void Tapped_Maincategory(object sender, EventArgs e)
        {
            // Same as Tapped_Brand, but only the category label is refreshed.
            var result = await Navigation.ShowPopupAsync(new Pop_SearchBM("maincategory"));
            string parsedResult = (string)result;

            if (string.IsNullOrEmpty(parsedResult))
            {
                L_Maincategory.Text = Common_Datas.Search_Category;
                return;
            }

            await Navigation.PushAsync(new ErrorPage(Common_Datas.Pop_Page, Common_Datas.Pop_Err));
        }

        /// <summary>
        /// Sorts by the clicked column and toggles its ▼ marker. A caption without ▼ sorts
        /// descending and gains the marker. The next click sorts ascending and removes it. OrderBy
        /// is deferred, so each enumeration of ItemsSource sorts the current contents of
        /// M_CommonList again.
        /// </summary>
        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            if (CV_ProductList.ItemsSource == null)
                return;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            Button clickedButton = (Button)sender;
            string columnName = clickedButton.Text.Replace("▼", "");

            // 모든 버튼의 화살표 제거
            foreach (var child in ((Grid)clickedButton.Parent).Children)
            {
                if (child is Button btn && btn != clickedButton)
                {
                    btn.Text = btn.Text.Replace("▼", "");
                }
            }

            bool isAscending = clickedButton.Text.EndsWith("▼");

            if (columnMappings.ContainsKey(columnName))
            {
                CV_ProductList.ItemsSource = isAscending
                    ? Common_Datas.M_CommonList.OrderBy(x => GetPropertyValue(x, columnMappings[columnName]))
                    : Common_Datas.M_CommonList.OrderByDescending(x => GetPropertyValue(x, columnMappings[columnName]));

                clickedButton.Text = isAscending ? columnName : columnName + "▼";
            }

            activityIndicator.IsRunning = false;
        }

        // 특정 속성 값을 가져와서 정렬할 수 있도록 처리
        private object GetPropertyValue(object obj, string propertyName)
        {
            // Reads the property by name through reflection. An unknown name gives null.
            var value = obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);

            if (propertyName == "Str4" || propertyName == "Str5")
            {
                // Numeric columns compare as numbers, e.g. "12" gives 12 and "" or "abc" gives 0,
                // so "9" sorts before "10".
                return int.TryParse(value?.ToString(), out int num) ? num : 0;
            }
            return value;
        }

        protected override bool OnBackButtonPressed()
        {
            // The page pops itself. Returning true stops the default back handling from popping it
            // a second time.
            Navigation.PopAsync();
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // With both cleared, PPList_Counter.OnAppearing takes its reload branch instead of
            // opening the scanner or a barcode lookup.
            Common_Datas.b_BScan = false;
            Common_Datas.Selected_Barcode = String.Empty;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }
    }
}
