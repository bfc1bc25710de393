/*
 * Partial page class handlers that sort a product sales list, navigate back or to the main screen,
 * and refresh the list when the page appears. Text-column buttons reorder the in-memory
 * M_SearchProdcodeList locally; the quantity and amount buttons instead rebuild a SQL query from
 * the page's pickers, dates and Page_gb mode, read up to 50 rows, and refill that same list. A set
 * of per-column boolean flags, kept on the page, alternates each column between descending and
 * ascending order on repeated clicks.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelmeZa.ModelCS;

namespace SelmeZa
{
    public partial class Search_SaleProduct : ContentPage
    {

        /// <summary>
        /// The button's Text picks the sort column, so these comparisons must match the button
        /// labels exactly; a label not listed here changes nothing and only toggles the spinner.
        /// </summary>
        private async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            // Label combining the button text with the declaring type and method name, passed as
            // the first argument to ExeSQL.
            var curpage = "[" + ((Button)sender).Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            var sql_Check = string.Empty;
            var sql_str = string.Empty;

            activityIndicator.IsRunning = true;
            // Awaiting the delay yields to the UI loop before the work starts, after the spinner
            // is switched on.
            await Task.Delay(Common_Datas.Delay_msec);

            if (((Button)sender).Text.Equals("품목명"))
            {
                // When the flag is set, the order is descending and the flag is cleared; otherwise
                // ascending and set. Two clicks therefore give descending then ascending when the
                // flag starts set.
                if (b_prodname)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Prodname).ToList();
                    b_prodname = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Prodname).ToList();
                    b_prodname = true;
                }
            }
            else if (((Button)sender).Text.Equals("브랜드"))
            {
                if (b_brand)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Brand).ToList();
                    b_brand = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Brand).ToList();
                    b_brand = true;
                }
            }
            else if (((Button)sender).Text.Equals("대분류"))
            {
                if (b_maincategory)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Maincategory).ToList();
                    b_maincategory = false;

                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Maincategory).ToList();
                    b_maincategory = true;
                }
            }
            else if (((Button)sender).Text.Equals("품목코드"))
            {
                if (b_prodcode)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Prodcode).ToList();
                    b_prodcode = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Prodcode).ToList();
                    b_prodcode = true;
                }
            }


            if (((Button)sender).Text.Equals("형태코드"))
            {
                if (b_shape)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Shape).ToList();
                    b_shape = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Shape).ToList();
                    b_shape = true;
                }
            }
            else if (((Button)sender).Text.Equals("매장명"))
            {
                if (b_sname)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Sname).ToList();
                    b_sname = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Sname).ToList();
                    b_sname = true;
                }
            }
            else if (((Button)sender).Text.Equals("거래처그룹"))
            {
                if (b_category)
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderByDescending(x => x.Category).ToList();
                    b_category = false;
                }
                else
                {
                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList.OrderBy(x => x.Category).ToList();
                    b_category = true;
                }
            }


            // These two columns are re-queried on the server instead of sorted locally, so the
            // order covers the whole date range before the 50-row limit is applied.
            if (((Button)sender).Text.Equals("판매수량") || ((Button)sender).Text.Equals("판매금액"))
            {
                // With "전체" selected, sql_str stays empty and no location filter is added.
                if (!P_SelectWH.SelectedItem.Equals("전체"))
                {
                    // Filters on warehouse only for "본사_main" outside the Search_SaleCategory
                    // mode; any other selection filters on store name. Both values pass through
                    // EscapeSql before being quoted.
                    sql_str = P_SelectWH.SelectedItem.Equals("본사_main") && !Page_gb.Equals("Search_SaleCategory") ? " AND a.warehouse = '" + EscapeSql(P_SelectWH.SelectedItem?.ToString()) + "'" : " AND a.sname = '" + EscapeSql(P_SelectWH.SelectedItem?.ToString()) + "' ";
                }

                // The inner query sums quantity and esum per prodcode within the inclusive date
                // range and builds searchstr from code, names, barcode and shape with spaces
                // removed. For example, prodcode "P01" and prodname "Red Cup" give "P01RedCup".
                // The outer query sums again and formats the totals with thousands separators,
                // giving 0 when the sum is NULL.
                sql_Check = "SELECT prodname, " +
                        "	IFNULL(FORMAT(SUM(q),'#,###'),0) AS qq, " +
                        "	IFNULL(FORMAT(SUM(q_sum),'#,###'),0) AS qq_sum, " +
                        "	brand, " +
                        "	maincategory, " +
                        "	prodcode, " +
                        "	shape, " +
                        "	sname, " +
                        "	category " +
                        "FROM( " +
                        "	SELECT " +
                        "	b.prodname, " +
                        "	SUM(a.quantity) AS q, " +
                        "	SUM(a.esum) AS q_sum, " +
                        "	b.brand, " +
                        "	b.maincategory, " +
                        "	b.prodcode, " +
                        "	b.shape, " +
                        "	a.sname, " +
                        "	a.category, " +
                        "	REPLACE(CONCAT(IFNULL(b.prodcode, ''), IFNULL(b.prodname, ''), IFNULL(b.koreaname, ''), IFNULL(b.barcode, ''), IFNULL(b.shape, '')), ' ', '') AS searchstr " +
                        "	FROM e_salesstatus a " +
                        "	LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                        "	WHERE (a.edate >= '" + DP_Sdate.Date.ToString("yyyy-MM-dd") + "' " +
                        "	AND a.edate <= '" + DP_Edate.Date.ToString("yyyy-MM-dd") + "') ";

                // Page_gb decides the outer filter: free-text LIKE on searchstr, a main category,
                // none, or a fixed store name. In the Search_SaleCategory mode, sql_str is not
                // appended, so the picker filter is replaced by Common_Datas.Search_Sname.
                if (Page_gb.Equals("Search_SaleProduct"))
                {
                    sql_Check += sql_str +
                        " GROUP BY b.prodcode )a " +
                        "WHERE searchstr LIKE '%" + EscapeSql(E_SearchStr.Text) + "%' " +
                        "GROUP BY prodcode ";

                }
                else if (Page_gb.Equals("Search_SaleBrandMainCategory"))
                {
                    sql_Check += sql_str +
                        " GROUP BY b.prodcode )a " +
                        "WHERE maincategory = '" + EscapeSql(Common_Datas.Search_MainCategory) + "' " +
                        "GROUP BY prodcode ";

                }
                else if (Page_gb.Equals("Search_SaleDays"))
                {
                    sql_Check += sql_str +
                        " GROUP BY b.prodcode )a " +
                        "GROUP BY prodcode ";
                }
                else if (Page_gb.Equals("Search_SaleCategory"))
                {
                    sql_Check += " AND a.sname = '" + EscapeSql(Common_Datas.Search_Sname) + "' " +
                        " GROUP BY b.prodcode )a " +
                        "GROUP BY prodcode ";
                }

                // Uses the same flag alternation as the local sorts, but appends ORDER BY to the
                // query instead.
                if (((Button)sender).Text.Equals("판매수량"))
                {
                    if (b_q)
                    {
                        sql_Check += " ORDER BY q DESC ";
                        b_q = false;
                    }
                    else
                    {
                        sql_Check += " ORDER BY q ";
                        b_q = true;
                    }
                }
                else if (((Button)sender).Text.Equals("판매금액"))
                {
                    if (b_sum)
                    {
                        sql_Check += " ORDER BY q_sum DESC ";
                        b_sum = false;
                    }
                    else
                    {
                        sql_Check += " ORDER BY q_sum ";
                        b_sum = true;
                    }
                }
                // Only the first 50 rows after ordering are returned, so ascending and descending
                // clicks can show different products.
                sql_Check += " Limit 50 ";

                var datatableReader = await Common_Datas.ExeSQL(curpage, sql_Check, (int)Define.DBCon.DefaultCon);

                // Detaching the source before clearing the list means the ListView never holds a
                // list that is being emptied. If the query returns no rows, ItemsSource stays null
                // and the list stays empty.
                LV_SearchProdcode.ItemsSource = null;

                M_SearchProdcodeList.Clear();

                if (datatableReader.HasRows)
                {
                    while (datatableReader.Read())
                    {
                        // Column values are converted with ToString, so qq and qq_sum arrive as
                        // already formatted text such as "1,234".
                        M_SearchProdcodeList.Add(new Model_SaleProdcode(
                            datatableReader["prodname"].ToString(),
                            datatableReader["qq"].ToString(),
                            datatableReader["qq_sum"].ToString(),
                            datatableReader["brand"].ToString(),
                            datatableReader["maincategory"].ToString(),
                            datatableReader["prodcode"].ToString(),
                            datatableReader["shape"].ToString(),
                            datatableReader["sname"].ToString(),
                            datatableReader["category"].ToString()
                            ));
                    }

                    LV_SearchProdcode.ItemsSource = M_SearchProdcodeList;
                }
            }

            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Doubles backslashes before quotes so inserted quote characters are not altered
        /// afterwards. For example, O'Neil becomes O''Neil and a\b becomes a\\b. Null input returns
        /// null, which string concatenation turns into an empty value inside the quotes.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        private async void Tapped_Main(object sender, EventArgs e)
        {
            // Navigation happens only after the user confirms the alert.
            var GetAnswer = await DisplayAlert(Common_Datas.GetAppName, "Main 화면으로 이동 합니다", "예", "아니요");
            if (GetAnswer)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    // On iOS, the whole navigation stack is replaced by a new NavigationPage
                    // rooted at Selected_WareHouse with the stored warehouse. Other platforms pop
                    // back to the existing root page.
                    Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));
                }
                else
                {
                    await Navigation.PopToRootAsync();
                }
            }
        }

        /// <summary>
        /// Returning true marks the hardware back press as handled, so the page is popped only
        /// through the queued PopAsync on the main thread.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () => {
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

            // Clearing the selection lets the same row be selected again after returning to this
            // page.
            LV_SearchProdcode.SelectedItem = null;

            // A non-empty stored barcode replaces the search text before the reload, so the data
            // request below uses it.
            if (string.IsNullOrEmpty(Common_Datas.Selected_Barcode) == false)
            {
                E_SearchStr.Text = Common_Datas.Selected_Barcode;
            }

            // Reloads the list every time the page appears, including when it is returned to from
            // a pushed page.
            Get_ProdcodeData();
        }

    }

}
