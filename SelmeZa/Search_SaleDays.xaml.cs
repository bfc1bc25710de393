/*
 * Shows daily sales totals for a date range and one warehouse or store, read from the
 * e_salesstatus table through Common_Datas.ExeSQL. The constructor fills the pickers from the
 * shared Common_Datas search state. A search fills M_SelectedDaysList and the list view, then
 * calls Get_DateCnt for the range totals. The column buttons reorder the list, either in memory or
 * by running the query again. Tapping a day stores it as both ends of the shared search range and
 * opens Search_SaleProduct.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Convert;
using static System.Reflection.MethodBase;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_SaleDays : ContentPage
    {
        /// <summary>
        /// Day rows from the latest search or server-side sort; each row holds the date, day name,
        /// quantity and amount as strings.
        /// </summary>
        public ObservableCollection<Model_Sale> M_SelectedDaysList = new ObservableCollection<Model_Sale>();
        /// <summary>
        /// Sort-direction toggles, one per column button; each flips on every tap of its button.
        /// </summary>
        public bool b_date, b_week, b_q, b_sum;

        public Search_SaleDays()
        {
            InitializeComponent();

            // Both calls fill controls from shared state; Get_SalesDate is async void, so it runs
            // on without being awaited here.
            Get_SalesDate();
            Get_WarehouseName();

            DateTime maxdate = new DateTime(DateTime.Today.Year, 1, 31);
            DP_Sdate.MaximumDate = maxdate;
            DP_Edate.MaximumDate = maxdate;

            // These later assignments replace the January limit, so today is the latest date
            // either picker accepts.
            DP_Sdate.MaximumDate = DateTime.Today;
            DP_Edate.MaximumDate = DateTime.Today;

            // The range comes from the shared search state, so it is kept between page instances
            // and may be set by other pages.
            DP_Sdate.Date = Convert.ToDateTime(Common_Datas.Search_SDate);
            DP_Edate.Date = Convert.ToDateTime(Common_Datas.Search_EDate);

            // DynamicResource
            Resources["DynamicColor"] = (Color)Application.Current.Resources["SaleColor1"];
        }

        private static string EscapeSql(string value)
        {
            // Backslashes are doubled first, then single quotes, so "O'Neil" becomes "O''Neil" and
            // "a\b" becomes "a\\b"; a null input returns null.
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        public async void Get_SalesDate()
        {
            // The label's text at this point is whatever the XAML set, since the query below has
            // not yet replaced it.
            var curpage = "[" + L_ServerSalesDate.Text + "] " + GetCurrentMethod().DeclaringType.FullName + "." + GetCurrentMethod().Name;

            // An aggregate with no GROUP BY returns one row, so the loop below sets the label once
            // to "min ~ max".
            var strQuery = @"SELECT DATE_FORMAT(MIN(edate), '%Y-%m-%d') AS min, DATE_FORMAT(MAX(edate), '%Y-%m-%d') AS max " +
                            "FROM e_salesstatus ";

            using (var reader = await Common_Datas.ExeSQL(curpage, strQuery, (int)Define.DBCon.DefaultCon))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        L_ServerSalesDate.Text = reader["min"].ToString() + " ~ " + reader["max"].ToString();
                    }
                }
            }
        }

        public void Get_WarehouseName()
        {
            // For the "일반" group the picker lists every name from LoginPage.G_Snames; other groups
            // see only the stored Search_WH.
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

        private async void B_SearchDays_Clicked(object sender, EventArgs e)
        {
            // The log label uses the picker's current selection.
            var curpage = "[" + P_SelectWH.SelectedItem + "] " + GetCurrentMethod().DeclaringType.FullName + "." + GetCurrentMethod().Name;

            string strQuery = string.Empty;
            string add_str = string.Empty;

            // The selection is cleared first so the ItemSelected handler does not act on a stale
            // row.
            LV_SearchDays.SelectedItem = null;
            activityIndicator.IsRunning = true;
            // Awaiting the delay yields to the UI loop, giving the indicator a chance to show
            // before the query runs.
            await Task.Delay(Common_Datas.Delay_msec);

            // The choice is stored in shared state, so Get_DateCnt and later pages filter by the
            // same value.
            Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();
            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                // "본사_main" filters on the warehouse column and any other name filters on sname;
                // "전체" adds no filter.
                add_str = P_SelectWH.SelectedItem.Equals("본사_main") ? "AND a.warehouse = '" + EscapeSql(Common_Datas.Search_WH) + "'" : "AND a.sname = '" + EscapeSql(Common_Datas.Search_WH) + "'";
            }

            // Rows are grouped per day over an inclusive range, newest first. Sums come back
            // already formatted as text, with 0 when a sum is null. DAYOFWEEK returns 1 for Sunday
            // through 7 for Saturday, and the CASE turns each number into a day name.
            strQuery = "SELECT DATE_FORMAT(a.edate, '%Y-%m-%d') AS edate, IFNULL(FORMAT(SUM(a.quantity),'#,###'),0) AS q, IFNULL(FORMAT(SUM(a.esum),'#,###'),0) AS q_sum, " +
                        "CASE DAYOFWEEK(DATE_FORMAT(edate, '%Y-%m-%d')) WHEN '1' THEN '일' WHEN '2' THEN '월' WHEN '3' THEN '화' WHEN '4' THEN '수' WHEN '5' THEN '목' WHEN '6' THEN '금' WHEN '7' THEN '토' END AS week " +
                        "FROM e_salesstatus a LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                        "WHERE (a.edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND a.edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " +
                        add_str + " GROUP BY a.edate ORDER BY a.edate DESC ";

            using (var reader = await Common_Datas.ExeSQL(curpage, strQuery, (int)Define.DBCon.DefaultCon))
            {
                // The source is detached before the shared list is cleared and refilled, then set
                // again only when rows arrived.
                LV_SearchDays.ItemsSource = null;
                M_SelectedDaysList.Clear();
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        M_SelectedDaysList.Add(new Model_Sale(reader["edate"].ToString(), reader["week"].ToString(), reader["q"].ToString(), reader["q_sum"].ToString()));
                    }
                    LV_SearchDays.ItemsSource = M_SelectedDaysList;
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
                }
            }

            // Get_DateCnt is not awaited, so it reads the pickers and Search_WH as they are right
            // after this search.
            Get_DateCnt();

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Fills the count, quantity and amount labels with totals for the whole range, using the
        /// same warehouse or store filter as the day list.
        /// </summary>
        public async void Get_DateCnt()
        {
            // 현재 Page 경로 + 현재 메소드명 구하기
            var curpage = "[" + P_SelectWH.SelectedItem + "] " + GetCurrentMethod().DeclaringType.FullName + "." + GetCurrentMethod().Name;

            string strQuery = string.Empty;
            string whstr = string.Empty;

            if (!P_SelectWH.SelectedItem.Equals("전체"))
            {
                whstr = P_SelectWH.SelectedItem.Equals("본사_main") ? "AND warehouse = '" + EscapeSql(Common_Datas.Search_WH) + "'" : "AND sname = '" + EscapeSql(Common_Datas.Search_WH) + "'";
            }

            // COUNT(prodcode) counts the sales rows in the range that have a product code, and the
            // sums add their quantity and amount.
            strQuery = "SELECT FORMAT(COUNT(prodcode),'#,###') AS cnt, IFNULL(FORMAT(SUM(q),'#,###'),0) AS q, IFNULL(FORMAT(SUM(esum),'#,###'),0) AS esum FROM( " +
                        "SELECT prodcode, quantity AS q, esum AS esum FROM e_salesstatus " +
                        "WHERE (edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " + whstr + " )a ";

            using (var reader = await Common_Datas.ExeSQL(curpage, strQuery, (int)Define.DBCon.DefaultCon))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        L_Cnt.Text = reader["cnt"].ToString();
                        L_Q.Text = reader["q"].ToString();
                        L_Sum.Text = reader["esum"].ToString();
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("해당 조건의 데이터가 없습니다.");
                }
            }

            // This also hides the indicator, and so does the search handler; both do it after
            // their own query.
            activityIndicator.IsRunning = false;
        }

        private async void LV_SearchDays_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (LV_SearchDays.SelectedItem != null)
            {
                // The row is deselected at once so the same day can be tapped again. The handler
                // runs again for this reset, but the null check stops it, while e still holds the
                // tapped row.
                LV_SearchDays.SelectedItem = null;
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);

                // Start and end are both set to the tapped day, so the product page covers that
                // single date.
                Common_Datas.Search_SDate = ((Model_Sale)e.SelectedItem).Str1;
                Common_Datas.Search_EDate = ((Model_Sale)e.SelectedItem).Str1;

                // The page name is passed to Search_SaleProduct as its constructor argument.
                await Navigation.PushAsync(new Search_SaleProduct("Search_SaleDays"));
                activityIndicator.IsRunning = false;
            }
        }

        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            var curpage = "[" + ((Button)sender).Text + "] " + GetCurrentMethod().DeclaringType.FullName + "." + GetCurrentMethod().Name;

            string strQuery = string.Empty;
            string add_str = string.Empty;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Date and day sorts reorder the rows already loaded; ToList gives a new sorted list,
            // so M_SelectedDaysList keeps its order. The first tap sorts ascending. Dates are
            // "yyyy-MM-dd" text, so text order matches date order.
            if (((Button)sender).Text.Equals("날짜"))
            {
                if (b_date)
                {
                    LV_SearchDays.ItemsSource = M_SelectedDaysList.OrderByDescending(x => x.Str1).ToList();
                    b_date = false;
                }
                else
                {
                    LV_SearchDays.ItemsSource = M_SelectedDaysList.OrderBy(x => x.Str1).ToList();
                    b_date = true;
                }
            }
            else if (((Button)sender).Text.Equals("요일"))
            {
                if (b_week)
                {
                    LV_SearchDays.ItemsSource = M_SelectedDaysList.OrderByDescending(x => x.Str2).ToList();
                    b_week = false;
                }
                else
                {
                    LV_SearchDays.ItemsSource = M_SelectedDaysList.OrderBy(x => x.Str2).ToList();
                    b_week = true;
                }
            }

            // Quantity and amount sorts are done by the server on the unformatted sums, and only
            // the outer select formats them.
            if (((Button)sender).Text.Equals("판매수량") || ((Button)sender).Text.Equals("판매금액"))
            {
                // The sort searches again with the pickers as they are now, as the search does.
                Common_Datas.Search_WH = P_SelectWH.SelectedItem.ToString();
                if (!P_SelectWH.SelectedItem.Equals("전체"))
                {
                    add_str = P_SelectWH.SelectedItem.Equals("본사_main") ? "AND a.warehouse = '" + EscapeSql(Common_Datas.Search_WH) + "'" : "AND a.sname = '" + EscapeSql(Common_Datas.Search_WH) + "'";
                }

                // Amounts are rounded per row before summing, and FORMAT(x, 0) gives whole numbers
                // with group separators.
                strQuery = "SELECT edate, FORMAT(q, 0) as qq, FORMAT(q_sum, 0) as qq_sum, week FROM( " +
                            "SELECT DATE_FORMAT(a.edate, '%Y-%m-%d') AS edate, SUM(a.quantity) AS q, SUM(ROUND(a.esum)) AS q_sum, " +
                            "CASE DAYOFWEEK(DATE_FORMAT(edate, '%Y-%m-%d')) WHEN '1' THEN '일' WHEN '2' THEN '월' WHEN '3' THEN '화' WHEN '4' THEN '수' WHEN '5' THEN '목' WHEN '6' THEN '금' WHEN '7' THEN '토' END AS week " +
                            "FROM e_salesstatus a LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                            "WHERE (a.edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' AND a.edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') " +
                            add_str + " GROUP BY a.edate)aa ";
                // Unlike the date sorts, the first tap here orders descending, since the flag
                // starts false.
                if (((Button)sender).Text.Equals("판매수량"))
                {
                    if (b_q)
                    {
                        strQuery += "ORDER BY q ";
                        b_q = false;
                    }
                    else
                    {
                        strQuery += "ORDER BY q DESC ";
                        b_q = true;
                    }
                }
                else if (((Button)sender).Text.Equals("판매금액"))
                {
                    if (b_sum)
                    {
                        strQuery += "ORDER BY q_sum ";
                        b_sum = false;
                    }
                    else
                    {
                        strQuery += "ORDER BY q_sum DESC ";
                        b_sum = true;
                    }
                }

                // The list is refilled from this query, so later date or day sorts work on these
                // rows.
                using (var reader = await Common_Datas.ExeSQL(curpage, strQuery, (int)Define.DBCon.DefaultCon))
                {
                    LV_SearchDays.ItemsSource = null;
                    M_SelectedDaysList.Clear();
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            M_SelectedDaysList.Add(new Model_Sale(reader["edate"].ToString(), reader["week"].ToString(), reader["qq"].ToString(), reader["qq_sum"].ToString()));
                        }
                        LV_SearchDays.ItemsSource = M_SelectedDaysList;
                    }
                }
            }

            activityIndicator.IsRunning = false;
        }

        private async void Tapped_Main(object sender, EventArgs e)
        {
            // Only a confirmed "예" answer leaves the page.
            if (await DisplayAlert(Common_Datas.GetAppName, "Main 화면으로 이동 합니다", "예", "아니요"))
            {
                if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
                {
                    // On iOS the whole navigation stack is replaced by a new NavigationPage rooted
                    // at the warehouse page for Common_Datas.Selected_WH. Other platforms pop back
                    // to the existing root.
                    Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, and the page then pops itself on the
        /// main thread.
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
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears any highlighted row when coming back from the product page, so the same day
            // can be opened again.
            LV_SearchDays.SelectedItem = null;
        }
    }
}
