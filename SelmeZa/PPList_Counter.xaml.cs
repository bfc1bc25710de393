/*
 * Loads counter rows from a stored procedure into a CollectionView, lets the user sort,
 * multi-select and delete them, and opens the scan, search or product detail pages. Get_PPList is
 * the single loader: it builds a CALL to Torrizo_Cal2 from shared Common_Datas values, fills the
 * shared M_CommonList with Model_Common rows and rebinds the view. State passes between pages
 * through Common_Datas. The constructor stores the page kind in Selected_Gb, and OnAppearing reads
 * Selected_Barcode and b_BScan to choose between a barcode lookup that opens Act_Product, an
 * automatic scan, or a full reload. The selection label L_Bot2 is recomputed after each load,
 * button action and selection change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms; 
using Xamarin.Forms.Xaml;
using SelmeZa;
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using Xamarin.Essentials;
using BarcodeScanner.Mobile;
using Xamarin.CommunityToolkit.UI.Views;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PPList_Counter : ContentPage
    {
        /// <summary>
        /// Re-entry guard for F_ListProduct_Clicked; Get_PPList and Set_ListGB also reset it to
        /// false before they query.
        /// </summary>
        bool isNavigating = false;
        /// <summary>
        /// Count shown in L_Bot2, recomputed from CV_OrderList.SelectedItems after every load,
        /// button action and selection change.
        /// </summary>
        public int L_SelCount { get; set; }    // 선택된 데이터건수
        /// <summary>
        /// Records whether B_Bot1 last selected every row, so the same button toggles between
        /// selecting all and clearing; reloads and deletes reset it to false.
        /// </summary>
        bool _isAllSelected = false;

        // 열 이름과 바인딩된 속성 이름을 매핑
        private Dictionary<string, string> columnMappings = new Dictionary<string, string>
        {
            { "구분", "Str0" },
            { "날짜", "Str1" },
            { "수량", "Str2" },
            { "품명", "Str3" },
            { "품목코드", "Str4" },
            { "형태코드", "Str5" },
            { "바코드", "Str6" },
            { "매장", "Str7" },
            { "작업자", "Str8" },
            { "메모", "Str9" },
            { "브랜드", "Str10" },
            { "대분류", "Str11" },
            { "제조사코드", "Str12" },
            { "idx", "Str13" }
        };

        // 정렬 상태를 저장
        private Dictionary<string, bool> sortStates = new Dictionary<string, bool>();
        /// <summary>
        /// gb picks the page kind: 1, 2 or 3 set a fixed heading, and any other value, including
        /// the default 0, shows a check message with the number. The value is kept in
        /// Common_Datas.Selected_Gb and later sent as the fifth procedure argument.
        /// </summary>
        public PPList_Counter(int gb = 0)
        {
            InitializeComponent();
            // Must run after InitializeComponent, because CV_OrderList is created there; rows are
            // built by OrderRowTemplate, which receives this page through root.
            CV_OrderList.ItemTemplate = new DataTemplate(new OrderRowTemplate { root = this }.LoadDataTemplate);
            // XAML bindings on this page resolve against the page's own properties.
            BindingContext = this;

            Common_Datas.Selected_Gb = gb;
            switch (Common_Datas.Selected_Gb)
            {
                case 1:
                    // The chained assignment writes the same heading to the shared Selected_Name
                    // and to L_Head.
                    Common_Datas.Selected_Name = L_Head.Text = $"본점 주문서";
                    break;
                case 2:
                    Common_Datas.Selected_Name = L_Head.Text = $"본점 선출고용";
                    break;
                case 3:
                    Common_Datas.Selected_Name = L_Head.Text = $"카운트 APP";
                    break;
                default:
                    Common_Datas.Selected_Name = L_Head.Text = $"확인이 필요합니다. {Common_Datas.Selected_Gb} ";
                    break;
            }
        }

        // 문자열 값을 SQL 리터럴 안에 넣을 수 있도록 이스케이프
        private static string SqlText(string value)
        {
            // Backslashes are doubled first, then single quotes, so O'Brien\x becomes O''Brien\\x
            // and stays inside its quoted SQL literal; null becomes an empty string.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        public async Task Get_PPList(int l_new = 0)
        {
            // curpage is obtained by reflection and passed to ExeSQL together with the query.
            string curpage = MethodBase.GetCurrentMethod().DeclaringType.FullName; 
            string strSQL = string.Empty;

            string P_Str1 = string.Empty;
            // The warehouse goes into the second procedure argument, escaped, in both query modes.
            string P_Str2 = SqlText(Common_Datas.Selected_WH);
            string P_Str3 = string.Empty;
            string P_Str4 = string.Empty;
            string P_Str5 = Common_Datas.Selected_Gb.ToString();
            // For example, Selected_Num 2 picks the application resource ButColor2, which this
            // page exposes as DynamicColor.
            string selectedColor = "ButColor" + Common_Datas.Selected_Num.ToString();
            this.Resources["DynamicColor"] = Application.Current.Resources[selectedColor];            
            

            // Clears the navigation guard so a row tap is accepted again after returning to this
            // page.
            isNavigating = false; // 바인딩 취소
            activityIndicator.IsRunning = true;
            // Waits Delay_msec between turning the indicator on and sending the query.
            await Task.Delay(Common_Datas.Delay_msec);

            // l_new 0 calls calc_cal1 with an empty user and barcode. l_new 1 calls calc_cal3 with
            // the user id, the barcode and a WHERE fragment. Any other value leaves strSQL empty.
            switch (l_new)
            {
                case 0:  // 일반적인 전체 조회 -> 관리자 APP 주문서 목록과 다이나 다름
                    strSQL = $@"CALL `Torrizo_Cal2`('calc_cal1', '" + P_Str1 + "', '" + P_Str2 + "', '" + P_Str3 + "', '" + P_Str4 + "', '" + P_Str5 + "','' ,'' ,'' ,'')";
                    break;
                case 1:  // Barcode 데이터 조회
                    P_Str1 = SqlText(Common_Datas.Uid);
                    P_Str3 = SqlText(Common_Datas.Selected_Barcode);
                    // The quotes around the barcode are written doubled because the whole fragment
                    // is itself passed inside a quoted procedure argument.
                    P_Str4 = $"WHERE a.barcode = ''" + SqlText(P_Str3) + "''";
                    strSQL = $@"CALL `Torrizo_Cal2`('calc_cal3', '" + P_Str1 + "', '" + P_Str2 + "', '" + P_Str3 + "', '" + P_Str4 + "', '" + P_Str5 + "','' ,'' ,'' ,'')";
                    break;
            }

            DataTableReader dr;
            dr = await Common_Datas.ExeSQL(curpage, strSQL, (int)Define.DBCon.DefaultCon);

            // ItemsSource stays null unless rows arrive, and the count code below relies on that
            // to detect an empty result.
            CV_OrderList.ItemsSource = null;
            Common_Datas.M_CommonList.Clear();
            // A null reader, or one without rows, leaves M_CommonList empty.
            if (dr != null)
            {
                if (dr.HasRows == true)
                {
                    // Model_Common takes 25 strings, and positions at or past FieldCount become
                    // empty. With 14 fields, positions 14 to 24 are "". Database nulls also end up
                    // as "" through ToString or the ?? fallback.
                    int _datacnt = dr.FieldCount;
                    while (dr.Read())

                        Common_Datas.M_CommonList.Add(new Model_Common(
                        _datacnt <= 0 ? "" : dr[0]?.ToString() ?? "",
                        _datacnt <= 1 ? "" : dr[1]?.ToString() ?? "",
                        _datacnt <= 2 ? "" : dr[2]?.ToString() ?? "",
                        _datacnt <= 3 ? "" : dr[3]?.ToString() ?? "",
                        _datacnt <= 4 ? "" : dr[4]?.ToString() ?? "",
                        _datacnt <= 5 ? "" : dr[5]?.ToString() ?? "",
                        _datacnt <= 6 ? "" : dr[6]?.ToString() ?? "",
                        _datacnt <= 7 ? "" : dr[7]?.ToString() ?? "",
                        _datacnt <= 8 ? "" : dr[8]?.ToString() ?? "",
                        _datacnt <= 9 ? "" : dr[9]?.ToString() ?? "",
                        _datacnt <= 10 ? "" : dr[10]?.ToString() ?? "",
                        _datacnt <= 11 ? "" : dr[11]?.ToString() ?? "",
                        _datacnt <= 12 ? "" : dr[12]?.ToString() ?? "",
                        _datacnt <= 13 ? "" : dr[13]?.ToString() ?? "",
                        _datacnt <= 14 ? "" : dr[14]?.ToString() ?? "",
                        _datacnt <= 15 ? "" : dr[15]?.ToString() ?? "",
                        _datacnt <= 16 ? "" : dr[16]?.ToString() ?? "",
                        _datacnt <= 17 ? "" : dr[17]?.ToString() ?? "",
                        _datacnt <= 18 ? "" : dr[18]?.ToString() ?? "",
                        _datacnt <= 19 ? "" : dr[19]?.ToString() ?? "",
                        _datacnt <= 20 ? "" : dr[20]?.ToString() ?? "",
                        _datacnt <= 21 ? "" : dr[21]?.ToString() ?? "",
                        _datacnt <= 22 ? "" : dr[22]?.ToString() ?? "",
                        _datacnt <= 23 ? "" : dr[23]?.ToString() ?? "",
                        _datacnt <= 24 ? "" : dr[24]?.ToString() ?? ""));

                    // HasRows means at least one row was read, so index 0 exists. The first row
                    // becomes the current selection, which OnAppearing's barcode path opens.
                    Common_Datas.SEL_CommonList = Common_Datas.M_CommonList[0];
                    CV_OrderList.ItemsSource = Common_Datas.M_CommonList;
                }
            }

            activityIndicator.IsRunning = false;
            int _intCnt = 0;
            // On an empty result the selection and the B_Bot1 state are reset; otherwise the total
            // is the number of bound Model_Common items.
            if (CV_OrderList.ItemsSource == null)
            {
                CV_OrderList.SelectedItems = new List<object>();
                _isAllSelected = false;
                B_Bot1.Text = "전체 선택";
                _intCnt = 0;
            }
            else
            {
                _intCnt = CV_OrderList.ItemsSource.OfType<Model_Common>().Count();
            }

            // 전체 초기화
            CV_OrderList.SelectedItems.Clear();
            // SelectedItems was just cleared, so this is 0 and the label reads, for example, "37 중
            // 0건 선택".
            L_SelCount = CV_OrderList.SelectedItems.Count;

            L_Bot2.Text = $"{_intCnt} 중 {L_SelCount}건 선택";
        }

        // 화면 상단제목에 선택된 창고를 구분하기 위함
        public async Task Set_ListGB()
        {
            // The caller tag starts with the bracketed warehouse and adds the method name obtained
            // by reflection.
            string curpage = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string P_Str2 = SqlText(Common_Datas.Selected_WH);
            string P_Str5 = Common_Datas.Selected_Gb.ToString();
            string strSQL = string.Empty;

            isNavigating = false; // 바인딩 취소
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Only the warehouse and the page kind are sent; every other argument is an empty
            // string.
            strSQL = $@"CALL `Torrizo_Cal2`('calc_cal2', '', '" + P_Str2 + "', '', '', '" + P_Str5 + "', '', '', '', '')";          
            DataTableReader tr = await Common_Datas.ExeSQL(curpage, strSQL, (int)Define.DBCon.DefaultCon);

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// 객체의 속성 값을 가져오는 메서드
        /// </summary>
        /// <param name="obj">속성을 가져올 객체</param>
        /// <param name="propertyName">가져올 속성의 이름</param>
        /// <returns>해당 속성의 값</returns>
        private object GetPropertyValue(object obj, string propertyName)
        {
            // 객체의 속성 값을 가져옵니다.
            var value = obj.GetType().GetProperty(propertyName)?.GetValue(obj, null);

            // 속성 이름이 "Str2"라면 숫자 형식으로 변환하여 반환
            if (propertyName == "Str2")
            {
                // 숫자로 변환할 수 없으면 0을 반환
                int tmpStr;
                // Str2 is compared as a number: "12" gives 12 and sorts after 9, and empty or
                // non-numeric text gives 0.
                if (Int32.TryParse(value?.ToString(), out tmpStr))
                {
                    return tmpStr;
                }
                else
                {
                    return 0;
                }
            }
            // Other columns return the raw property value, or null when the type has no such
            // property, and OrderBy compares these as objects.
            return value;
        }

        /// <summary>
        /// 리스트뷰에 정렬 버튼을 클릭했을 경우 이벤트
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            // When nothing is loaded there is nothing to sort, and the indicator is not started.
            if (CV_OrderList.ItemsSource == null)
            {
                return;
            }
            else
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);

                var button = (Button)sender;
                // A header button carries a trailing ▼ while its column is sorted descending;
                // stripping the mark gives the key into columnMappings.
                string columnName = button.Text.Replace("▼", "");  // "▼"를 제거하여 정렬 기준 이름 추출

                // 모든 버튼의 텍스트 초기화
                foreach (var child in ((Grid)button.Parent).Children)
                {
                    // Only sibling buttons in the same Grid are reset, so at most one header shows
                    // ▼ after the click.
                    if (child is Button btn && btn != button)
                    {
                        btn.Text = btn.Text.Replace("▼", "");
                    }
                }

                // 정렬 상태 확인 및 토글
                bool isAscending = button.Text.EndsWith("▼") == true;
                // If the button text is not in the mapping, the order stays unchanged but the
                // other headers have still lost their marks.
                if (columnMappings.ContainsKey(columnName))
                {
                    // 동적으로 정렬하고 CollectionView에 반영
                    CV_OrderList.ItemsSource = isAscending
                        ? Common_Datas.M_CommonList.OrderBy(x => GetPropertyValue(x, columnMappings[columnName]))
                        : Common_Datas.M_CommonList.OrderByDescending(x => GetPropertyValue(x, columnMappings[columnName]));

                    // 버튼 텍스트 업데이트
                    button.Text = isAscending ? columnName : columnName + "▼";
                }
                activityIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Delete 버튼을 누를 경우
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            // The tag for ExeSQL includes the pressed button's text.
            string curpage = "[" + ((Button)sender).Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string strSQL = string.Empty;
            string strMsg = string.Empty;
            int intCnt = 0;

            // The list is disabled and the selection handler is detached while SelectedItems is
            // replaced in code. Both are restored at the end of the method.
            CV_OrderList.IsEnabled = false;
            CV_OrderList.SelectionChanged -= CV_OrderList_SelectionChanged;

            Button? btn = sender as Button;
            if (btn != null) { btn.IsEnabled = false; strMsg = btn.Text; }
            // StyleId, not Text, picks the action, because B_Bot1's text switches between its
            // select and clear labels.
            string _Mode = btn?.StyleId ?? null;
                        
            // 메시지 알림
            switch (_Mode)
            {
                case "B_Bot1":  // 전체 선택, 전체 해제
                    // Selecting all copies every bound item into a new list, so after a sort the
                    // selection follows the sorted order.
                    if (CV_OrderList.ItemsSource is IEnumerable<object> list)
                    {
                        if (_isAllSelected == true)
                        {
                            CV_OrderList.SelectedItems = new List<object>();
                            _isAllSelected = false;
                            B_Bot1.Text = "전체 선택";
                        }
                        else
                        {
                            CV_OrderList.SelectedItems = list.ToList();
                            _isAllSelected = true;
                            B_Bot1.Text = "전체 해제";
                        }
                    }
                    break;
                case "B_Bot3":
                    // Each selected row is removed from M_CommonList and deleted from b_counter by
                    // its idx value Str13, one awaited statement per row.
                    if (CV_OrderList.SelectedItems.Count > 0)
                    {
                        for (int i = 0; i < CV_OrderList.SelectedItems.Count; i++)
                        {
                            Common_Datas.M_CommonList.Remove((Model_Common)CV_OrderList.SelectedItems[i]);
                            Model_Common _SelItem = (Model_Common)CV_OrderList.SelectedItems[i];
                            strSQL = $@"DELETE FROM b_counter Where idx = '" + SqlText(_SelItem.Str13) + "' ";
                            DataTableReader dr = await Common_Datas.ExeSQL(curpage, strSQL, (int)Define.DBCon.DefaultCon);
                        }
                        // After the deletes the selection is emptied and B_Bot1 goes back to its
                        // select-all state.
                        CV_OrderList.SelectedItems = new List<object>();
                        _isAllSelected = false;
                        B_Bot1.Text = "전체 선택";
                    }
                    else
                    {
                        // With nothing selected, a short toast is shown and the handler waits
                        // Delay_1sec before the button is enabled again.
                        DependencyService.Get<IMessage>().ShortAlert("선택된 데이터가 없습니다.");
                        await Task.Delay(Common_Datas.Delay_1sec); // 딜레이 
                    }
                    break;
            }

            // Same count refresh as in Get_PPList, except that the current selection is kept.
            if (CV_OrderList.ItemsSource == null)
            {
                CV_OrderList.SelectedItems = new List<object>();
                _isAllSelected = false;
                B_Bot1.Text = "전체 선택";
                intCnt = 0;
            }
            else
            {
                intCnt = CV_OrderList.ItemsSource.OfType<Model_Common>().Count();
            }
            L_SelCount = CV_OrderList.SelectedItems.Count;
            L_Bot2.Text = $"{intCnt} 중 {L_SelCount}건 선택";

            Button? _sender = sender as Button;
            if (_sender != null)
            {
                _sender.IsEnabled = true;
            }
            CV_OrderList.IsEnabled = true;
            CV_OrderList.SelectionChanged += CV_OrderList_SelectionChanged;
        }

        /// <summary>
        /// CV_OrderList 선택이 변경되는 경우
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CV_OrderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The handler detaches itself while it updates and reattaches at the end.
            CV_OrderList.IsEnabled = false;
            CV_OrderList.SelectionChanged -= CV_OrderList_SelectionChanged;

            if (e.CurrentSelection != null && e.CurrentSelection.Count > 0)
            {
                // Overwritten below by SelectedItems.Count, which is what the label uses.
                L_SelCount = e.CurrentSelection.Count;
                Console.WriteLine($"몇개?: {L_SelCount}");
            }

            // 선택된 라벨 수량을 계산합니다.                
            L_SelCount = CV_OrderList.SelectedItems.Count;
            // The total here comes from M_CommonList, while the button handler counts the bound
            // ItemsSource.
            L_Bot2.Text = $"{Common_Datas.M_CommonList.Count} 중 {L_SelCount}건 선택";

            CV_OrderList.SelectionChanged += CV_OrderList_SelectionChanged;
            CV_OrderList.IsEnabled = true;
        }


        // 바코드 스캔 또는 제품검색
        private async void F_Scan_Clicked(object sender, EventArgs e)
        {
            // StyleId F_ScanS clears the pending barcode and opens ScanPage, and F_TextS opens
            // PPlist_Search; any other frame only toggles the indicator.
            Frame? frame = sender as Frame;
            frame.IsEnabled = false;
            activityIndicator.IsRunning = true;

            string _styleId = string.Empty;
            if (frame != null) 
            { 
                frame.IsEnabled = false; 
                _styleId = frame.StyleId; 
            }

            if (_styleId == "F_ScanS")
            {
                // Cleared so that on return OnAppearing takes the barcode path only if a new
                // barcode has been stored.
                Common_Datas.Selected_Barcode = string.Empty;
                await Navigation.PushAsync(new ScanPage(), true);
            }                        
            else if (_styleId == "F_TextS")
            {
                await Navigation.PushAsync(new PPlist_Search(), true); 
            }
            frame.IsEnabled = true;

            activityIndicator.IsRunning = false;
        }

        // 제품 클릭
        private async void F_ListProduct_Clicked(object sender, EventArgs e)
        {
            string _intSource = string.Empty;
            CV_OrderList.IsEnabled = false;
            // A tap that arrives while an earlier one is still navigating is ignored.
            if (isNavigating) { return; }

            isNavigating = true; // 바인딩
            activityIndicator.IsRunning = false;

            // Only a tap on an Image whose BindingContext is a row model opens the detail page;
            // that row becomes SEL_CommonList for Act_Product.
            if (sender is Image _image)
            {
                // 리스트 항목 상세 화면으로 이동
                if (_image.BindingContext is Model_Common _model_Common)
                {
                    Common_Datas.SEL_CommonList = _model_Common;
                    await Navigation.PushAsync(new Act_Product());
                }
            }

            isNavigating = false;
            activityIndicator.IsRunning = false;
            CV_OrderList.IsEnabled = true;
        }

        
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs each time the page is shown, including on return from pushed pages, so the state
        /// left in Common_Datas decides what happens next.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!string.IsNullOrEmpty(Common_Datas.Selected_Barcode))
            {
                // If Check_Barcode accepts the pending barcode, the list is reloaded in barcode
                // mode and the first matching row is opened in Act_Product.
                bool b_flag = await Common_Datas.Check_Barcode(Common_Datas.Selected_Barcode);
                if (b_flag == true) 
                {
                    await Get_PPList(1);
                    // Str13 is the idx column used by the delete path; it is blanked on this row
                    // before Act_Product opens.
                    Common_Datas.SEL_CommonList.Str13 = string.Empty;
                    await Navigation.PushAsync(new Act_Product());
                }
                else
                {
                    // For an unknown barcode only a toast is shown, and the list is not reloaded.
                    DependencyService.Get<IMessage>().ShortAlert(Common_Datas.Selected_Barcode + " -> 알수 없는 바코드 입니다.");
                }
            }
            else
            {
                CV_OrderList.SelectedItems.Clear();
                CV_OrderList.ItemsSource = null;
                // A model of 25 empty strings replaces the current selection.
                Common_Datas.SEL_CommonList = new Model_Common("", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");

                // 로그인 시 불필요한 네트워크 사용량 줄이기 위해
                if (Common_Datas.b_BScan == true)
                {
                    // The flag is cleared before the scanner opens, so returning from ScanPage
                    // does not open it again.
                    Common_Datas.b_BScan = false;   // 재검증
                    Common_Datas.Selected_Barcode = string.Empty;
                    await Navigation.PushAsync(new ScanPage());
                }
                else
                {                    
                    // Otherwise the full list is reloaded in mode 0.
                    await Get_PPList();
                }
            }
        }
    }
}
