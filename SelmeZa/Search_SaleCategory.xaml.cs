/*
 * Shows sales totals from e_salesstatus for a chosen date range, grouped first by category and
 * then, after a row is tapped, by sname within that category. The static Page_gb holds the current
 * grouping column and is spliced into every query as a column name. DoSearchCategory fills the
 * list and then calls Get_DateCnt for the summary labels. Tapping an sname row saves the selection
 * and dates in Common_Datas and opens Search_SaleProduct. The back button steps from the sname
 * level back to category instead of leaving the page.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_SaleCategory : ContentPage
    {
        /// <summary>
        /// Backing list for the ListView; each query empties and refills it, and name sorts show
        /// sorted copies of it.
        /// </summary>
        public ObservableCollection<Model_Sale> M_SearchCategoryList = new ObservableCollection<Model_Sale>();
        /// <summary>
        /// Static, so all instances of the page share it; it is expected to be "category" or
        /// "sname", and any other value leaves B_Gb unchanged and adds no category filter.
        /// </summary>
        public static string Page_gb = string.Empty;
        /// <summary>
        /// Name-sort direction flags; false means the next press sorts ascending, and each press
        /// flips all three.
        /// </summary>
        public bool b_category, b_sname, b_wh;
        /// <summary>
        /// True means the next quantity-sort press sorts descending.
        /// </summary>
        public bool b_q = true;
        public bool b_sum = true;

        /// <summary>
        /// p_page_gb picks the starting grouping level; the date pickers are seeded from the shared
        /// Search_SDate and Search_EDate strings.
        /// </summary>
        public Search_SaleCategory(string p_page_gb)
        {
            InitializeComponent();
            Page_gb = p_page_gb;

            // Async void and not awaited, so the constructor goes on while the date-span query
            // runs.
            Get_SalesDate();

            DateTime dtm = new DateTime(DateTime.Today.Year, 1, 31);
            DP_Sdate.MaximumDate = dtm;
            DP_Edate.MaximumDate = dtm;

            // These replace the caps set just above, so both pickers end up capped at today.
            DP_Sdate.MaximumDate = DateTime.Today;
            DP_Edate.MaximumDate = DateTime.Today;

            // Convert.ToDateTime throws on a string it cannot parse; a null string gives
            // DateTime.MinValue.
            DP_Sdate.Date = Convert.ToDateTime(Common_Datas.Search_SDate);
            DP_Edate.Date = Convert.ToDateTime(Common_Datas.Search_EDate);

            // Feeds XAML elements bound with DynamicResource; the cast throws if SaleColor4 is
            // missing or is not a Color.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor4"];
            LV_SearchCategory.SelectedItem = null;
        }

        /// <summary>
        /// Makes a value fit inside a single-quoted MySQL literal: a\b becomes a\\b and O'Neil
        /// becomes O''Neil; null stays null and interpolates as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        public async void Get_SalesDate()
        {
            var curpage = $"[{Page_gb}] {MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}";
            // Span of the whole table, not of the picked range; on an empty table both values are
            // NULL and the label reads " ~ ".
            var sql_Read = @"SELECT DATE_FORMAT(MIN(edate), '%Y-%m-%d') AS min, DATE_FORMAT(MAX(edate), '%Y-%m-%d') AS max FROM e_salesstatus ";

            if (Page_gb.Equals("category"))
            {
                B_Gb.Text = "거래처그룹";
            }
            else if (Page_gb.Equals("sname"))
            {
                B_Gb.Text = "매장명";
            }

            DataTableReader dr_search = await Common_Datas.ExeSQL(curpage, sql_Read, (int)Define.DBCon.DefaultCon);
            if (dr_search.HasRows)
            {
                while (dr_search.Read())
                {
                    L_ServerSalesDate.Text = $"{dr_search["min"]} ~ {dr_search["max"]}";
                }
            }
        }


        /// <summary>
        /// Requeries grouped totals for the picked range at the current level, shows them sorted by
        /// amount descending, and then refreshes the summary labels.
        /// </summary>
        public async Task DoSearchCategory()
        {
            var curpage = $"[{Page_gb}] {MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}";
            var sql_Check = string.Empty;
            var sql_str = string.Empty;

            if (Page_gb.Equals("category"))
            {
                B_Gb.Text = "거래처그룹";
            }
            else if (Page_gb.Equals("sname"))
            {
                B_Gb.Text = "거래처";
                // At the sname level, only rows of the category tapped earlier are counted.
                sql_str = $@"AND a.category = '{EscapeSql(Common_Datas.Search_Category)}' ";
            }

            LV_SearchCategory.SelectedItem = null;
            activityIndicator.IsRunning = true;
            // Yields so the activity indicator can render before the query starts.
            await Task.Delay(Common_Datas.Delay_msec);
            // The inner query sums quantity and rounded esum per group, with both date bounds
            // inclusive; the outer one formats them as strings with thousands separators, and
            // ordering uses the raw q_sum.
            sql_Check = $@"SELECT {Page_gb}, FORMAT(q, 0) AS qq, FORMAT(q_sum, 0) AS qq_sum FROM" +
                        $@"(SELECT a.{Page_gb}, SUM(a.quantity) AS q, SUM(ROUND(a.esum)) AS q_sum FROM e_salesstatus a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE (a.edate >= '{DP_Sdate.Date.ToString("yyyy-MM-dd")}' AND a.edate <= '{DP_Edate.Date.ToString("yyyy-MM-dd")}') " + sql_str + "GROUP BY a." + Page_gb + ")aa " +
                        $@"ORDER BY q_sum DESC ";

            DataTableReader dr = await Common_Datas.ExeSQL(curpage, sql_Check, (int)Define.DBCon.DefaultCon);
            // The list is detached and emptied; it is reattached only when rows exist, otherwise
            // it stays blank and a toast is shown.
            LV_SearchCategory.ItemsSource = null;
            M_SearchCategoryList.Clear();
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    // Str1 holds the group value and is read again by the selection handler.
                    M_SearchCategoryList.Add(new Model_Sale(dr[Page_gb].ToString(), dr["qq"].ToString(), dr["qq_sum"].ToString(), ""));
                }

                LV_SearchCategory.ItemsSource = M_SearchCategoryList;
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
            }

            // Not awaited, so the indicator can stop before the summary labels change.
            Get_DateCnt();
            activityIndicator.IsRunning = false;
        }

        private async void B_SearchCategory_Clicked(object sender, EventArgs e)
        {
            await DoSearchCategory();
        }

        /// <summary>
        /// Fills three labels: the number of groups, total quantity and total esum for the range,
        /// with IFNULL giving 0 when nothing matches; esum is not rounded here, unlike in the list
        /// query.
        /// </summary>
        public async void Get_DateCnt()
        {
            var curpage = $"[{Common_Datas.Search_Category}]1 {MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}";
            var sql_Check = string.Empty;
            var sql_str = string.Empty;

            if (Page_gb.Equals("category"))
            {
                B_Gb.Text = "거래처그룹";
            }
            else if (Page_gb.Equals("sname"))
            {
                B_Gb.Text = "거래처";
                sql_str = $@"AND category = '{EscapeSql(Common_Datas.Search_Category)}' ";
            }

            // The inner query groups by the current level, so COUNT counts groups; for example,
            // two categories with quantities 1200 and 300 give cnt 2 and q 1,500.
            sql_Check = $@"SELECT FORMAT(COUNT({Page_gb}),'#,###') AS cnt, IFNULL(FORMAT(SUM(q),'#,###'),0) AS q, IFNULL(FORMAT(SUM(esum),'#,###'),0) AS esum FROM" +
                        $@"( SELECT sname, category, SUM(quantity) AS q, SUM(esum) AS esum FROM e_salesstatus WHERE (edate >= '{DP_Sdate.Date.ToString("yyyy-MM-dd")}' AND edate <= '{DP_Edate.Date.ToString("yyyy-MM-dd")}') " + sql_str + "GROUP BY " + Page_gb + ")a ";

            DataTableReader dr = await Common_Datas.ExeSQL(curpage, sql_Check, (int)Define.DBCon.DefaultCon);
            if (dr.HasRows)
            {
                while (dr.Read())
                {
                    L_Cnt.Text = dr["cnt"].ToString();
                    L_Q.Text = dr["q"].ToString();
                    L_Sum.Text = dr["esum"].ToString();
                }
            }
        }

        /// <summary>
        /// Setting SelectedItem to null raises this event again with nothing selected, and the null
        /// check makes that second call do nothing; e.SelectedItem still refers to the tapped row.
        /// </summary>
        private async void LV_SearchCategory_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (LV_SearchCategory.SelectedItem != null)
            {
                LV_SearchCategory.SelectedItem = null;
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);

                if (Page_gb.Equals("category"))
                {
                    LV_SearchCategory.SelectedItem = null;
                    // Switching the level before requerying makes DoSearchCategory group by sname
                    // and filter by the tapped category.
                    Page_gb = "sname";

                    Common_Datas.Search_Category = (e.SelectedItem as Model_Sale).Str1;

                    await DoSearchCategory();
                }
                else if (Page_gb.Equals("sname"))
                {
                    Common_Datas.Search_Sname = (e.SelectedItem as Model_Sale).Str1;
                    // The picked dates are saved so the product page, and this page when it is
                    // built again, use the same range.
                    Common_Datas.Search_SDate = DP_Sdate.Date.ToString("yyyy-MM-dd");
                    Common_Datas.Search_EDate = DP_Edate.Date.ToString("yyyy-MM-dd");

                    await Navigation.PushAsync(new Search_SaleProduct("Search_SaleCategory"));
                }

                activityIndicator.IsRunning = false;
            }
        }

        /// <summary>
        /// Chooses the sort by the pressed button's text: name sorts only reorder rows already
        /// loaded, while quantity and amount sorts requery.
        /// </summary>
        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            var curpage = $"[{((Button)sender).Text}]1 {MethodBase.GetCurrentMethod().DeclaringType.FullName}.{MethodBase.GetCurrentMethod().Name}";
            var sql_Check = string.Empty;
            var sql_str = string.Empty;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            if (((Button)sender).Text.Equals("거래처그룹") || ((Button)sender).Text.Equals("거래처") || ((Button)sender).Text.Equals("매장명"))
            {
                if (b_category)
                {
                    // A new list is assigned each time, so M_SearchCategoryList keeps its query
                    // order.
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderByDescending(x => x.Str1).ToList();
                    b_category = false;
                }
                else
                {
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderBy(x => x.Str1).ToList();
                    b_category = true;
                }

                if (b_sname)
                {
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderByDescending(x => x.Str1).ToList();
                    b_sname = false;
                }
                else
                {
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderBy(x => x.Str1).ToList();
                    b_sname = true;
                }

                if (b_wh)
                {
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderByDescending(x => x.Str1).ToList();
                    b_wh = false;
                }
                else
                {
                    LV_SearchCategory.ItemsSource = M_SearchCategoryList.OrderBy(x => x.Str1).ToList();
                    b_wh = true;
                }
            }

            // These sorts run in SQL on the raw numbers, because the formatted qq strings would
            // sort as text.
            if (((Button)sender).Text.Equals("판매수량") || ((Button)sender).Text.Equals("판매금액"))
            {
                if (Page_gb.Equals("category"))
                {
                    B_Gb.Text = "거래처그룹";
                }
                else if (Page_gb.Equals("sname"))
                {
                    B_Gb.Text = "거래처";
                    sql_str = $@"AND a.category = '{EscapeSql(Common_Datas.Search_Category)}' ";
                }

                sql_Check = $@"SELECT {Page_gb}, FORMAT(q, 0) AS qq, FORMAT(q_sum, 0) AS qq_sum FROM" +
                            $@"(SELECT a.{Page_gb}, SUM(a.quantity) AS q, SUM(ROUND(a.esum)) AS q_sum FROM e_salesstatus a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE (a.edate >= '{DP_Sdate.Date.ToString("yyyy-MM-dd")}' AND a.edate <= '{DP_Edate.Date.ToString("yyyy-MM-dd")}') " + sql_str + "GROUP BY a." + Page_gb + ")aa ";


                if (((Button)sender).Text.Equals("판매수량"))
                {
                    // The first press sorts descending, the next ascending, and so on.
                    if (b_q)
                    {
                        sql_Check += $@" ORDER BY q desc ";
                        b_q = false;
                    }
                    else
                    {
                        sql_Check += $@" ORDER BY q ";
                        b_q = true;
                    }
                }
                else
                {
                    if (b_sum)
                    {
                        sql_Check += $@" ORDER BY q_sum desc ";
                        b_sum = false;
                    }
                    else
                    {
                        sql_Check += $@" ORDER BY q_sum ";
                        b_sum = true;
                    }
                }

                DataTableReader dr = await Common_Datas.ExeSQL(curpage, sql_Check, (int)Define.DBCon.DefaultCon);
                // Unlike DoSearchCategory, no toast is shown on an empty result and the summary
                // labels are not refreshed.
                LV_SearchCategory.ItemsSource = null;
                M_SearchCategoryList.Clear();
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        M_SearchCategoryList.Add(new Model_Sale(dr[Page_gb].ToString(), dr["qq"].ToString(), dr["qq_sum"].ToString(), ""));
                    }

                    LV_SearchCategory.ItemsSource = M_SearchCategoryList;
                }
            }

            activityIndicator.IsRunning = false;
        }

        private async void Tapped_Main(object sender, EventArgs e)
        {
            // Leaves only after the user confirms.
            var result = await DisplayAlert(Common_Datas.GetAppName, $"Main 화면으로 이동 합니다", "예", "아니요");

            if (result)
            {
                // On iOS the navigation stack is replaced with a new root at Selected_WareHouse;
                // on other platforms the current stack is popped to its root.
                if (Device.RuntimePlatform == "iOS")
                {
                    Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
            }
        }

        /// <summary>
        /// Returning true stops the default back action: at the category level the page pops
        /// itself, and at the sname level it goes back to the category list and stays on this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Page_gb.Equals("category"))
            {
                this.Navigation.PopAsync();
            }
            else if (Page_gb.Equals("sname"))
            {
                Page_gb = "category";
                // Both arguments are ignored by the handler, so nulls are acceptable here.
                B_SearchCategory_Clicked(null, null);
            }

            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears any selection left when coming back from the product page, so tapping the
            // same row fires the handler again.
            LV_SearchCategory.SelectedItem = null;
        }
    }
}
