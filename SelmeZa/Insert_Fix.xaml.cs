/*
 * Lets the user find a product and record a confirmed count for it in b_fix_q for the selected
 * warehouse. A search, typed or filled in from a scan when the page reappears, loads matching
 * c_product rows into LV_SearchList. The entries for boxes, units per box and loose units feed a
 * running total in L_Checkq. The complete button re-totals, validates, then updates the open
 * b_fix_q row for that product or inserts a new one. The brand passed in, or the value 전체 for
 * every brand, limits both the search and the b_fix_q lookup.
 */
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Insert_Fix : ContentPage
    {
        /// <summary>
        /// Set once by the constructor; the value 전체 drops the brand filter in both the search and
        /// the b_fix_q queries.
        /// </summary>
        public string Brand = string.Empty;
        /// <summary>
        /// Only shown in L_Maincategory here; the search filters by brand and warehouse, not by
        /// this value.
        /// </summary>
        public string Maincategory = string.Empty;

        /// <summary>
        /// One list reused for every search; it is cleared and refilled, never replaced.
        /// </summary>
        public List<Model_StockSearchBM> SearchList = new List<Model_StockSearchBM>();

        public Insert_Fix(string p_brand, string p_maincategory)
        {
            InitializeComponent();

            Brand = p_brand;
            Maincategory = p_maincategory;

            // Page elements that use the DynamicColor resource take the application's ButColor3
            // colour.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];

            L_Brand.Text = Brand;
            L_Maincategory.Text = Maincategory;
        }

        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            // Clears the old search text and Selected_Barcode, so OnAppearing searches only when
            // the scan page leaves a new barcode.
            E_Search.Text = string.Empty;

            Common_Datas.Selected_Barcode = string.Empty;
            await Navigation.PushAsync(new SelmeZa.CommonPage.ScanPage());
        }

        private void Search_Clicked(object sender, EventArgs e)
        {
            Get_Search_Product();
        }
       
        #region Method
        /// <summary>
        /// Doubles each backslash and each single quote so the value can sit inside a quoted SQL
        /// string; null comes back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        public async void Get_Search_Product()
        {
            // Puts the search text and the method's full name in front of the query for
            // Common_Datas.ExeSQL's log.
            string LogInfo = "[" + E_Search.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string SQL = string.Empty;

            if (Brand.Equals("전체"))
            {
                // Matches the text anywhere in six columns joined together, with NULLs read as
                // empty; empty search text matches every row where gb is YES.
                SQL =
                "SELECT prodcode, prodname, barcode, shape, maincategory " +
                "FROM c_product " +
                "WHERE CONCAT(IFNULL(prodcode, ''), IFNULL(prodname, ''), IFNULL(barcode, ''), IFNULL(shape, ''), IFNULL(speccode, ''), IFNULL(koreaname, '')) " +
                "LIKE '%" + EscapeSql(E_Search.Text) + "%' " +
                "AND gb = 'YES' " +
                "ORDER BY maincategory, prodcode";
            }
            else
            {
                // Keeps only products whose maincategory appears in b_maincategorylist for this
                // brand and the selected warehouse with end_gb 0; GROUP BY keeps one row per
                // maincategory so the join does not repeat products.
                SQL =
                "SELECT prodcode, prodname, barcode, shape, maincategory FROM" +
                "(" +
                "SELECT b.prodcode, b.prodname, b.barcode, b.shape, b.maincategory, b.gb, " +
                "CONCAT(IFNULL(b.prodcode, ''), IFNULL(b.prodname, ''), IFNULL(b.barcode, ''), IFNULL(b.shape, ''), IFNULL(b.speccode, ''), IFNULL(b.koreaname, '')) AS searchstr " +
                "FROM " +
                "(" +
                "SELECT * FROM b_maincategorylist " +
                "WHERE brand = '" + EscapeSql(Brand) + "' AND end_gb = 0 AND warehouse = '" + EscapeSql(Common_Datas.Selected_WH) + "' GROUP BY maincategory" +
                ") a " +
                "LEFT JOIN c_product b ON a.maincategory = b.maincategory)aa " +
                "WHERE searchstr LIKE '%" + EscapeSql(E_Search.Text) + "%' " +
                "AND gb = 'YES' " +
                "ORDER BY maincategory, prodcode";
            }

            DataTableReader DTR = await Common_Datas.ExeSQL(LogInfo, SQL, (int)Define.DBCon.DefaultCon);

            SearchList.Clear();

            // The ListView is unhooked before SearchList is refilled; a plain List raises no
            // change events, so setting ItemsSource again is what shows the new rows.
            LV_SearchList.ItemsSource = null;

            if (DTR.HasRows)
            {
                while (DTR.Read())
                {
                    SearchList.Add(new Model_StockSearchBM("확정입력", DTR["barcode"].ToString(), DTR["prodname"].ToString(),
                         DTR["prodcode"].ToString(), DTR["shape"].ToString(), DTR["maincategory"].ToString(),
                         string.Empty, string.Empty, string.Empty, string.Empty));
                }

                LV_SearchList.ItemsSource = SearchList;

                // With a single match the product is selected for the user, and focus jumps to the
                // loose-unit entry.
                if (SearchList.Count == 1)
                {
                    LV_SearchList.SelectedItem = SearchList[0];

                    E_Bulk.Focus();
                }
            }
            else
            {
                // The same alert appears whenever nothing matches, whether the text is missing or
                // the product lies outside the allowed categories.
                DependencyService.Get<IMessage>().ShortAlert("선택한 대분류에 없는 품목입니다.");
            }
        }

        /// <summary>
        /// Checks in a fixed order and stops at the first failure: a product must be selected, at
        /// least one quantity entered, and boxes and units per box given together or not at all.
        /// Then the total in L_Checkq must be above zero. L_Checkq must already hold the total,
        /// which is why B_Complete_Clicked re-totals first.
        /// </summary>
        public bool ValidityCheck()
        {
            bool IsPass = false;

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
                DependencyService.Get<IMessage>().ShortAlert("마이너스 수량입니다. (수량 0 이하 입력불가)");
            }
            else if (L_Checkq.Text.Equals("0"))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량이 0입니다. (수량 0 입력불가)");
            }
            else
            {
                IsPass = true;
            }

            return IsPass;
        }
        #endregion

        #region Event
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
        /// Shared Unfocused handler for the three quantity entries, and also called directly with a
        /// null event. Example: 3 boxes, 12 per box and 5 loose units give 3 * 12 + 5 = 41 in
        /// L_Checkq.
        /// </summary>
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            bool IsPass = true;

            int BoxCount = 0;
            int BoxBulkCount = 0;
            int BulkCount = 0;
            int totalq = 0;

            // Only the entry that lost focus is checked; a non-number is cleared and refocused.
            if (!string.IsNullOrEmpty(((Entry)sender).Text))
            {
                bool isnum = int.TryParse(((Entry)sender).Text, out int ii);

                if (!isnum)
                {
                    DependencyService.Get<IMessage>().ShortAlert(((Entry)sender).Text + " 은 숫자가 아닙니다. 올바른 숫자를 입력해주세요.");

                    ((Entry)sender).Text = string.Empty;
                    ((Entry)sender).Focus();

                    IsPass = false;
                }
            }

            // When the check fails, every count stays 0, so L_Checkq shows 0 and ValidityCheck
            // refuses it.
            if (IsPass)
            {
                if (!string.IsNullOrEmpty(E_Box.Text))
                {
                    BoxCount = int.Parse(E_Box.Text);
                }

                if (!string.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    BoxBulkCount = int.Parse(E_BoxBulk.Text);
                }

                if (!string.IsNullOrEmpty(E_Bulk.Text))
                {
                    BulkCount = int.Parse(E_Bulk.Text);
                }
            }

            totalq = (BoxCount * BoxBulkCount) + BulkCount;

            L_Checkq.Text = totalq.ToString();
        }

        async private void B_Complete_Clicked(object sender, EventArgs e)
        {
            // The 1, 2 and 3 after the button text tell the lookup, update and insert queries
            // apart in the log.
            string LogInfo = "[" + ((Button)sender).Text + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string worker = string.Empty;
            // The button text decides the flow after an insert: 추가 keeps the page open for the
            // next entry, and any other text closes it.
            string b_name = ((Button)sender).Text;
            string brandsql = string.Empty;
            string SQL = string.Empty;

            bool IsInsert = false;

            // The entry that still has focus has raised no Unfocused yet, so the total is worked out again here.
            Entry_Unfocused(E_Box.IsFocused ? E_Box : E_BoxBulk.IsFocused ? E_BoxBulk : E_Bulk, null);

            // 유효값 체크
            if (ValidityCheck())
            {
                // With 전체 the brand condition is left out, so the lookup and update match rows of
                // any brand.
                if (!Brand.Equals("전체"))
                {
                    brandsql = " brand = '" + EscapeSql(Brand) + "' AND ";
                }

                SQL =
                    "SELECT * FROM b_fix_q WHERE end_gb = 0 AND " + brandsql + " prodcode = '" + EscapeSql(((Model_StockSearchBM)LV_SearchList.SelectedItem).Str3) + "' AND warehouse = '" + EscapeSql(Common_Datas.Selected_WH) + "'";

                DataTableReader DTR = await Common_Datas.ExeSQL(LogInfo, SQL, (int)Define.DBCon.DefaultCon);

                if (DTR.HasRows)
                {
                    while (DTR.Read())
                    {
                        // With several matching rows, only the last row's worker is kept.
                        worker = DTR["worker"].ToString();
                    }

                    // A worker of Server gets a different confirm message than a row entered by a
                    // user; both lead to the same update.
                    if (worker.Equals("Server"))
                    {
                        IsInsert = await DisplayAlert(Common_Datas.GetAppName, "전산과 실사 수량이 맞는 품목입니다.\r\n" + "확정하시겠습니까?", "확정", "취소");
                    }
                    else
                    {
                        IsInsert = await DisplayAlert(Common_Datas.GetAppName, "리스트에 있는 품목입니다.\r\n" + "확정하시겠습니까?", "확정", "취소");
                    }

                    if (IsInsert)
                    {
                        // Overwrites the quantity and worker on every open row that matches;
                        // declining the prompt leaves the page unchanged.
                        SQL =
                            "UPDATE b_fix_q " +
                            "SET quantity = " + L_Checkq.Text + ", worker = '" + EscapeSql(Common_Datas.Uid) + "' " +
                            "WHERE end_gb = 0 AND " + brandsql + " prodcode = '" + EscapeSql(((Model_StockSearchBM)LV_SearchList.SelectedItem).Str3) + "' AND warehouse = '" + EscapeSql(Common_Datas.Selected_WH) + "'";

                        LogInfo = "[" + ((Button)sender).Text + "]2 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        DTR = await Common_Datas.ExeSQL(LogInfo, SQL, (int)Define.DBCon.DefaultCon);

                        // The short alert is skipped on iOS here and after the insert.
                        if (Device.RuntimePlatform != "iOS")
                        {
                            DependencyService.Get<IMessage>().ShortAlert("수정했습니다.");
                        }

                        LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_fix_q 수정 / " + Brand + " / " + ((Model_StockSearchBM)LV_SearchList.SelectedItem).Str1 + " / " + L_Checkq.Text);

                        // Waits Common_Datas.Delay_msec before closing the page.
                        await Task.Delay(Common_Datas.Delay_msec);
                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // A new row gets 0 for server_q and wh_q, E_EU's text as reason, and end_gb 0.
                    // Brand is stored as given, including 전체.
                    SQL =
                            "INSERT INTO b_fix_q(warehouse, brand, prodcode, server_q, wh_q, reason, quantity, worker, end_gb) " +
                            "VALUES('" + EscapeSql(Common_Datas.Selected_WH) + "', '" + EscapeSql(Brand) + "', '" + EscapeSql(((Model_StockSearchBM)LV_SearchList.SelectedItem).Str3) + "', " +
                            "0, 0, '" + EscapeSql(E_EU.Text) + "', " + L_Checkq.Text + ", '" + EscapeSql(Common_Datas.Uid) + "', 0)";

                    LogInfo = "[" + ((Button)sender).Text + "]3 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                    DTR = await Common_Datas.ExeSQL(LogInfo, SQL, (int)Define.DBCon.DefaultCon);

                    LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_fix_q 생성 / " + Brand + " / " + ((Model_StockSearchBM)LV_SearchList.SelectedItem).Str1 + " / " + L_Checkq.Text);

                    if (b_name.Equals("추가"))
                    {
                        // Clears the entries and total for the next product; the search results
                        // and the selected product stay.
                        E_Box.Text = string.Empty;
                        E_BoxBulk.Text = string.Empty;
                        E_Bulk.Text = string.Empty;
                        L_Checkq.Text = string.Empty;

                        DependencyService.Get<IMessage>().ShortAlert("추가했습니다.");
                    }
                    else
                    {
                        if (Device.RuntimePlatform != "iOS")
                        {
                            DependencyService.Get<IMessage>().ShortAlert("완료했습니다.");
                        }

                        await Navigation.PopAsync();
                    }
                }
            }
        }
        #endregion

        #region override Event -- Create, Destroy
        /// <summary>
        /// Pops the page itself and returns true so the default back handling does not run as well.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync();

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Returning from ScanPage with a barcode in Common_Datas.Selected_Barcode runs a
            // search for it. The value is not cleared here, so it stays until B_Scan_Clicked
            // clears it.
            if (!string.IsNullOrEmpty(Common_Datas.Selected_Barcode))
            {
                E_Search.Text = Common_Datas.Selected_Barcode;

                Get_Search_Product();
            }
        }
        #endregion
    }
}
