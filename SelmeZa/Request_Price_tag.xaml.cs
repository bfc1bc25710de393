/*
 * Implements a price-tag request page: it looks up a product by barcode, shows its names, stock
 * and prices, and lets the user choose between the "상시" and "행사" price before adding a request.
 * Get_Data runs the 'PTagList' procedure, fills the labels and caches the raw text and prices in
 * fields. SW_Events_Toggled later reads those fields to switch the displayed price without
 * retyping. Lookups share their input through Common_Datas.Selected_Barcode, which popups,
 * ScanPage and OnAppearing feed into Check_Barcode and then Get_Data. After most actions
 * Set_ButStrListSu refreshes the request count shown on B_ShowList, and that count gates
 * B_ShowList_Clicked.
 */
using System; // Exception
using System.Collections.Generic; // List<T>
using SelmeZa.ModelCS; // Model_StockSearchBM
using SelmeZa.CommonPage; // ScanPage
using System.Data; // DataTableReader
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.CommunityToolkit.Extensions;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Request_Price_tag : ContentPage
    {
        /// <summary>
        /// Static, so every instance of the page shares one list, and it outlives the page;
        /// Get_PriceListData and B_ShowList_Clicked both clear and refill it with 'PTagListM' rows.
        /// </summary>
        public static List<Model_StockSearchBM> DataList = new List<Model_StockSearchBM>();
        /// <summary>
        /// Last count text read by Set_ButStrListSu; B_ShowList_Clicked treats empty or "0" as no
        /// requests.
        /// </summary>
        string l_listsu;

        /// <summary>
        /// True when the last Get_Data row was not flagged "2" in the 행사 column; the toggle handler
        /// refuses to switch on while it is true.
        /// </summary>
        bool b_sangsi;

        // 기본 값들 저장용
        string l_str1 = string.Empty;
        string l_str2 = string.Empty;
        /// <summary>
        /// Formatted prices from the last Get_Data row, kept so the switch can show either one
        /// without another query.
        /// </summary>
        string l_rprice = string.Empty;
        string l_eprice = string.Empty;

        public Request_Price_tag()
        {
            InitializeComponent();

            // Copies the application-level "ButColor3" color into this page's "DynamicColor"
            // resource key.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];

            l_listsu = string.Empty;
            
            // Detached so that setting IsToggled from code does not run the handler; Get_Data
            // attaches it after a lookup that returns rows.
            SW_Events.Toggled -= SW_Events_Toggled;
            SW_Events.IsEnabled = true;

            // Each chained assignment clears both the label and its cached field.
            l_rprice = L_RPrice.Text = "";
            l_eprice = L_EPrice.Text = "";
            l_str1 = L_Str1.Text = "";
            l_str2 = L_Str2.Text = "";
        }

        #region Sql_Text
        // SQL 문자열 값 이스케이프
        static string Sql_Text(string value)
        {
            // Doubles backslashes, then doubles single quotes, so O'Neil becomes O''Neil inside a
            // quoted SQL literal; null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }
        #endregion

        #region Get_Data
        /// <summary>
        /// With b_update true it also rewrites the price labels, switch and discount; with false,
        /// used by the toggle handler, it refreshes the cached fields, b_sangsi and the product
        /// labels only.
        /// </summary>
        public async Task Get_Data(bool b_update = true)
        {
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Label of the form "[warehouse] Type.Method" passed to ExeSQL with the query.
            string item_info = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            // Calls the procedure in 'PTagList' mode with the escaped barcode and warehouse; the
            // remaining seven arguments are empty.
            string item_sql = "CALL `Torrizo_Cal2`('PTagList', '"
                + Sql_Text(Common_Datas.Selected_Barcode) + "', '"
                + Sql_Text(Common_Datas.Selected_WH) + "', '', '', '', '', '', '', '') ";

            DataTableReader item_dr = await Common_Datas.ExeSQL(item_info, item_sql, (int)Define.DBCon.DefaultCon);
            // With no rows, only the toast runs, and the Toggled handler stays detached.
            if (item_dr.HasRows)
            {
                // If several rows come back, each overwrites the labels and fields, so the last
                // row wins.
                while (item_dr.Read())
                {
                    L_Koreaname.Text = item_dr["한글명"].ToString();
                    L_Barcode.Text = item_dr["바코드"].ToString();
                    l_str1 = L_Str1.Text = item_dr["str1"].ToString();
                    l_str2 = L_Str2.Text = item_dr["str2"].ToString();
                    // Format "#,##0" adds thousands separators and no decimals, so 12900 becomes
                    // "12,900".
                    L_Wh_q.Text = Convert.ToDecimal(item_dr["매장재고"]).ToString("#,##0");
                    L_Price.Text = Convert.ToDecimal(item_dr["소비자가"]).ToString("#,##0");

                    l_rprice = Convert.ToDecimal(item_dr["상시가"]).ToString("#,##0");
                    l_eprice = Convert.ToDecimal(item_dr["판매가"]).ToString("#,##0");

                    // Reset on every row; only the value "2" in 행사 marks the product as on
                    // promotion.
                    b_sangsi = true;
                    if (item_dr["행사"].ToString().Equals("2"))
                    {
                        b_sangsi = false;
                    }
                }

                // Detached before IsToggled is set below, so the programmatic change does not
                // re-enter the handler.
                SW_Events.IsEnabled = true;
                SW_Events.Toggled -= SW_Events_Toggled;

                if (b_update)
                {
                    L_RPrice.Text = l_rprice;
                    L_EPrice.Text = l_eprice;

                    // For the 상시 case the promotion text lines are blanked and the sale-price
                    // label shows the 상시가 value instead of 판매가.
                    if (b_sangsi)
                    {
                        SW_Events.IsToggled = false;
                        L_Events.Text = "상시";
                        L_Events.TextColor = Color.FromHex("#0000FF");
                        L_EPrice.TextColor = Color.FromHex("#0000FF");

                        L_Str1.Text = "";
                        L_Str2.Text = "";

                        L_EPrice.Text = l_rprice;
                    }
                    else
                    {
                        SW_Events.IsToggled = true;
                        L_Events.Text = "행사";
                        L_Events.TextColor = Color.FromHex("#FF0000");
                        L_EPrice.TextColor = Color.FromHex("#FF0000");

                        L_EPrice.Text = l_eprice;
                    }

                    // 할인율 계산
                    string s1 = L_EPrice.Text;
                    string s2 = L_Price.Text;

                    // Commas from the "#,##0" formatting are stripped so double.Parse can read the
                    // numbers.
                    s1 = s1.Replace(",", "");
                    s2 = s2.Replace(",", "");

                    // 판매 가격이 없을 수 있기에 소비자가로 변경
                    if (string.IsNullOrEmpty(s1))
                    {
                        // Falling back to the consumer price makes the ratio 1 and the result "0%
                        // ".
                        s1 = s2;
                    }

                    // Example: sale "8,000" and consumer "10,000" give 8000/10000 = 0.8, 100 - 80
                    // = 20, shown as "20% ".
                    L_PriceAPercent.Text = Math.Round(((100 -(double.Parse(s1) / double.Parse(s2)) * 100)), 0).ToString() + "% ";

                    // 이미지 받아오기
                    await Common_Datas.SetImageSource(I_Img, Common_Datas.ShapeURL + item_dr["형태"].ToString() + ".jpg");
                }

                // Reattached only on the rows path, so from here on user toggles reach
                // SW_Events_Toggled.
                SW_Events.IsEnabled = true;
                SW_Events.Toggled += SW_Events_Toggled;
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("정보를 찾을 수 없습니다. \r\n품목정보를 확인하세요.");
            }

            activityIndicator.IsRunning = false;
        }
        #endregion

        #region 요청 리스트 건 수
        /// <summary>
        /// async void, so callers continue without waiting; counts b_ptag rows for the selected
        /// warehouse with gb = 2 and writes the count into the button text.
        /// </summary>
        public async void Set_ButStrListSu()
        {
            string sql_info = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = "SELECT COUNT(idx) as cnt FROM b_ptag WHERE warehouse = '"
                + Sql_Text(Common_Datas.Selected_WH) + "' AND gb = 2 ORDER BY wdate DESC";

            DataTableReader dr = await Common_Datas.ExeSQL(sql_info, sql, (int)Define.DBCon.DefaultCon);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // COUNT returns one row, so this runs once.
                    l_listsu = dr["cnt"].ToString();

                    // 요청 리스트 인원수 Update
                    B_ShowList.Text = "요청 리스트 확인 ( " + l_listsu + " 건 )";
                }
            }

            // 토스트 메시지에 건수 표시 추가
            DependencyService.Get<IMessage>().ShortAlert("요청 리스트 " + l_listsu + "건 입니다.");
        }
        #endregion

        #region Get_ListData
        /// <summary>
        /// Same query and mapping as the list branch of B_ShowList_Clicked, but static and
        /// fire-and-forget.
        /// </summary>
        public static async void Get_PriceListData()
        {
            string get_info = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string get_sql = "CALL `Torrizo_Cal2`('PTagListM', '"
                    + Sql_Text(Common_Datas.Selected_WH) + "', '', '', '', '', '', '', '', '') ";

            DataTableReader dr = await Common_Datas.ExeSQL(get_info, get_sql, (int)Define.DBCon.DefaultCon);

            // Cleared before the row check, so an empty result leaves DataList empty rather than
            // stale.
            DataList.Clear();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Each row becomes one entry tagged "가격표"; the last three constructor
                    // arguments are always empty.
                    DataList.Add(new Model_StockSearchBM("가격표",
                        dr["prodname"].ToString(), // 품명
                        dr["saleprice"].ToString(), // 판매가
                        dr["disrate"].ToString(), // 할인율
                        dr["barcode"].ToString(), // 바코드
                        dr["idx"].ToString(), // 인덱스 (PK)
                        dr["color_gb"].ToString(), // 상자타입배경색
                        ""
                        , ""
                        , ""
                        ));
                }
            }
        }
        #endregion

        #region 추가 버튼 클릭 시
        /// <summary>
        /// Shared handler: the switch on the sender's StyleId picks add, add-then-scan, scan or
        /// check behavior.
        /// </summary>
        private async void B_Add_Clicked(object sender, EventArgs e)
        {
            string sql_info = "[" + ((Button)sender).Text + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = string.Empty;

            int result = 0;

            // B_Add is disabled whichever button raised the event, and re-enabled on every exit
            // path.
            B_Add.IsEnabled = false;

            switch (((Button)sender).StyleId)
            {
                // 조회 후 스캔
                case "B_Add_Scan":
                case "B_Add":
                    {
                        // Nothing is sent when the search entry is null or empty; focus returns to
                        // it instead.
                        if (E_Search.Text == null || E_Search.Text.Equals(string.Empty))
                        {
                            DependencyService.Get<IMessage>().ShortAlert("요청할 바코드를 입력해주세요.");
                            E_Search.Focus();
                        }
                        else
                        {
                            // 쿼리 실행
                            // 실행여부 확인
                            sql = "CALL `Torrizo_Cal2`('PTagListMAdd', '"
                                + Sql_Text(Common_Datas.Selected_WH) + "', '" // warehouse
                                + Sql_Text(Common_Datas.Uid) + "', '" // 요청자
                                + Sql_Text(L_Str1.Text) + "', '" // str1
                                + Sql_Text(L_Str2.Text) + "', '" // str2
                                + Sql_Text(L_EPrice.Text.Replace(",", "")) + "', '" // r_price 행사가
                                + Sql_Text(L_Barcode.Text) + "', '', '', '2') ";
                            // The request carries warehouse, user id, both text lines, the
                            // displayed price with commas removed ("12,900" becomes "12900") and
                            // the barcode; the last argument '2' is the same gb value the count
                            // query filters on. Only -1 is treated as failure; any other result
                            // takes the success path.
                            result = await Common_Datas.ExeNonQuery(sql_info, sql, (int)Define.DBCon.DefaultCon);

                            if (result.Equals(-1))
                            {
                                DependencyService.Get<IMessage>().ShortAlert("추가 완료실패 했습니다.");
                                B_Add.IsEnabled = true;
                                return;
                            }
                            else
                            {
                                // Clears the form so the added item is not shown again.
                                Init_text_vals();

                                // 스캔
                                if (((Button)sender).StyleId.Equals("B_Add_Scan"))
                                {
                                    // 검색창과 스탭스나 스탭에서 쓰는 코드 초기화
                                    E_Search.Text = string.Empty;
                                    // Cleared so that OnAppearing does not reload the old barcode
                                    // when the user comes back without scanning.
                                    Common_Datas.Selected_Barcode = string.Empty;

                                    await Navigation.PushAsync(new ScanPage());
                                }
                            }

                            // 리스트 건수 업데이트
                            Set_ButStrListSu();
                        }
                        // Set_ButStrListSu above runs on both success paths, including after
                        // PushAsync returns once ScanPage is shown.
                        break;
                    }
                // 스캔 버튼
                case "B_Scan":
                    {
                        // Same steps as B_Scan_Clicked: clear the entry and shared barcode, then
                        // open ScanPage.
                        E_Search.Text = string.Empty;
                        Common_Datas.Selected_Barcode = string.Empty;

                        await Navigation.PushAsync(new ScanPage());
                        break;
                    }
                case "B_Check":
                    {
                        // Same flow as B_Check_Clicked: after the popup, a non-empty
                        // Common_Datas.Selected_Barcode is validated, loaded or rejected.
                        Common_Datas.Selected_Price = string.Empty;
                        // 바코드 가져오기
                        await Navigation.ShowPopupAsync(new Pop_GetBarcode(E_Search.Text));

                        if (!(string.IsNullOrEmpty(Common_Datas.Selected_Barcode)))
                        {
                            E_Search.Text = Common_Datas.Selected_Barcode;
                            bool check_barcode = await Check_Barcode();
                            if (check_barcode)
                            {
                                await Get_Data();
                            }
                            else
                            {
                                DependencyService.Get<IMessage>().ShortAlert("올바른 바코드가 아닙니다.");
                                Init_text_vals();
                            }
                        }

                        // 리스트 건수 업데이트
                        Set_ButStrListSu();
                        break;
                    }
            }

            // The failure branch returns early, so it re-enables B_Add itself before returning.
            B_Add.IsEnabled = true;
        }
        #endregion

        #region Init_text_vals
        /// <summary>
        /// Clears the visible fields and resets the switch to 상시; the cached l_* fields and
        /// b_sangsi keep their last values.
        /// </summary>
        public void Init_text_vals()
        {
            L_Price.Text = string.Empty;

            E_Search.Text = string.Empty;
            L_Barcode.Text = string.Empty;
            L_Wh_q.Text = string.Empty;
            L_Koreaname.Text = string.Empty;
            L_RPrice.Text = string.Empty;
            L_PriceAPercent.Text = string.Empty;
            I_Img.Source = null;

            SW_Events.IsEnabled = true;
            // Left detached after the reset; it is attached again only by a Get_Data call that
            // returns rows.
            SW_Events.Toggled -= SW_Events_Toggled;

            SW_Events.IsToggled = false;
            L_Events.Text = "상시";
            L_Events.TextColor = Color.FromHex("#0000FF");

            L_Str1.Text = "";
            L_Str2.Text = "";

            L_EPrice.Text = "";
        }
        #endregion

        #region SW_Events_Toggled
        // 행사 , 상시 스위치
        private async void SW_Events_Toggled(object sender, ToggledEventArgs e)
        {
            // Detached at once so that the IsToggled changes below, and any inside Get_Data, do
            // not call this handler again.
            SW_Events.Toggled -= SW_Events_Toggled;

            // With no barcode entered the switch change is accepted as is and the handler is
            // reattached.
            if (E_Search.Text == null || E_Search.Text.Equals(string.Empty))
            {
                SW_Events.Toggled += SW_Events_Toggled;

                return;
            }
            // Get_Data(false) refreshes the cached prices and b_sangsi without touching the
            // switch; it reattaches the handler on success, so it is detached again straight
            // after.
            await Get_Data(false); // 기존 정보 불러오기 안에서 if문임. 지금 if문 걸면 Check 펑션 실패임
            SW_Events.Toggled -= SW_Events_Toggled;

            // e.Value true means the user turned the switch on to ask for the 행사 price.
            if (e.Value)
            {
                // A product with no promotion cannot switch on, so the switch is put back off and
                // a toast explains why.
                if (b_sangsi)
                {
                    // 상시일 경우
                    SW_Events.IsToggled = false;
                    SW_Events.Toggled += SW_Events_Toggled;

                    DependencyService.Get<IMessage>().ShortAlert("행사 이력이 없습니다. 영업팀에 문의하세요.");
                    return;
                }
                else
                {
                    L_Events.Text = "행사";
                    L_Events.TextColor = Color.FromHex("#FF0000");
                    L_EPrice.TextColor = Color.FromHex("#FF0000");

                    L_Str1.Text = l_str1;
                    L_Str2.Text = l_str2;
                    L_EPrice.Text = l_eprice;
                }
            }
            else
            {
                // Switching off always succeeds: blank text lines and the cached 상시가 price.
                L_Events.Text = "상시";
                L_Events.TextColor = Color.FromHex("#0000FF");
                L_EPrice.TextColor = Color.FromHex("#0000FF");

                L_Str1.Text = "";
                L_Str2.Text = "";

                L_EPrice.Text = l_rprice;
            }

            // 할인율 계산
            string s1 = L_EPrice.Text;
            string s2 = L_Price.Text;

            s1 = s1.Replace(",", "");
            s2 = s2.Replace(",", "");

            // 판매 가격이 없을 수 있기에 소비자가로 변경
            if (string.IsNullOrEmpty(s1))
            {
                s1 = s2;
            }

            // Same discount formula as Get_Data, using whichever price is now shown.
            L_PriceAPercent.Text = Math.Round(((100 - (double.Parse(s1) / double.Parse(s2)) * 100)), 0).ToString() + "% ";

            // Every path that reaches here, or the early returns above, leaves the handler
            // attached exactly once.
            SW_Events.Toggled += SW_Events_Toggled;
        }
        #endregion

        #region Entry completed
        private void E_Search_Completed(object sender, EventArgs e)
        {
            // Pressing Enter in the entry runs the same lookup as the check button.
            B_Check_Clicked(sender, e);
        }
        #endregion

        #region Button_Clicked(바코드로 데이터 가져오기)
        /// <summary>
        /// Clears Common_Datas.Selected_Price, shows the barcode popup with the current entry text,
        /// and then reads Common_Datas.Selected_Barcode; a non-empty value is copied to the entry
        /// and loaded if Check_Barcode accepts it.
        /// </summary>
        private async void B_Check_Clicked(object sender, EventArgs e)
        {
            Common_Datas.Selected_Price = string.Empty;
            // 바코드 가져오기
            await Navigation.ShowPopupAsync(new Pop_GetBarcode(E_Search.Text));

            // An empty shared barcode after the popup skips the lookup; the request count is
            // refreshed either way.
            if (!(string.IsNullOrEmpty(Common_Datas.Selected_Barcode)))
            {
                E_Search.Text = Common_Datas.Selected_Barcode;
                bool check_barcode = await Check_Barcode();
                if (check_barcode)
                {
                    await Get_Data();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("올바른 바코드가 아닙니다.");
                    Init_text_vals();
                }
            }

            // 리스트 건수 업데이트
            Set_ButStrListSu();
        }
        #endregion

        #region Scan button
        /// <summary>
        /// Clears the entry and shared barcode first, so only a barcode set after this push is
        /// picked up by OnAppearing.
        /// </summary>
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            // 검색창과 스탭스나 스탭에서 쓰는 코드 초기화
            E_Search.Text = string.Empty;
            Common_Datas.Selected_Barcode = string.Empty;

            await Navigation.PushAsync(new ScanPage());
        }
        #endregion

        #region 바코드 검증
        /// <summary>
        /// True when c_product holds at least one row with this barcode and gb = 'Yes'; the rows
        /// themselves are never read.
        /// </summary>
        public async Task<bool> Check_Barcode()
        {
            bool result = false;

            string sql_info = "[" + Common_Datas.Selected_Barcode + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = "SELECT barcode FROM c_product WHERE gb = 'Yes' AND barcode = '"
                + Sql_Text(Common_Datas.Selected_Barcode) + "' ";

            DataTableReader dr = await Common_Datas.ExeSQL(sql_info, sql, (int)Define.DBCon.DefaultCon);
            if (dr.HasRows)
            {
                result = true;
            }

            return result;
        }
        #endregion


        #region Tapped_Img
        async void Tapped_Img(object sender, EventArgs e)
        {
            // Without an image source a toast is shown and no popup opens.
            if (I_Img.Source == null || I_Img.Source.ToString().Equals(string.Empty))
            {
                DependencyService.Get<IMessage>().ShortAlert("이미지가 없습니다.");
                return;
            }

            // Passes the source's string form to the photo popup.
            await Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Img.Source.ToString()));

            // 리스트 건수 업데이트
            Set_ButStrListSu();
        }
        #endregion

        #region SearchResults _ 선택 후 데이터 SET
        /// <summary>
        /// B_ShowList is disabled while the list loads and the popup is open, and re-enabled at the
        /// end whichever branch ran.
        /// </summary>
        async void B_ShowList_Clicked(object sender, EventArgs e)
        {
            B_ShowList.IsEnabled = false;

            // Relies on the count from Set_ButStrListSu, so the list is not queried until a count
            // above zero has been read.
            if (string.IsNullOrEmpty(l_listsu) || l_listsu.Equals("0"))
            {
                DependencyService.Get<IMessage>().ShortAlert("리스트가 없습니다.");
            }
            else
            {
                string select_info = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                string select_sql = "CALL `Torrizo_Cal2`('PTagListM', '"
                        + Sql_Text(Common_Datas.Selected_WH) + "', '', '', '', '', '', '', '', '') ";

                DataTableReader select_dr = await Common_Datas.ExeSQL(select_info, select_sql, (int)Define.DBCon.DefaultCon);

                // DataList is refilled here, before Pop_ShowTagList opens, with the same query and
                // mapping as Get_PriceListData.
                DataList.Clear();
                if (select_dr.HasRows)
                {
                    while (select_dr.Read())
                    {
                        DataList.Add(new Model_StockSearchBM("가격표",
                            select_dr["prodname"].ToString(), // 품명
                            select_dr["saleprice"].ToString(), // 판매가
                            select_dr["disrate"].ToString(), // 할인율
                            select_dr["barcode"].ToString(), // 바코드
                            select_dr["idx"].ToString(), // 인덱스 (PK)
                            select_dr["color_gb"].ToString(), // 상자타입배경색
                            ""
                            , ""
                            , ""
                            ));
                    }
                }

                // 스캔 부분 방식 바꿔서 초기화
                Common_Datas.Selected_Price = string.Empty;
                // The current count text is passed to the popup.
                await Navigation.ShowPopupAsync(new Pop_ShowTagList(l_listsu));

                // A barcode found in Common_Datas.Selected_Barcode after the popup closes is
                // loaded like a manual check; otherwise only the count is refreshed.
                if (!(string.IsNullOrEmpty(Common_Datas.Selected_Barcode)))
                {
                    E_Search.Text = Common_Datas.Selected_Barcode;
                    bool check_barcode = await Check_Barcode();
                    if (check_barcode)
                    {
                        await Get_Data();
                    }
                    else
                    {
                        DependencyService.Get<IMessage>().ShortAlert("올바른 바코드가 아닙니다.");
                        Init_text_vals();
                    }
                }
                else
                {
                    // 리스트 건수 업데이트
                    Set_ButStrListSu();
                }
            }
            B_ShowList.IsEnabled = true;
        }
        #endregion

        #region OnDisappearing
        /// <summary>
        /// Adds nothing beyond the base behavior.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        #endregion

        #region OnAppearing
        /// <summary>
        /// Runs each time the page is shown, including when returning from ScanPage or another
        /// page.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // 바코드 검색 이동 시 데이터 가져오기 용도 판매중인 품목일때만
            if (!string.IsNullOrEmpty(Common_Datas.Selected_Barcode))
            {
                // A non-empty shared barcode is shown and looked up, and is loaded only if
                // Check_Barcode accepts it.
                E_Search.Text = Common_Datas.Selected_Barcode;

                bool check_barcode = await Check_Barcode();
                if (check_barcode)
                {
                    await Get_Data();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("올바른 바코드가 아닙니다.");
                    Init_text_vals();
                }
            }
            else
            {
                // With no barcode the form is reset and the request count reloaded; the lookup
                // branch does not refresh the count.
                Init_text_vals();
                Set_ButStrListSu();
            }
        }
        #endregion
    }
}
