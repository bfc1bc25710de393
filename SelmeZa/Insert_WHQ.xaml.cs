/*
 * Adds a counted quantity of one product to a warehouse's stock count. Products are searched by
 * typed text or a scanned barcode, limited to the chosen brand's categories in the selected
 * warehouse unless the brand is "전체". Picking a row clears the quantity fields. Leaving a quantity
 * field shows boxes × units per box + loose units in L_Checkq. Saving checks the fields, inserts
 * the total into b_warehouse_q, writes a log line and resets the page, optionally going straight
 * to another scan. Scanning and searching share Common_Datas.Selected_Barcode: B_Scan_Clicked
 * clears it before pushing ScanPage, and OnAppearing searches for any barcode found there on
 * return.
 */
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Insert_WHQ : ContentPage
    {
        /// <summary>
        /// Used by the search filter, the saved row and the log message; "전체" means every active
        /// product rather than the warehouse's category list.
        /// </summary>
        public string Brand = string.Empty;
        public string Maincategory = string.Empty;

        /// <summary>
        /// Refilled by each search, and the list view's selected item is cast back to
        /// Model_StockSearchBM when saving.
        /// </summary>
        public List<Model_StockSearchBM> SearchList = new List<Model_StockSearchBM>();

        public Insert_WHQ(string p_brand, string p_maincategory)
        {
            InitializeComponent();

            Brand = p_brand;
            Maincategory = p_maincategory;

            // The key "ButColor3" must exist in the application resources for this cast to give a
            // colour.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];

            L_Brand.Text = Brand;
            L_Maincategory.Text = Maincategory;
        }

        /// <summary>
        /// 검색 어떤 이벤트든 검색합니다.
        /// </summary>
        private void Search_Clicked(object sender, EventArgs e)
        {
            // The search button and the search entry's Completed event run the same search.
            Get_Search_Product();
        }

        private void E_Search_Completed(object sender, EventArgs e)
        {
            Get_Search_Product();
        }

        /// <summary>
        /// SQL 문자열 값 이스케이프
        /// </summary>
        private static string EscapeSql(string value)
        {
            // A null value stays null, and string concatenation then adds nothing, so a null
            // search text gives LIKE '%%' and matches every row.
            if (value == null)
            {
                return null;
            }

            // Backslashes are doubled, then single quotes, e.g. O'Neil\ becomes O''Neil\\; % and _
            // keep their LIKE meaning.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// 품목 검색
        /// </summary>
        public async void Get_Search_Product()
        {
            // Search text and method name label this query in ExeSQL's log.
            string log = "[" + E_Search.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sqlstr = string.Empty;

            // With "전체", every c_product row with gb 'YES' is searched. Otherwise only products
            // whose maincategory is listed in b_maincategorylist for this warehouse and brand with
            // end_gb 0 are searched.
            if (Brand.Equals("전체"))
            {
                // The text is matched against all six fields joined with no separator, so prodcode
                // "A1" and prodname "Bolt" give "A1Bolt", and "1Bo" matches across the boundary.
                sqlstr = "SELECT prodcode, prodname, barcode, shape, maincategory " +
                    "FROM c_product " +
                    "WHERE gb = 'YES' " +
                    "AND CONCAT(IFNULL(prodcode, ''), IFNULL(prodname, ''), IFNULL(barcode, ''), IFNULL(shape, ''), IFNULL(speccode, ''), IFNULL(koreaname, '')) LIKE '%" + EscapeSql(E_Search.Text) + "%' " +
                    "ORDER BY maincategory, prodcode";
            }
            else
            {
                //대분류, 상품코드 순으로 정렬
                sqlstr = "SELECT prodcode, prodname, barcode, shape, maincategory " +
                    "FROM(" +
                    "SELECT b.prodcode, b.prodname, b.barcode, b.shape, b.maincategory, b.gb, " +
                    "CONCAT(IFNULL(b.prodcode, ''), IFNULL(b.prodname, ''), IFNULL(b.barcode, ''), IFNULL(b.shape, ''), IFNULL(b.speccode, ''), IFNULL(b.koreaname, '')) AS searchstr " +
                    "FROM (SELECT * FROM b_maincategorylist WHERE warehouse = '" + EscapeSql(Common_Datas.Selected_WH) + "' AND brand = '" + EscapeSql(Brand) + "' AND end_gb = 0 GROUP BY maincategory) a " +
                    "LEFT JOIN c_product b ON a.maincategory = b.maincategory)aa " +
                    "WHERE searchstr LIKE '%" + EscapeSql(E_Search.Text) + "%' AND gb = 'YES' " +
                    "ORDER BY maincategory, prodcode";
            }

            // The connection choice is passed as an int cast of Define.DBCon.DefaultCon.
            DataTableReader dr = await Common_Datas.ExeSQL(log, sqlstr, (int)Define.DBCon.DefaultCon);

            //초기화
            SearchList.Clear();
            // Setting ItemsSource to null and later to the same list instance makes the view read
            // the refilled list again.
            LV_SearchList.ItemsSource = null;

            if (dr.HasRows == true)
            {
                while (dr.Read())
                {
                    // B_Complete_Clicked later saves the selected row's Str3 as prodcode.
                    SearchList.Add(new Model_StockSearchBM("실사재고추가", dr["barcode"].ToString(), dr["prodname"].ToString(), dr["prodcode"].ToString(), dr["shape"].ToString(), dr["maincategory"].ToString(), "", "", "", ""));
                }

                LV_SearchList.ItemsSource = SearchList;

                // A single match is selected at once, so a scanned barcode with one product needs
                // no tap; focus goes to the loose-units entry.
                if (SearchList.Count == 1)
                {
                    LV_SearchList.SelectedItem = SearchList[0];
                    E_Bulk.Focus();
                }
            }
            else
            {
                // The list was already emptied above, so an empty result leaves nothing
                // selectable.
                DependencyService.Get<IMessage>().ShortAlert("선택한 대분류에 없는 품목입니다.");
            }
        }

        private void LV_SearchList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Selection becomes null when saving resets the page; the fields are then left as they
            // are.
            if (LV_SearchList.SelectedItem != null)
            {
                // A quantity typed for an earlier product is cleared so it is not saved for the
                // new one.
                E_Box.Text = string.Empty;
                E_BoxBulk.Text = string.Empty;
                E_Bulk.Text = string.Empty;
                L_Checkq.Text = string.Empty;
            }
        }

        /// <summary>
        /// 유효성 검사
        /// </summary>
        public bool ValidityCheck()
        {
            bool returnValue = false;

            if (LV_SearchList.SelectedItem == null)
            {
                DependencyService.Get<IMessage>().ShortAlert("품목을 선택해주세요.");
            }
            else if (string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) && string.IsNullOrEmpty(E_Bulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (!string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text))
            {

                DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요.");
                E_BoxBulk.Focus();
            }
            else if (string.IsNullOrEmpty(E_Box.Text) && !string.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (int.Parse(L_Checkq.Text) < 0)
            {
                // A negative total can reach here because int.TryParse accepts a sign, e.g. -2
                // loose units gives -2.
                DependencyService.Get<IMessage>().ShortAlert("마이너스 수량입니다. (수량 0 이하 입력불가)");
            }
            else if (L_Checkq.Text.Equals("0"))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량이 0입니다. (수량 0 입력불가)");
            }
            else
            {
                returnValue = true;
            }

            return returnValue;
        }

        /// <summary>
        /// Each Completed moves focus one field on, box count → units per box → loose units → save
        /// button, and each move raises Unfocused, which recomputes the total.
        /// </summary>
        private void E_Box_Completed(object sender, EventArgs e)
        {
            E_BoxBulk.Focus();
        }

        private void E_BoxBulk_Completed(object sender, EventArgs e)
        {
            E_Bulk.Focus();
        }

        private void E_Bulk_Completed(object sender, EventArgs e)
        {
            B_Complete.Focus();
        }

        /// <summary>
        /// 엔트리 포커스가 나갔을때 자동 계싼되는 이벤트
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            bool isParsingSuccessful;
            // When the entry just left is rejected, all three inputs stay 0 and the total shows 0,
            // even if the other fields hold numbers.
            bool IsNeedCheck = true;

            int input_Box = 0;
            int input_BoxBulk = 0;
            int input_Bulk = 0;
            int input_total = 0;   //총합(박스*박수입수량 + 낱개)

            if (!string.IsNullOrEmpty(((Entry)sender).Text))
            {
                isParsingSuccessful = int.TryParse(((Entry)sender).Text, out int inputval);

                if (isParsingSuccessful == false)
                {
                    DependencyService.Get<IMessage>().ShortAlert(((Entry)sender).Text + " 은 숫자가 아닙니다. 올바른 숫자를 입력해주세요.");
                    ((Entry)sender).Text = string.Empty;
                    ((Entry)sender).Focus();
                    IsNeedCheck = false;
                }
            }


            // Only the entry that raised the event is parsed with TryParse; the other two fields
            // are read with int.Parse.
            if (IsNeedCheck == true)
            {
                if (!string.IsNullOrEmpty(E_Box.Text))
                {
                    input_Box = int.Parse(E_Box.Text);
                }

                if (!string.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    input_BoxBulk = int.Parse(E_BoxBulk.Text);
                }

                if (!string.IsNullOrEmpty(E_Bulk.Text))
                {
                    input_Bulk = int.Parse(E_Bulk.Text);
                }
            }

            // E.g. 3 boxes of 12 plus 5 loose gives 41; an empty field counts as 0.
            input_total = (input_Box * input_BoxBulk) + input_Bulk;
            L_Checkq.Text = input_total.ToString();
        }

        private async void B_Complete_Clicked(object sender, EventArgs e)
        {
            // The button's text labels the log entry, so the save and the save-and-scan buttons
            // log apart.
            string log = "[" + ((Button)sender).Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sqlstr = string.Empty;

            // The entry that still has focus has raised no Unfocused yet, so the total is worked out again here.
            Entry_Unfocused(E_Box.IsFocused ? E_Box : E_BoxBulk.IsFocused ? E_BoxBulk : E_Bulk, null);

            //유효성 검사
            if (ValidityCheck())
            {
                //수량으로 쿼리 생성
                sqlstr = "INSERT INTO b_warehouse_q (warehouse, brand, prodcode, quantity, worker, end_gb) VALUES('" +
                EscapeSql(Common_Datas.Selected_WH) + "', '" + EscapeSql(Brand) + "', '" + EscapeSql(((Model_StockSearchBM)LV_SearchList.SelectedItem).Str3) + "', " +
                L_Checkq.Text + ", '" + EscapeSql(Common_Datas.Uid) + "', 0)";

                DataTableReader dr = await Common_Datas.ExeSQL(log, sqlstr, (int)Define.DBCon.DefaultCon);

                // Insert_Log is not awaited, so the page resets while the log write may still be
                // running.
                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "생성 / " + Brand + " / " + ((Model_StockSearchBM)LV_SearchList.SelectedItem).Str3 + " / " + L_Checkq.Text, Common_Datas.Uid, Common_Datas.Udept);

                //선택한 상품 리스트 뷰 초기화
                LV_SearchList.SelectedItem = null;
                // Selection is cleared before the list, so ItemSelected sees null and the fields
                // are cleared explicitly below.
                LV_SearchList.ItemsSource = null;

                //검색창 초기화
                E_Search.Text = string.Empty;

                //텍스트 초기화
                E_Box.Text = string.Empty;
                E_BoxBulk.Text = string.Empty;
                E_Bulk.Text = string.Empty;
                L_Checkq.Text = string.Empty;

                // The XAML StyleId "BS_Scan" marks the save-and-scan button, which opens the
                // scanner instead of showing the done message.
                if(((Button)sender).StyleId == "BS_Scan")
                {
                    B_Scan_Clicked(sender, e);
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("완료했습니다.");
                }
		    }
        }

        protected override bool OnBackButtonPressed()
        {
            // The pop is not awaited, and returning true stops the default back handling.
            Navigation.PopAsync();

            return true;
        }

        /// <summary>
        /// 바코드 스캔
        /// </summary>
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            E_Search.Text = string.Empty;
            // With the shared barcode cleared, OnAppearing searches on return only if a new
            // barcode has been stored in the meantime.
            Common_Datas.Selected_Barcode = string.Empty;

            await Navigation.PushAsync(new ScanPage());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A barcode left by the scanner is copied into the search box and searched, as if
            // typed.
            if (!string.IsNullOrEmpty(Common_Datas.Selected_Barcode))
            {
                E_Search.Text = Common_Datas.Selected_Barcode;

                Get_Search_Product();
            }
        }
    }
}
