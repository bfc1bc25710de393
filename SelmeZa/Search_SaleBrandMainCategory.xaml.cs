/*
 * Shows sales totals grouped by brand, or by main category within one chosen brand, for a date
 * range and warehouse picked on the page. The constructor sets the grouping mode from its argument
 * and fills the pickers from values kept in Common_Datas. The search handler builds a MySQL query
 * over e_salesstatus joined to c_product, refills M_SList and then starts Get_DateCnt for the
 * totals labels. Tapping a brand row switches the page to category mode and searches again, and
 * tapping a category row opens the product page. The chosen dates, warehouse, brand and category
 * are written back to Common_Datas so other pages and later visits reuse them.
 */
using SelmeZa.ModelCS;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_SaleBrandMainCategory : ContentPage
    {
        /// <summary>
        /// Holds "brand" or "maincategory" and is pasted into the SQL as the grouping column and
        /// used as the reader key, so it must match a c_product column name; it changes at runtime
        /// when drilling down or going back.
        /// </summary>
        public string Page_gb = string.Empty;

        /// <summary>
        /// Sort toggles for the header buttons: while a flag is true the next click sorts that
        /// column descending and clears the flag, otherwise it sorts ascending and sets it.
        /// </summary>
        public bool b_brand = false;
        public bool b_maincategory = false;

        /// <summary>
        /// b_q starts true, so the first quantity click lists the largest quantity first, while the
        /// first amount click sorts ascending.
        /// </summary>
        public bool b_q = true;
        public bool b_sum = false;

        /// <summary>
        /// Rows bound to LV_SalesData, each built from the group name (read back as Str1), the
        /// quantity and the amount, all as formatted strings.
        /// </summary>
        public ObservableCollection<Model_Sale> M_SList = new ObservableCollection<Model_Sale>();
        public ObservableCollection<Model_Product> M_SelectedProductList = new ObservableCollection<Model_Product>();

        public Search_SaleBrandMainCategory(string p_page_gb)
        {
            this.InitializeComponent();

            Page_gb = p_page_gb;

            // Brand mode clears the shared brand and category filters for a fresh drill-down;
            // category mode keeps Common_Datas.Search_Brand, which the queries then use as the
            // brand filter.
            if (Page_gb.Equals("brand"))
            {
                B_Gb.Text = "브랜드";
                Common_Datas.Search_Brand = string.Empty;
                Common_Datas.Search_MainCategory = string.Empty;
            }
            else if (Page_gb.Equals("maincategory"))
            {
                B_Gb.Text = "대분류";                
            }

                // Get_SalesDate is not awaited, so the constructor goes on and the label fills in
                // when the query returns.
                Get_SalesDate();
                Get_WarehouseName();

                DateTime MaxDate = new DateTime(DateTime.Today.Year, 1, 31);

                DP_Sdate.MaximumDate = MaxDate;
                DP_Edate.MaximumDate = MaxDate;

                // These assignments replace the January limit set just above, so both pickers end
                // up capped at today.
                DP_Sdate.MaximumDate = DateTime.Today;
                DP_Edate.MaximumDate = DateTime.Today;

                // The dates are strings saved with DateTime.ToString by the search and tap
                // handlers, so the last range is restored; a string that cannot be parsed makes
                // Convert.ToDateTime throw.
                DP_Sdate.Date = Convert.ToDateTime(Common_Datas.Search_SDate);
                DP_Edate.Date = Convert.ToDateTime(Common_Datas.Search_EDate);

                Resources["DynamicColor"] = Application.Current.Resources["SaleColor3"];

        }

        // SQL 문자열 값 이스케이프
        private static string Escape_Sql(string value)
        {
            // Null becomes an empty string; backslashes are doubled and single quotes doubled, so
            // a\'b becomes a\\''b and stays inside the quoted SQL literal.
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        // 판매반영 날짜 범위 가져오기
        public async Task Get_SalesDate()
        {
            string curpage = "[" + L_ServerSalesDate.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;

            // One row with the earliest and latest edate as yyyy-MM-dd; on an empty table both are
            // NULL, which read back as empty strings, so the label shows only " ~ ".
            string sql_str = "SELECT DATE_FORMAT(MIN(edate), '%Y-%m-%d') AS min, DATE_FORMAT(MAX(edate), '%Y-%m-%d') AS max FROM e_salesstatus ";

            using (var tabledata = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon))
            {
                if (tabledata.HasRows)
                {
                    while (tabledata.Read())
                    {
                        L_ServerSalesDate.Text = tabledata["min"].ToString() + " ~ " + tabledata["max"].ToString();
                    }
                }
            }
        }

        // 창고 명 가져오기
        public void Get_WarehouseName()
        {
            // Users in the "일반" group can choose from every name in LoginPage.G_Snames; any other
            // group gets only the saved warehouse.
            if (Common_Datas.Ugroup.Equals("일반"))
            {
                for (int i = 0; i < LoginPage.G_Snames.Count; i++)
                {
                    P_SelectWH.Items.Add(LoginPage.G_Snames[i]);
                }              
            }
            else
            {
                P_SelectWH.Items.Add(Common_Datas.Search_WH);
            }            

            // The saved warehouse is selected last, after the items exist.
            P_SelectWH.SelectedItem = Common_Datas.Search_WH; 
        }

        private async void B_SearchBrandMainCategory_Clicked(object sender, EventArgs e)
        {
            // curpage is passed to ExeSQL with the query, tagged with the current mode and this
            // method's full name.
            string curpage = "[" + Page_gb + "] "  + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;            

            string sql_str = string.Empty;
            string brand_str = string.Empty;
            string col_str = Page_gb;

            // In category mode only sales of the brand chosen on the brand list are summed.
            if (Page_gb.Equals("maincategory"))
            {
                brand_str = " AND brand = '" + Escape_Sql(Common_Datas.Search_Brand) + "' ";
            }

            // Clears the old highlight; the ItemSelected handler ignores the null this raises
            // because of its null check.
            LV_SalesData.SelectedItem = null;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            Common_Datas.Search_SDate = DP_Sdate.Date.ToString();
            Common_Datas.Search_EDate = DP_Edate.Date.ToString();

            // The pickers are saved to Common_Datas before querying, so the next visit and
            // Get_DateCnt see the same choices.
            Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();

            // "전체" adds no warehouse filter; "본사_main" filters on the warehouse column; any other
            // name filters on sname, so picking store X adds AND sname = 'X'.
            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                if (P_SelectWH.SelectedItem.Equals("본사_main") && (!Page_gb.Equals("Search_SaleCategory")))
                {
                    sql_str = " AND warehouse = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                }
                else
                {
                    sql_str = " AND sname = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                }
            }

            // Sales are filtered on an inclusive edate range and joined to c_product to get the
            // group name. Ordering uses the raw SUM(esum), not the formatted text, so amounts sort
            // as numbers. Sales whose prodcode has no c_product row fall into one NULL group,
            // shown with an empty name.
            string sql = "SELECT b." + col_str + ", IFNULL(FORMAT(SUM(a.quantity),'#,###'),0) AS q, IFNULL(FORMAT(SUM(a.esum),'#,###'),0) AS q_sum FROM(SELECT prodcode, quantity, esum FROM e_salesstatus WHERE (edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " + sql_str + brand_str + " )a LEFT JOIN c_product b ON a.prodcode = b.prodcode GROUP BY b." + Page_gb + " ORDER BY SUM(a.esum) DESC ";

            using (var tabledata = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon))
            {
                // The list is detached and emptied before reading, so an empty result leaves it
                // blank.
                LV_SalesData.ItemsSource = null;                
                M_SList.Clear();                

                if (tabledata.HasRows)
                {
                    while (tabledata.Read())
                    {
                        M_SList.Add(new Model_Sale(tabledata[col_str].ToString(), tabledata["q"].ToString(), tabledata["q_sum"].ToString(), ""));
                    }

                    LV_SalesData.ItemsSource = M_SList;

                    // Search_Sname is saved only when rows were found.
                    Common_Datas.Search_Sname = P_SelectWH.SelectedItem.ToString();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
                }
            }

            // Get_DateCnt is async void, so the totals labels can update after this handler has
            // finished.
            Get_DateCnt();

            activityIndicator.IsRunning = false;
        }

        // 건수, 수량, 금액 총 개수 구하기
        public async void Get_DateCnt()
        {
            // Uses the same filters as the search, sums each group in a subquery and counts the
            // groups, so cnt is the number of brands or categories with sales; two brands selling
            // 3 and 5 units give cnt 2 and q 8.
            string curpage = "[" + Page_gb + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;

            string sql = string.Empty;
            string sql_str = string.Empty;
            string brand_str = string.Empty;
            string col_str = Page_gb;

            if (Page_gb.Equals("maincategory"))
            {
                brand_str = " AND brand = '" + Escape_Sql(Common_Datas.Search_Brand) + "' ";
            }

            Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();

            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                if (P_SelectWH.SelectedItem.Equals("본사_main") && (!Page_gb.Equals("Search_SaleCategory")))
                {
                    sql_str = " AND warehouse = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                }
                else
                {
                    sql_str = " AND sname = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                }
            }

            // This grouping uses e_salesstatus's own brand and maincategory columns rather than
            // going through c_product as the list query does.
            sql = "SELECT FORMAT(COUNT(" + col_str + "),'#,###') AS cnt, IFNULL(FORMAT(SUM(q),'#,###'),0) AS q, IFNULL(FORMAT(SUM(esum),'#,###'),0) AS esum FROM(SELECT brand, maincategory, SUM(quantity) AS q, SUM(esum) AS esum FROM e_salesstatus WHERE (edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " + sql_str + brand_str + " GROUP BY " + col_str + ")a ";

            using (var tabledata = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon))
            {
                // The outer aggregate has no GROUP BY, so it returns a single row and the labels
                // are set once.
                while (tabledata.Read())
                {
                    L_Cnt.Text = tabledata["cnt"].ToString();
                    L_Q.Text = tabledata["q"].ToString();
                    L_Sum.Text = tabledata["esum"].ToString();                    
                }
            }
        }

        private async void LV_SalesData_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing the selection raises this event again with null, which this check ignores.
            if (LV_SalesData.SelectedItem != null)
            {
                LV_SalesData.SelectedItem = null;

                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);

                Common_Datas.Search_SDate = DP_Sdate.Date.ToString();
                Common_Datas.Search_EDate = DP_Edate.Date.ToString();

                // A brand row switches the page to category mode and reruns the search in place; a
                // category row saves the category and opens the product page.
                if (Page_gb.Equals("brand"))
                {
                    Page_gb = "maincategory";
                    B_Gb.Text = "대분류";
                    Common_Datas.Search_Brand = ((Model_Sale)e.SelectedItem).Str1;

                    // Passes the tap's arguments on; the search handler does not use them.
                    B_SearchBrandMainCategory_Clicked(sender, e);

                }
                else if (Page_gb.Equals("maincategory"))
                {
                  Common_Datas.Search_MainCategory = ((Model_Sale)e.SelectedItem).Str1;

                    // The product page is told it was opened from this page by the string
                    // argument.
                    await this.Navigation.PushAsync(new Search_SaleProduct("Search_SaleBrandMainCategory"));
                }

                activityIndicator.IsRunning = false;
            }
        }

        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            // The button text picks the column, so these comparisons must match the header texts.
            string curpage = "[" + ((Button)sender).Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;

            string sql = string.Empty;
            string sql_str = string.Empty;
            string brand_str = string.Empty;
            string col_str = Page_gb;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Name sorts run in memory on a sorted copy of M_SList by Str1 in string order,
            // leaving M_SList itself unchanged.
            if (((Button)sender).Text.Equals("브랜드") || ((Button)sender).Text.Equals("대분류"))
            {
                if (((Button)sender).Text.Equals("브랜드"))
                {
                    if (b_brand)
                    {
                        LV_SalesData.ItemsSource = M_SList.OrderByDescending(x => x.Str1).ToList();
                        b_brand = false;
                    }
                    else
                    {
                        LV_SalesData.ItemsSource = M_SList.OrderBy(x => x.Str1).ToList();
                        b_brand = true;
                    }
                }
                else if (((Button)sender).Text.Equals("대분류"))
                {
                    if (b_maincategory)
                    {
                        LV_SalesData.ItemsSource = M_SList.OrderByDescending(x => x.Str1).ToList();
                        b_maincategory = false;
                    }
                    else
                    {
                        LV_SalesData.ItemsSource = M_SList.OrderBy(x => x.Str1).ToList();
                        b_maincategory = true;
                    }
                }
            }
            else if (((Button)sender).Text.Equals("판매수량") || ((Button)sender).Text.Equals("판매금액"))
            {
                if (Page_gb.Equals("maincategory"))
                {
                    brand_str = " AND brand = '" + Escape_Sql(Common_Datas.Search_Brand) + "' ";
                }

                // The sort searches again with the pickers as they are now, as the search does.
                Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();
                if (!P_SelectWH.SelectedItem.Equals("전체"))
                {
                    if (P_SelectWH.SelectedItem.Equals("본사_main") && (!Page_gb.Equals("Search_SaleCategory")))
                    {
                        sql_str = " AND warehouse = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                    }
                    else
                    {
                        sql_str = " AND sname = '" + Escape_Sql(Common_Datas.Search_WH) + "' ";
                    }
                }

                // FORMAT(x, 0) rounds to whole numbers with thousands separators, so 1234567 is
                // shown as 1,234,567.
                sql = "SELECT " + col_str +", FORMAT(q, 0) AS qq, FORMAT(q_sum, 0) AS qq_sum FROM( SELECT b." + col_str + ", SUM(a.quantity) AS q, SUM(a.esum) AS q_sum FROM( SELECT brand, maincategory, prodcode, quantity, esum FROM e_salesstatus WHERE (edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " + sql_str + brand_str + ")a LEFT JOIN c_product b ON a.prodcode = b.prodcode GROUP BY b." + Page_gb + " )aa ";

                if (((Button)sender).Text.Equals("판매수량"))
                {
                    if (b_q)
                    {
                        sql += " ORDER BY q DESC ";
                        b_q = false;
                    }
                    else
                    {
                        sql += " ORDER BY q ";
                        b_q = true;
                    }
                }
                else if (((Button)sender).Text.Equals("판매금액"))
                {
                    if (b_sum)
                    {
                        sql += " ORDER BY q_sum DESC ";
                        b_sum = false;
                    }
                    else
                    {
                        sql += " ORDER BY q_sum ";
                        b_sum = true;
                    }
                }

                using (var tabledata = await Common_Datas.ExeSQL(curpage, sql, (int)Define.DBCon.DefaultCon))
                {
                    LV_SalesData.ItemsSource = null;
                    M_SList.Clear();

                    // With no rows the list stays empty and, unlike the search, no alert is shown.
                    if (tabledata.HasRows)
                    {
                        while (tabledata.Read())
                        {
                            M_SList.Add(new Model_Sale(tabledata[col_str].ToString(), tabledata["qq"].ToString(), tabledata["qq_sum"].ToString(), ""));
                        }

                        LV_SalesData.ItemsSource = M_SList;
                    }
                }
            }

            activityIndicator.IsRunning = false;
        }

        private async void Tapped_Main(object sender, EventArgs e)
        {
            // Asks before leaving; "아니요" keeps the page as it is.
            var answer = await DisplayAlert(Common_Datas.GetAppName, "Main 화면으로 이동 합니다", "예", "아니요");

            if (answer)
            {
                // On iOS the whole MainPage is replaced by a new NavigationPage rooted at
                // Selected_WareHouse with the saved warehouse; elsewhere the current stack is
                // popped to its root.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));
                }
                else
                {
                    await this.Navigation.PopToRootAsync();
                }
                       
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // From the brand list back leaves the page; from a category list it returns to the
            // brand list and searches again instead of leaving. Search_Brand stays set, but brand
            // mode does not use it.
            if (Page_gb.Equals("brand"))
            {
                this.Navigation.PopAsync();
            }
            else
            {
                Page_gb = "brand";

                B_Gb.Text = "브랜드";
                B_SearchBrandMainCategory_Clicked(null, null);
            }

            // Returning true stops the platform's own back handling, so only the steps above take
            // place.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears the selection on return, so the same row can be tapped again after coming
            // back from the product page.
            LV_SalesData.SelectedItem = null;           
        }
    }
}
