/*
 * Shows sales totals per product from the e_salesstatus table joined to c_product, in one of four
 * modes chosen by the page-kind string given to the constructor: free-text product search, one
 * main category, a plain date range, or one store name. The constructor lays out the grid, pickers
 * and colour from values kept in Common_Datas. The search button or the keyboard's Completed runs
 * Get_ProdcodeData, which writes the chosen dates and warehouse back to Common_Datas, fills the
 * list with the top 50 products by sales amount and then starts Get_DateCnt for the overall count
 * and totals. Tapping a row runs a stored procedure for that product and opens Selected_Product
 * with its rows. Every query is built as text, with user and shared values passed through
 * Escape_Sql.
 */
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using MySqlConnector;
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_SaleProduct : ContentPage
    {
        /// <summary>
        /// Page kind from the constructor; each branch below compares it to one of four literal
        /// names, and any other value gets no mode-specific SQL clause.
        /// </summary>
        public string Page_gb = string.Empty;
        /// <summary>
        /// Backing list for LV_SearchProdcode, cleared and refilled on each search.
        /// </summary>
        public ObservableCollection<Model_SaleProdcode> M_SearchProdcodeList = new ObservableCollection<Model_SaleProdcode> { };

        public bool b_prodname;
        public bool b_q;
        public bool b_sum;
        public bool b_brand;
        public bool b_maincategory;
        public bool b_prodcode;
        public bool b_shape;
        public bool b_sname;
        public bool b_category;
        /// <summary>
        /// Order matters: InitializeComponent must run before any named control is touched, and
        /// Get_WarehouseName fills the picker before the Search_SaleCategory branch adds
        /// Search_Sname and reselects it, so in that mode the store name wins over Search_WH.
        /// </summary>
        public Search_SaleProduct(string p_page_gb)
        {
            InitializeComponent();
            SetSaleProdcodeTemplate();

            Page_gb = p_page_gb;

            // Not awaited; the server's sales date range loads into its label while construction
            // continues.
            Get_SalesDate();

            DateTime lastDayOfJanuary = new DateTime(DateTime.Today.Year, 1, 31);
            DP_Sdate.MaximumDate = lastDayOfJanuary;
            DP_Edate.MaximumDate = lastDayOfJanuary;

            // Neither picker can choose a date after today.
            DP_Sdate.MaximumDate = DateTime.Today;
            DP_Edate.MaximumDate = DateTime.Today;

            // Starts from the dates the last search stored in Common_Datas, so the range carries
            // over between pages.
            DP_Sdate.Date = Convert.ToDateTime(Common_Datas.Search_SDate);
            DP_Edate.Date = Convert.ToDateTime(Common_Datas.Search_EDate);

            // These three rows are common to every mode; the branches below append the rest,
            // giving five rows in product-search mode and four otherwise.
            G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = (Double)Application.Current.Resources["SumHeight"] });

            Get_WarehouseName();

            // Product-search mode keeps the search frame visible and adds one extra fixed-height
            // row for it.
            if (Page_gb.Equals("Search_SaleProduct"))
            {
                F_Search.IsVisible = true;
                Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor2"];
                G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = (Double)Application.Current.Resources["SumHeight"] });
                G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });
            }
            else
            {
                // Other modes hide the search frame and move the count strip and the list up to
                // rows 2 and 3, filling the rows it would have used.
                F_Search.IsVisible = false;
                Grid.SetRow(S_Cnt, 2);
                Grid.SetRow(S_List, 3);
                G_SaleProduct.RowDefinitions.Add(new RowDefinition { Height = new GridLength(20, GridUnitType.Star) });

                if (!string.IsNullOrEmpty(Common_Datas.Search_SDate))
                {
                    DP_Sdate.Date = Convert.ToDateTime(Common_Datas.Search_SDate);
                    DP_Edate.Date = Convert.ToDateTime(Common_Datas.Search_EDate);
                }

                switch (Page_gb)
                {
                    case "Search_SaleDays":
                        Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor1"];
                        break;
                    case "Search_SaleBrandMainCategory":
                        Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor3"];
                        break;
                    case "Search_SaleCategory":
                        Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor4"];
                        // Store-category mode adds the last searched store name to the picker and
                        // selects it, overriding the selection Get_WarehouseName just made.
                        P_SelectWH.IsVisible = true;
                        P_SelectWH.Items.Add(Common_Datas.Search_Sname);
                        P_SelectWH.SelectedItem = Common_Datas.Search_Sname;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns an empty string for null or empty input, otherwise the value escaped by
        /// MySqlHelper so it can sit inside a single-quoted SQL literal; every query here wraps its
        /// inserted values in quotes for this reason.
        /// </summary>
        private static string Escape_Sql(string value)
        {
            return string.IsNullOrEmpty(value) ? string.Empty : MySqlHelper.EscapeString(value);
        }

        #region 판매일자
        public async void Get_SalesDate()
        {
            // Context string handed to ExeSQL: the label's current text in brackets, then the full
            // type and method name.
            string curpage = "[" + L_ServerSalesDate.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            // Aggregates over the whole table with no WHERE, so the label shows the earliest and
            // latest sale dates on the server as yyyy-MM-dd ~ yyyy-MM-dd.
            string sql_str = "SELECT DATE_FORMAT(MIN(edate), '%Y-%m-%d') AS min, DATE_FORMAT(MAX(edate), '%Y-%m-%d') AS max FROM e_salesstatus ";
            using (var R = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon))
            {
                if (R.HasRows)
                {
                    while (R.Read())
                    {
                        L_ServerSalesDate.Text = R["min"].ToString() + " ~ " + R["max"].ToString();
                    }
                }
            }
        }
        #endregion 판매일자
        #region 창고명불러오기
        public void Get_WarehouseName()
        {
            // Users in group 일반 can pick among all store names loaded at login; anyone else gets
            // only the warehouse saved in Search_WH. Either way Search_WH is then selected.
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
            P_SelectWH.SelectedItem = Common_Datas.Search_WH;
        }
        #endregion 창고명불러오기
        #region 상품코드데이터 가져오기
        public async void Get_ProdcodeData()
        {
            string curpage = "[" + E_SearchStr.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            string sql_str2 = string.Empty;

            // Clearing the selection first lets the same row be tapped again after the list
            // reloads.
            LV_SearchProdcode.SelectedItem = null;
            activityIndicator.IsRunning = true;
            // Yields for the configured delay so the activity indicator can show before the query
            // runs.
            await System.Threading.Tasks.Task.Delay(Common_Datas.Delay_msec);

            // Saved to Common_Datas so other pages and the next visit start from the same dates
            // and warehouse.
            Common_Datas.Search_SDate = DP_Sdate.Date.ToString();
            Common_Datas.Search_EDate = DP_Edate.Date.ToString();
            Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();

            // Warehouse filter: 전체 adds none; 본사_main filters on the warehouse column except in
            // store-category mode; any other name filters on sname. For example, picking 본사_main
            // in product-search mode yields AND a.warehouse = '본사_main'.
            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                if (P_SelectWH.SelectedItem.Equals("본사_main") && !Page_gb.Equals("Search_SaleCategory"))
                {
                    sql_str2 = " AND a.warehouse = '" + Escape_Sql(Common_Datas.Search_WH) + "'";
                }
                else
                {
                    sql_str2 = " AND a.sname = '" + Escape_Sql(Common_Datas.Search_WH) + "'";
                }
            }

            // The inner query sums quantity and esum per product within the inclusive date range
            // and builds searchstr from code, name, koreaname, barcode and shape with spaces
            // removed; sales rows whose prodcode has no match in c_product all get a NULL
            // b.prodcode and fall into one group.
            sql_str = "SELECT prodname, IFNULL(FORMAT(SUM(q),'#,###'),0) AS q, IFNULL(FORMAT(SUM(q_sum),'#,###'),0) AS q_sum, brand, maincategory, prodcode, shape, sname, category " +
                     "FROM( SELECT b.prodname, SUM(a.quantity) AS q, SUM(a.esum) AS q_sum, b.brand, b.maincategory, b.prodcode, b.shape, a.sname, a.category , REPLACE(CONCAT(IFNULL(b.prodcode, ''), IFNULL(b.prodname, ''), IFNULL(b.koreaname, ''), IFNULL(b.barcode, ''), IFNULL(b.shape, '')), ' ', '') AS searchstr " +
                                        "FROM e_salesstatus a " +
                                        "LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                                        "WHERE (a.edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' " + "AND a.edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') ";

            // Matches the typed text anywhere in searchstr, so a barcode or part of a name both
            // hit, as long as the text has no spaces, since searchstr has none.
            if (Page_gb.Equals("Search_SaleProduct"))
            {
                sql_str += sql_str2 + " GROUP BY b.prodcode )a " +
                                    "WHERE searchstr LIKE '%" + Escape_Sql(E_SearchStr.Text) + "%' " +
                                    "GROUP BY prodcode ";
            }
            else if (Page_gb.Equals("Search_SaleBrandMainCategory"))
            {
                // Main-category mode keeps only products in the category held in
                // Common_Datas.Search_MainCategory.
                sql_str += sql_str2 + " GROUP BY b.prodcode )a " +
                                "WHERE maincategory = '" + Escape_Sql(Common_Datas.Search_MainCategory) + "' " +
                                "GROUP BY prodcode ";
            }
            else if (Page_gb.Equals("Search_SaleDays"))
            {
                // Date mode applies only the date range and the warehouse filter.
                sql_str += sql_str2 + " GROUP BY b.prodcode )a " +
                                    "GROUP BY prodcode ";
            }
            else if (Page_gb.Equals("Search_SaleCategory"))
            {
                // Store-category mode ignores sql_str2 and always filters sname on the selected
                // warehouse, even when it is 전체.
                sql_str += " AND a.sname = '" + Escape_Sql(Common_Datas.Search_WH) + "'" + " GROUP BY b.prodcode )a " +
                                    "GROUP BY prodcode ";
            }
            // Orders by the numeric total rather than the formatted text and keeps the top 50
            // products.
            sql_str += " ORDER BY SUM(q_sum) DESC LIMIT 50 ";

            using (var R = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon))
            {
                // Detaching ItemsSource while refilling keeps the ListView from reacting to each
                // Add; it is reattached only when rows came back, so an empty result leaves the
                // list blank.
                LV_SearchProdcode.ItemsSource = null;
                M_SearchProdcodeList.Clear();

                if (R.HasRows)
                {
                    while (R.Read())
                    {
                        M_SearchProdcodeList.Add(new Model_SaleProdcode(R["prodname"].ToString(),
                                                                        R["q"].ToString(),
                                                                        R["q_sum"].ToString(),
                                                                        R["brand"].ToString(),
                                                                        R["maincategory"].ToString(),
                                                                        R["prodcode"].ToString(),
                                                                        R["shape"].ToString(),
                                                                        R["sname"].ToString(),
                                                                        R["category"].ToString()));
                    }

                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList;
                    // Search_Sname is updated only after a search that returned rows.
                    Common_Datas.Search_Sname = P_SelectWH.SelectedItem.ToString();
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
                }
            }

            // Not awaited; the totals query runs on its own and updates the summary labels when it
            // finishes.
            Get_DateCnt();

            activityIndicator.IsRunning = false;
        }
        #endregion 상품코드데이터 가져오기

        #region 건수 금액 가져오기
        /// <summary>
        /// Uses the same filters as Get_ProdcodeData but no ORDER BY or LIMIT, so the count covers
        /// every matching product: with 120 matches the list shows 50 while L_Cnt shows 120.
        /// COUNT(prodcode) skips the group of sales with no matching product, but its quantity and
        /// amount still enter the sums whenever the filters keep it.
        /// </summary>
        public async void Get_DateCnt()
        {
            string curpage = "[" + E_SearchStr.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            string sql_str2 = string.Empty;

            Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();

            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                if (P_SelectWH.SelectedItem.Equals("본사_main") && !Page_gb.Equals("Search_SaleCategory"))
                {
                    sql_str2 = " AND a.warehouse = '" + Escape_Sql(Common_Datas.Search_WH) + "'";
                }
                else
                {
                    sql_str2 = " AND a.sname = '" + Escape_Sql(Common_Datas.Search_WH) + "'";
                }
            }

            sql_str = "SELECT FORMAT(COUNT(prodcode),'#,###') AS cnt, IFNULL(FORMAT(SUM(q),'#,###'),0) AS q ,IFNULL(FORMAT(SUM(q_sum),'#,###'),0) AS esum " +
                     "FROM( SELECT b.prodname, SUM(a.quantity) AS q, SUM(a.esum) AS q_sum, b.brand, b.maincategory, b.prodcode, b.shape, a.sname, a.category , REPLACE(CONCAT(IFNULL(b.prodcode, ''), IFNULL(b.prodname, ''), IFNULL(b.koreaname, ''), IFNULL(b.barcode, ''), IFNULL(b.shape, '')), ' ', '') AS searchstr " +
                                         "FROM e_salesstatus a " +
                                         "LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                                         "WHERE (a.edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' " + "AND a.edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') ";



            if (Page_gb.Equals("Search_SaleProduct"))
            {
                sql_str += sql_str2 + " GROUP BY b.prodcode )a " +
                                    "WHERE searchstr LIKE '%" + Escape_Sql(E_SearchStr.Text) + "%' ";
            }
            else if (Page_gb.Equals("Search_SaleBrandMainCategory"))
            {
                sql_str += sql_str2 + " GROUP BY b.prodcode )a " +
                                    "WHERE maincategory = '" + Escape_Sql(Common_Datas.Search_MainCategory) + "' ";
            }
            else if (Page_gb.Equals("Search_SaleDays"))
            {
                sql_str += sql_str2 + " GROUP BY b.prodcode )a ";
            }
            else if (Page_gb.Equals("Search_SaleCategory"))
            {
                sql_str += " AND a.sname = '" + Escape_Sql(Common_Datas.Search_WH) + "'" + " GROUP BY b.prodcode )a ";
            }

            using (var R = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon))
            {
                if (R.HasRows)
                {
                    while (R.Read())
                    {
                        // The outer query aggregates without GROUP BY, so it yields one row and
                        // these labels are set once.
                        L_Cnt.Text = R["cnt"].ToString();
                        L_Q.Text = R["q"].ToString();
                        L_Sum.Text = R["esum"].ToString();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
                }
            }
            activityIndicator.IsRunning = false;
        }
        #endregion 건수 금액 가져오기

        #region 판매상품 조회
        /// <summary>
        /// Handles a row tap: the tapped product's code and the current warehouse go to the
        /// Torrizo_Cal2 procedure, whose rows become Model_Product items for Selected_Product.
        /// </summary>
        private async void LV_SearchProdcode_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            string curpage = "[" + Common_Datas.Search_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;

            // Setting SelectedItem to null below raises this event again with no selection; this
            // check makes that second call do nothing.
            if (LV_SearchProdcode.SelectedItem != null)
            {
                LV_SearchProdcode.SelectedItem = null;
                activityIndicator.IsRunning = true;
                await System.Threading.Tasks.Task.Delay(Common_Datas.Delay_msec);

                Common_Datas.Search_SDate = DP_Sdate.Date.ToString();
                Common_Datas.Search_EDate = DP_Edate.Date.ToString();

                // Ten-argument call: a mode name, the product code and the warehouse, the rest
                // empty; e.SelectedItem still holds the tapped row although the list selection was
                // cleared above.
                sql_str = "CALL `Torrizo_Cal2`('torrizo_cal_prodcode', '" + Escape_Sql(((Model_SaleProdcode)e.SelectedItem).Prodcode) + "', '" + Escape_Sql(Common_Datas.Search_WH) + "', '', '', '', '', '', '', '') ";
                using (var R = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon))
                {
                    // Navigation happens only when the procedure returns rows; otherwise the tap
                    // just stops the spinner.
                    if (R.HasRows)
                    {
                        ObservableCollection<Model_Product> M_AllProduct = new ObservableCollection<Model_Product>();
                        while (R.Read())
                        {
                            M_AllProduct.Add(new Model_Product(R["prodname"].ToString(),
                                                                R["prodcode"].ToString(),
                                                                R["brand"].ToString(),
                                                                R["maincategory"].ToString(),
                                                                R["shape"].ToString(),
                                                                R["barcode"].ToString(),
                                                                R["koreaname"].ToString(),
                                                                R["searchstr"].ToString(),
                                                                R["purchaseprice"].ToString(),
                                                                R["price"].ToString(), //소비자가
                                                                R["mainprice"].ToString(),
                                                                R["outletprice"].ToString(),
                                                                R["companyname"].ToString(),
                                                                R["incomecost"].ToString(),
                                                                R["all_q"].ToString(),
                                                                R["main_q"].ToString(),
                                                                R["wh_q"].ToString(),
                                                                R["my_q"].ToString(),
                                                                R["d_day"].ToString(),
                                                                R["quantity"].ToString(),
                                                                ""));
                        }
                        // The full list goes to Selected_Product only after every row has been
                        // read.
                        await Navigation.PushAsync(new Selected_Product(M_AllProduct));
                    }
                }

                activityIndicator.IsRunning = false;
            }
        }
        #endregion 판매상품 조회

        #region 스캔버튼
        /// <summary>
        /// Clears the search text and selection and resets Common_Datas.Selected_Barcode before
        /// opening ScanPage.
        /// </summary>
        private async void B_Scan_Clicked(object sender, EventArgs e)
        {
            E_SearchStr.Text = string.Empty;
            LV_SearchProdcode.SelectedItem = null;

            activityIndicator.IsRunning = true;

            Common_Datas.Selected_Barcode = string.Empty;
            // PushAsync returns once the scanner page is shown, not when scanning ends, so the
            // spinner stops right away.
            await this.Navigation.PushAsync(new ScanPage());

            activityIndicator.IsRunning = false;
        }
        #endregion 스캔버튼
        #region 품번 조회 버튼
        private void B_SearchProduct_Clicked(object sender, EventArgs e)
        {
            // Get_ProdcodeData is async void, so this handler returns before the query completes.
            Get_ProdcodeData();
        }
        #endregion 품번 조회 버튼
        #region 품번 조회 키보드
        private void E_SearchStr_Completed(object sender, EventArgs e)
        {
            // The keyboard's Completed runs the same search as the button.
            Get_ProdcodeData();
        }
        #endregion 품번 조회 키보드
    }
}
