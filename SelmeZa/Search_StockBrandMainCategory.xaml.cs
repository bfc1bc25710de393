/*
 * Lets the user pick a brand and then one or more of its main categories for today's work in the
 * selected warehouse, recording each choice as an open (end_gb = 0) row in b_maincategorylist.
 * Page_gb holds the mode ("brand" or the main-category mode), and Get_BM fills M_BMList and the
 * list view from the stored procedure that fits that mode and warehouse. In brand mode, B_Select
 * either resets all of today's warehouse work for the literal "전체" or switches this same page into
 * main-category mode with multiple selection. In main-category mode, LV_SearchBM.SelectedItem is
 * still read as the chosen brand, so that row must stay selected. Setting l_allq to 0 on
 * disappearing makes the next appearance reload the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_StockBrandMainCategory : ContentPage
    {
        /// <summary>
        /// Sort-direction flags for Sorting_Clicked, one per column; each starts false, so the
        /// first click on a column sorts it ascending.
        /// </summary>
        public bool b_bm;
        public bool b_bmq;
        public bool b_bmqcnt;
        public bool b_wdate;
        /// <summary>
        /// Total of the q column over the loaded rows, shown in B_Allq; 0 also tells OnAppearing to
        /// reload.
        /// </summary>
        public int l_allq;

        /// <summary>
        /// Either "brand" or "maincategory"; it also names the reader column that Get_BM uses as
        /// each row's label.
        /// </summary>
        private string Page_gb = string.Empty;
        public List<Model_GetBM> M_BMList = new List<Model_GetBM>();

        /// <summary>
        /// The parameter sets the starting mode; any value other than "brand" starts the page in
        /// main-category labelling.
        /// </summary>
        public Search_StockBrandMainCategory(string p_page_gb)
        {
            InitializeComponent();
            Page_gb = p_page_gb;
            // Copies the app-level ButColor3 into this page's DynamicColor resource so XAML bound
            // to DynamicColor picks it up.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];

            B_Target.Text = "대분류";
            if (Page_gb == "brand")
            {
                B_Target.Text = "브랜드";
            }
            E_SearchBM.Placeholder = "검색 " + B_Target.Text;
            E_SearchBM.Focus();
        }

        /// <summary>
        /// Doubles backslashes first and then single quotes, so for example a'b becomes a''b and
        /// a\b becomes a\\b; null stays null, which string concatenation then treats as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        /// <summary>
        /// Runs two queries: a check for today's finished all-brand row, then a Torrizo_Cal2 call
        /// whose first argument and parameters depend on that check, on Page_gb and on whether the
        /// warehouse is "main_본사". The result rows replace M_BMList.
        /// </summary>
        public async void Get_BM()
        {
            string curpage = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = string.Empty;

            // A caller that already started the indicator (Sorting, B_Select) skips the delay; in
            // that case the list is cleared at once.
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);
            }
            else
            {
                LV_SearchBM.ItemsSource = null;
                M_BMList.Clear();
            }

            string warehouse = EscapeSql(Common_Datas.Selected_WH);
            string searchText = EscapeSql(E_SearchBM.Text);

            // Looks for a finished (end_gb = 1) row with brand "전체" written today for this
            // warehouse; if one exists, the all-quantity call replaces the brand or category
            // search.
            sql = "SELECT * FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND brand = '전체' AND end_gb = 1 AND warehouse = '" + warehouse + "' ";
            DataTableReader reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

            if (reader.HasRows)
            {
                // The search text is ignored on this path, so typing in E_SearchBM has no effect
                // once today's all-brand row is finished.
                sql = "CALL `Torrizo_Cal2`('torrizo_cal_all_q', '" + warehouse + "', '', '', '', '', '', '', '', '') ";
                reader.Read();
                l_allq = int.Parse(reader["q"]?.ToString() ?? "0");
            }
            else if (Page_gb.Equals("brand"))
            {
                if (Common_Datas.Selected_WH.Equals("main_본사"))
                {
                    sql = "CALL `Torrizo_Cal2`('torrizo_brand_main_q', '" + searchText + "', '', '', '', '', '', '', '', '') ";
                }
                else
                {
                    sql = "CALL `Torrizo_Cal2`('torrizo_brand_q', '" + warehouse + "', '" + searchText + "', '', '', '', '', '', '', '') ";
                }
            }
            else if (Common_Datas.Selected_WH.Equals("main_본사"))
            {
                // In main-category mode the selected brand row supplies the brand argument; a null
                // SelectedItem here would throw on the cast's member access.
                string brand = EscapeSql(((Model_GetBM)LV_SearchBM.SelectedItem).M_Bm);
                sql = "CALL `Torrizo_Cal2`('torrizo_maincategory_main_q', '" + brand + "','" + searchText + "', '', '', '', '', '', '', '') ";
            }
            else
            {
                string brand = EscapeSql(((Model_GetBM)LV_SearchBM.SelectedItem).M_Bm);
                sql = "CALL `Torrizo_Cal2`('torrizo_maincategory_q', '" + warehouse + "','" + brand + "','" + searchText + "', '', '', '', '', '', '') ";
            }

            // Runs whichever call was chosen above, reusing the reader variable.
            reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

            LV_SearchBM.ItemsSource = null;
            M_BMList.Clear();
            // Recomputed from scratch as the sum of q over the returned rows, so the value read
            // earlier never reaches the label.
            l_allq = 0;

            if (reader.HasRows)
            {
                while (reader.Read())
                {
                    // Each row becomes a Model_GetBM from the Page_gb column, q, q_cnt and wdate;
                    // q and q_cnt must parse as integers or the loop throws.
                    M_BMList.Add(new Model_GetBM(reader[Page_gb].ToString(), int.Parse(reader["q"].ToString()), int.Parse(reader["q_cnt"].ToString()), reader["wdate"].ToString()));
                    l_allq += int.Parse(reader["q"]?.ToString() ?? "0");
                }
                LV_SearchBM.ItemsSource = M_BMList;
            }

            // N0 adds group separators with no decimals, so rows with q 1200 and 34 give "1,234 개
            // 품목 ".
            B_Allq.Text = string.Format("{0:N0} 개 품목 ", l_allq);
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Get_BM is async void and is not awaited, so the button is re-enabled as soon as Get_BM
        /// reaches its first await, not when loading ends.
        /// </summary>
        private void B_Check_Clicked(object sender, EventArgs e)
        {
            B_Check.IsEnabled = false;
            Get_BM();
            B_Check.IsEnabled = true;
        }

        /// <summary>
        /// The sender's StyleId "BALLQ" marks the all button; every other sender uses the selected
        /// row's M_Bm.
        /// </summary>
        private async void B_Select_Clicked(object sender, EventArgs e)
        {
            string curpage = "[" + ((Button)sender).Text + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = string.Empty;
            string l_brand_str = string.Empty;

            B_Select.IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            if ((sender as Button).StyleId == "BALLQ")
            {
                l_brand_str = "전체";
            }
            else
            {
                l_brand_str = ((Model_GetBM)LV_SearchBM.SelectedItem).M_Bm;
            }

            string warehouse = EscapeSql(Common_Datas.Selected_WH);
            string worker = EscapeSql(Common_Datas.Uid);

            // Blocks a second open (end_gb = 0) row for the same brand today in this warehouse; in
            // main-category mode the brand still comes from SelectedItem.
            sql = "SELECT * FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = DATE_FORMAT(NOW(), '%Y-%m-%d') AND warehouse = '" + warehouse + "' AND brand = '" + EscapeSql(l_brand_str) + "' AND end_gb = 0 ";
            DataTableReader reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

            if (reader.HasRows)
            {
                LV_SearchBM.SelectedItem = null;
                DependencyService.Get<IMessage>().ShortAlert("이미 리스트에 있는 브랜드입니다.");
            }
            else if (Page_gb.Equals("brand"))
            {
                // Choosing "전체" wipes today's b_maincategorylist, b_warehouse_q and b_fix_q rows
                // for the warehouse, then inserts one open row with an empty main category before
                // closing the page.
                if (l_brand_str.Equals("전체"))
                {
                    bool confirmed = await DisplayAlert(Common_Datas.GetAppName, "전체 선택 시 당일 작업한 내용은 전부 삭제됩니다.", "확인", "취소");
                    if (confirmed)
                    {
                        sql = "DELETE FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' ";
                        curpage = "[" + ((Button)sender).Text + "]2 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                        sql = "DELETE FROM b_warehouse_q WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' ";
                        curpage = "[" + ((Button)sender).Text + "]3 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                        sql = "DELETE FROM b_fix_q WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' ";
                        curpage = "[" + ((Button)sender).Text + "]4 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                        sql = "INSERT INTO b_maincategorylist(warehouse, brand, maincategory, worker, end_gb) VALUES('" + warehouse + "', '" + EscapeSql(l_brand_str) + "', '', '" + worker + "', '0') ";
                        curpage = "[" + ((Button)sender).Text + "]5 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                        await Navigation.PopAsync();
                    }
                }
                else
                {
                    // Switches the page to main-category mode without navigating; the brand row
                    // stays as SelectedItem and the button stays off until a category is picked.
                    Page_gb = "maincategory";
                    E_SearchBM.Placeholder = "검색 대분류";
                    B_Target.Text = "대분류";
                    E_SearchBM.Text = string.Empty;
                    B_AllSelect.IsVisible = true;
                    B_Select.IsEnabled = false;
                    LV_SearchBM.SelectionMode = SelectionMode.Multiple;
                    Get_BM();
                }
            }
            else
            {
                bool confirmed = await DisplayAlert(Common_Datas.GetAppName, "당일 중복된 대분류 작업은 삭제됩니다.", "확인", "취소");
                if (confirmed)
                {
                    // For each selected category: skip it with a toast if it already has an open
                    // row today, else delete today's finished row for that category, delete
                    // today's warehouse and fix quantities for products in that category, then
                    // insert an open row.
                    for (int i = 0; LV_SearchBM.SelectedItems.Count > i; i++)
                    {
                        string brand = ((Model_GetBM)LV_SearchBM.SelectedItem).M_Bm;
                        string maincategory = ((Model_GetBM)LV_SearchBM.SelectedItems[i]).M_Bm;

                        sql = "SELECT * FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = DATE_FORMAT(NOW(), '%Y-%m-%d') AND warehouse = '" + warehouse + "' AND brand = '" + EscapeSql(brand) + "' AND maincategory = '" + EscapeSql(maincategory) + "' AND end_gb = 0 ";
                        curpage = "[" + ((Button)sender).Text + "]6 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                        reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                        if (reader.HasRows)
                        {
                            DependencyService.Get<IMessage>().ShortAlert("이미 리스트에 있는 대분류(" + maincategory + ")입니다.");
                        }
                        else
                        {
                            sql = "DELETE FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND end_gb = 1 AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                            curpage = "[" + ((Button)sender).Text + "]7 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                            reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                            // The join to c_product is what lets the delete filter b_warehouse_q
                            // rows by product main category.
                            sql = "DELETE a FROM b_warehouse_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                            curpage = "[" + ((Button)sender).Text + "]8 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                            reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                            sql = "DELETE a FROM b_fix_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                            curpage = "[" + ((Button)sender).Text + "]9 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                            reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                            sql = "INSERT INTO b_maincategorylist(warehouse, brand, maincategory, worker, end_gb) VALUES('" + warehouse + "', '" + EscapeSql(brand) + "', '" + EscapeSql(maincategory) + "', '" + worker + "', '0') ";
                            curpage = "[" + ((Button)sender).Text + "]10 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                            reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);
                        }
                    }
                    // Pops even when every category was skipped as a duplicate.
                    await Navigation.PopAsync();
                }
            }

            activityIndicator.IsRunning = false;
            // Brand mode needs a single selection and category mode at least one, matching
            // LV_SearchBM_SelectionChanged.
            B_Select.IsEnabled = Page_gb.Equals("brand") ? LV_SearchBM.SelectedItem != null : LV_SearchBM.SelectedItems.Count > 0;
        }

        /// <summary>
        /// Applies the same four-step sequence as B_Select to every row in M_BMList, whatever is
        /// selected, using SelectedItem as the brand for every insert.
        /// </summary>
        private async void B_AllSelect_Clicked(object sender, EventArgs e)
        {
            string curpage = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql = string.Empty;

            B_AllSelect.IsEnabled = false;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            bool confirmed = await DisplayAlert(Common_Datas.GetAppName, "전체 선택 시 당일 작업한 해당 브랜드의 대분류 내용은 전부 삭제됩니다.", "확인", "취소");
            if (confirmed)
            {
                string warehouse = EscapeSql(Common_Datas.Selected_WH);
                string worker = EscapeSql(Common_Datas.Uid);

                for (int i = 0; M_BMList.Count > i; i++)
                {
                    string maincategory = M_BMList[i].M_Bm;
                    DataTableReader reader;

                    // The loop index and category name go into the log tag, so each statement's
                    // tag is unique.
                    curpage = "[" + i.ToString() + maincategory + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                    sql = "DELETE FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND end_gb = 1 AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                    reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                    curpage = "[" + i.ToString() + maincategory + "]2 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                    sql = "DELETE a FROM b_warehouse_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                    reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                    curpage = "[" + i.ToString() + maincategory + "]3 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                    sql = "DELETE a FROM b_fix_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + warehouse + "' AND maincategory = '" + EscapeSql(maincategory) + "' ";
                    reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);

                    curpage = "[" + i.ToString() + maincategory + "]4 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                    sql = "INSERT INTO b_maincategorylist(warehouse, brand, maincategory, worker, end_gb) VALUES('" + warehouse + "', '" + EscapeSql(((Model_GetBM)LV_SearchBM.SelectedItem).M_Bm) + "', '" + EscapeSql(maincategory) + "', '" + worker + "', '0') ";
                    reader = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon);
                }
                await Navigation.PopAsync();
            }

            activityIndicator.IsRunning = false;
            B_AllSelect.IsEnabled = true;
        }

        /// <summary>
        /// In brand mode the button is only ever enabled here, never disabled; in category mode it
        /// tracks whether anything is selected.
        /// </summary>
        private void LV_SearchBM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (Page_gb.Equals("brand"))
            {
                if (LV_SearchBM.SelectedItem != null)
                {
                    B_Select.IsEnabled = true;
                }
            }
            else
            {
                if (LV_SearchBM.SelectedItems.Count > 0)
                {
                    B_Select.IsEnabled = true;
                    return;
                }
                B_Select.IsEnabled = false;
            }
        }

        /// <summary>
        /// The button label picks the column, and each click flips that column's flag, so the order
        /// alternates ascending and descending.
        /// </summary>
        private async void Sorting_Clicked(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            string text = ((Button)sender).Text;

            if (text.Equals("브랜드") || text.Equals("대분류"))
            {
                if (b_bm)
                {
                    // Sorting assigns a new list and leaves M_BMList in load order, which is the
                    // order B_AllSelect walks.
                    LV_SearchBM.ItemsSource = M_BMList.OrderByDescending(x => x.M_Bm).ToList();
                    b_bm = false;
                }
                else
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderBy(x => x.M_Bm).ToList();
                    b_bm = true;
                }
            }
            else if (text.Equals("보유수량"))
            {
                if (b_bmq)
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderByDescending(x => x.M_Q).ToList();
                    b_bmq = false;
                }
                else
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderBy(x => x.M_Q).ToList();
                    b_bmq = true;
                }
            }
            else if (text.Equals("보유품목"))
            {
                if (b_bmqcnt)
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderByDescending(x => x.M_Qcnt).ToList();
                    b_bmqcnt = false;
                }
                else
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderBy(x => x.M_Qcnt).ToList();
                    b_bmqcnt = true;
                }
            }
            else if (text.Equals("마지막작업"))
            {
                if (b_wdate)
                {
                    // M_Wdate is compared as M_Wdate's own type; the row's wdate came from
                    // ToString in Get_BM.
                    LV_SearchBM.ItemsSource = M_BMList.OrderByDescending(x => x.M_Wdate).ToList();
                    b_wdate = false;
                }
                else
                {
                    LV_SearchBM.ItemsSource = M_BMList.OrderBy(x => x.M_Wdate).ToList();
                    b_wdate = true;
                }
            }

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Returning true stops the default back handling; the page is instead popped on the main
        /// thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();
            });
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces OnAppearing to reload the list when the page is shown again.
            l_allq = 0;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (l_allq == 0)
            {
                Get_BM();
                // Get_BM is not awaited, so this runs before loading finishes and shows the reset
                // total; Get_BM writes the final text when it ends.
                B_Allq.Text = string.Format("{0:N0} 개 품목 ", l_allq);
            }
        }
    }
}
