/*
 * Shows the open stock-correction rows for the selected warehouse and brand, lets the user sort
 * them, open a row, add one, or close the brand for good. Each time the page appears or is pulled
 * to refresh, Insert_Fix_Q runs first and, if no open b_fix_q rows exist, fills them with a stored
 * procedure call. Get_Fix_Q then reads those rows into fixqList and binds them to LV_FixqList. The
 * sort handler either reorders fixqList in memory or re-queries it with an ORDER BY, keeping one
 * direction flag per column. B_End_Clicked marks the brand's rows finished in two tables and moves
 * on to Selected_StockList.
 */
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Linq;
using MySqlConnector;
using System.Reflection;
using BarcodeScanner.Mobile;
using SelmeZa.CustomCS;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Selected_FixList : ContentPage
    {
        /// <summary>
        /// Per-column direction flags, flipped on every tap of the matching sort button, so the
        /// next tap sorts the other way.
        /// </summary>
        public bool b_prodname = false;
        public bool b_barcode = false;
        public bool b_server = false;
        public bool b_wh = false;
        public bool b_cq = false;
        public bool b_q = false;
        public bool b_worker = false;
        public bool b_c = false;
        /// <summary>
        /// Brand is compared with "전체" throughout; on that value no brand condition is added to the
        /// reading queries.
        /// </summary>
        public string Brand = string.Empty;
        public string Maincategory = string.Empty;

        /// <summary>
        /// Rows currently bound to the list, rebuilt by Get_Fix_Q and by the numeric sorts and
        /// reordered in place by the name and barcode sorts.
        /// </summary>
        public List<Model_StockSearchBM> fixqList = new List<Model_StockSearchBM>();

        public Selected_FixList(string p_brand, string p_maincategory)
        {
            InitializeComponent();

            Brand = p_brand;
            Maincategory = p_maincategory;

            // Copies the application-level ButColor3 into this page's DynamicColor resource, so
            // the page's elements that use it take that color.
            Resources["DynamicColor"] = (Color)Xamarin.Forms.Application.Current.Resources["ButColor3"];
            L_Brand.Text = Brand;
            L_Maincategory.Text = Maincategory;

            // Pull-to-refresh runs the same build-then-read sequence as OnAppearing.
            LV_FixqList.RefreshCommand = new Command(async () =>
            {
                // The list is read once Insert_Fix_Q has built it.
                await Insert_Fix_Q();
                Get_Fix_Q();
                // Clears the refresh spinner once the reload has been started.
                LV_FixqList.IsRefreshing = false;
            });
        }

        /// <summary>
        /// Escapes a value with MySqlHelper before it is spliced into SQL text; null becomes an
        /// empty string, so callers can pass unset fields.
        /// </summary>
        private static string SqlText(string value)
        {
            return MySqlHelper.EscapeString(value ?? string.Empty);
        }

        /// <summary>
        /// Makes sure open correction rows exist before Get_Fix_Q reads them; it only writes when
        /// none are found.
        /// </summary>
        public async Task Insert_Fix_Q()
        {
            // Label passed to ExeSQL, made from the warehouse, a step number (1, 2 or 3 in this
            // method) and the method name, so each query of the method is told apart.
            string curpage = "[" + Common_Datas.Selected_WH + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            string str_sql = string.Empty;

            // Starts the spinner only if nothing else has, then waits Common_Datas.Delay_msec
            // before querying.
            if (activityIndicator.IsRunning == false)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);
            }

            if (Brand.Equals("전체") == false)
            {
                str_sql = " brand = '" + SqlText(Brand) + "' AND ";
            }

            // The query only tests whether any open (end_gb = 0) rows exist; GROUP BY brand just
            // reduces the row count, and only HasRows is used.
            sql_str = "SELECT * FROM b_fix_q WHERE " + str_sql + " end_gb = 0 and warehouse = '" + SqlText(Common_Datas.Selected_WH) + "' GROUP BY brand ";

            DataTableReader dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

            // No open rows means this warehouse and brand have not been prepared yet, so the
            // stored procedure is called once to create them.
            if (dataTableReader.HasRows == false)
            {
                // Four procedure modes are chosen: one pair for the "본사_main" warehouse and one
                // for any other, each split by whether Brand is "전체".
                if (Common_Datas.Selected_WH.Equals("본사_main"))
                {
                    if (Brand.Equals("전체"))
                    { 
                        sql_str = "CALL `Torrizo_Cal2`('torrizo_fixq_main_all', '" + SqlText(Common_Datas.Selected_WH) + "', '" + SqlText(Brand) + "', '', '', '', '', '', '', '') ";
                    }
                    else
                    { 
                        sql_str = "CALL `Torrizo_Cal2`('torrizo_fixq_main', '" + SqlText(Common_Datas.Selected_WH) + "', '" + SqlText(Brand) + "', '', '', '', '', '', '', '') ";
                    }
                }
                else
                {
                    if (Brand.Equals("전체"))
                    { 
                        sql_str = "CALL `Torrizo_Cal2`('torrizo_fixq_all', '" + SqlText(Common_Datas.Selected_WH) + "', '" + SqlText(Brand) + "', '', '', '', '', '', '', '') ";
                    }
                    else
                    {
                        sql_str = "CALL `Torrizo_Cal2`('torrizo_fixq', '" + SqlText(Common_Datas.Selected_WH) + "', '" + SqlText(Brand) + "', '', '', '', '', '', '', '') ";
                    }
                }

                curpage = "[" + Common_Datas.Selected_WH + "]2 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

                // After the procedure runs, open b_warehouse_q rows for this brand and warehouse
                // are set to end_gb = 1, and the step is logged.
                sql_str = "UPDATE b_warehouse_q SET end_gb = 1 WHERE end_gb = 0 AND brand = '" + SqlText(Brand) + "' AND warehouse = '" + SqlText(Common_Datas.Selected_WH) + "' ";

                curpage = "[" + Common_Datas.Selected_WH + "]3 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_warehouse_q 1차완료", null, null);
            }

            // Stops the spinner whether or not the creation branch ran.
            activityIndicator.IsRunning = false;
        }
        /// <summary>
        /// Loads the open rows into fixqList and decides whether the final-completion button is
        /// shown.
        /// </summary>
        public async void Get_Fix_Q()
        {
            string curpage = "[" + Common_Datas.Selected_WH + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            bool end_gb = true;
            string str_sql = string.Empty;

            if (activityIndicator.IsRunning == false)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);
            }

            if (Brand.Equals("전체") == false)
            {
                str_sql = " a.brand = '" + SqlText(Brand) + "' AND ";
            }

            // Computes two derived columns: cq = server_q − wh_q (10 and 7 give 3) and c_price =
            // price·server_q − price·quantity (price 1000, server_q 10, quantity 8 give 2000).
            // Rows are ordered by a.wdate.
            sql_str = "SELECT a.idx, a.server_q, a.wh_q, (a.server_q - wh_q) AS cq, a.quantity, a.prodcode, b.barcode, b.prodname, a.worker, ((b.price*a.server_q) - (b.price*a.quantity)) AS c_price FROM b_fix_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE a.end_gb = 0 AND " + str_sql + " a.warehouse = '" + SqlText(Common_Datas.Selected_WH) + "' ORDER BY a.wdate ";

            DataTableReader dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

            // Unbinds the list before clearing fixqList, so the view is not left holding the list
            // while it is emptied and refilled.
            LV_FixqList.ItemsSource = null;
            fixqList.Clear();

            if (dataTableReader.HasRows)
            {
                while (dataTableReader.Read())
                {
                    // Rows whose worker is "Server" are left out of the view but still go through
                    // the "X" check below.
                    if (dataTableReader["worker"].ToString().Equals("Server") == false)
                    {
                        fixqList.Add(new Model_StockSearchBM(
                            "전산비교후"
                            , dataTableReader["idx"].ToString()
                            , dataTableReader["prodname"].ToString()
                            , dataTableReader["barcode"].ToString()
                            , dataTableReader["server_q"].ToString()
                            , dataTableReader["wh_q"].ToString()
                            , dataTableReader["cq"].ToString()
                            , dataTableReader["quantity"].ToString()
                            , dataTableReader["worker"].ToString()
                            , dataTableReader["c_price"].ToString()
                            ));
                    }

                    // Any row with worker "X" hides B_End; it is shown only when no such row was
                    // read.
                    if (dataTableReader["worker"].ToString().Equals("X"))
                    {
                        end_gb = false;
                    }
                }

                LV_FixqList.ItemsSource = fixqList;

                // With no rows at all, ItemsSource stays null and B_End keeps its previous
                // visibility.
                if (end_gb == false)
                {
                    B_End.IsVisible = false;
                }
                else
                {
                    B_End.IsVisible = true;
                }
            }

            activityIndicator.IsRunning = false;

            // b_comp is a shared flag on Common_Datas; when set, it is cleared first so the alert
            // and the pop back happen only once.
            if (Common_Datas.b_comp == true)
            {
                Common_Datas.b_comp = false;
                await DisplayAlert(Common_Datas.GetAppName, "전산 비교가 완료되었습니다.", "확인");
                await Navigation.PopAsync();
            }
        }

        /// <summary>
        /// Clears the selection so the same row can be tapped again, then opens Update_Fix with the
        /// row's Str1.
        /// </summary>
        async void LV_FixqList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                LV_FixqList.SelectedItem = null;
                await Navigation.PushAsync(new Update_Fix(((Model_StockSearchBM)e.SelectedItem).Str1));
            }
        }
        /// <summary>
        /// Button text picks the column: name and barcode sort fixqList in memory on Str2 and Str3,
        /// and the five quantity and amount columns re-query the database so the server orders
        /// them.
        /// </summary>
        async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            string curpage = "[" + ((Button)sender).Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            string str_sql = string.Empty;
            bool end_gb = true;

            if (activityIndicator.IsRunning == false)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(Common_Datas.Delay_msec);
            }

            // For the in-memory sorts a false flag sorts ascending and sets the flag; the next tap
            // sorts descending and clears it.
            if (((Button)sender).Text.Equals("품목명"))
            {
                if (b_prodname == true)
                {
                    LV_FixqList.ItemsSource = fixqList.OrderByDescending(x => x.Str2).ToList();
                    b_prodname = false;
                }
                else
                {
                    LV_FixqList.ItemsSource = fixqList.OrderBy(x => x.Str2).ToList();
                    b_prodname = true;
                }
            }
            else if (((Button)sender).Text.Equals("바코드"))
            {
                if (b_barcode == true)
                {
                    LV_FixqList.ItemsSource = fixqList.OrderByDescending(x => x.Str3).ToList();
                    b_barcode = false;
                }
                else
                {
                    LV_FixqList.ItemsSource = fixqList.OrderBy(x => x.Str3).ToList();
                    b_barcode = true;
                }
            }

            // These columns are held in fixqList as strings from ToString, so they are sorted by
            // an ORDER BY in SQL instead.
            if (((Button)sender).Text.Equals("전산수량")
                || ((Button)sender).Text.Equals("실사수량")
                || ((Button)sender).Text.Equals("차이수량")
                || ((Button)sender).Text.Equals("확정수량")
                || ((Button)sender).Text.Equals("금액차이"))
            {
                if (Brand.Equals("전체") == false)
                {
                    str_sql = " a.brand =  '" + SqlText(Brand) + "' AND ";
                }

                // Same columns as Get_Fix_Q, but the "Server" rows are left out in SQL (NULL
                // workers kept), and the subquery alias lets ORDER BY name cq and c_price
                // directly.
                sql_str = "SELECT * FROM( SELECT a.idx, a.server_q, a.wh_q, (a.server_q - wh_q) AS cq, a.quantity, a.prodcode, b.barcode, b.prodname, a.worker, ((b.price*a.server_q) - (b.price*a.quantity)) as c_price FROM b_fix_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE a.end_gb = 0 AND (a.worker <> 'Server' OR a.worker IS NULL) AND " + str_sql + " a.warehouse = '" + SqlText(Common_Datas.Selected_WH) + "')a ";

                // Here the direction runs the other way: a false flag orders DESC and sets the
                // flag, so the first tap on 전산수량 shows the largest server_q first.
                if (((Button)sender).Text.Equals("전산수량"))
                {
                    if (b_server == true)
                    {
                        sql_str += "ORDER BY server_q ";
                        b_server = false;
                    }
                    else
                    {
                        sql_str += "ORDER BY server_q DESC ";
                        b_server = true;
                    }
                }
                else if (((Button)sender).Text.Equals("실사수량"))
                {
                    if (b_wh == true)
                    {
                        sql_str += "ORDER BY wh_q ";
                        b_wh = false;
                    }
                    else
                    {
                        sql_str += "ORDER BY wh_q DESC ";
                        b_wh = true;
                    }
                }
                else if (((Button)sender).Text.Equals("차이수량"))
                {
                    if (b_cq == true)
                    {
                        sql_str += "ORDER BY cq ";
                        b_cq = false;
                    }
                    else
                    {
                        sql_str += "ORDER BY cq DESC ";
                        b_cq = true;
                    }
                }
                else if (((Button)sender).Text.Equals("확정수량"))
                {
                    if (b_q == true)
                    {
                        sql_str += "ORDER BY quantity ";
                        b_q = false;
                    }
                    else
                    {
                        sql_str += "ORDER BY quantity DESC ";
                        b_q = true;
                    }
                }
                else if (((Button)sender).Text.Equals("금액차이"))
                {
                    if (b_c == true)
                    {
                        sql_str += "ORDER BY c_price ";
                        b_c = false;
                    }
                    else
                    {
                        sql_str += "ORDER BY c_price DESC ";
                        b_c = true;
                    }
                }

                // Rebuilds fixqList from the sorted result and sets B_End as Get_Fix_Q does, but
                // with no worker check since SQL already left those rows out.
                DataTableReader dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

                LV_FixqList.ItemsSource = null;
                fixqList.Clear();

                if (dataTableReader.HasRows)
                {
                    while (dataTableReader.Read())
                    {
                        fixqList.Add(new Model_StockSearchBM(
                            "전산비교후"
                            , dataTableReader["idx"].ToString()
                            , dataTableReader["prodname"].ToString()
                            , dataTableReader["barcode"].ToString()
                            , dataTableReader["server_q"].ToString()
                            , dataTableReader["wh_q"].ToString()
                            , dataTableReader["cq"].ToString()
                            , dataTableReader["quantity"].ToString()
                            , dataTableReader["worker"].ToString()
                            , dataTableReader["c_price"].ToString()
                            ));

                        if (dataTableReader["worker"].ToString().Equals("X"))
                        {
                            end_gb = false;
                        }
                    }

                    LV_FixqList.ItemsSource = fixqList;

                    if (end_gb == false)
                    {
                        B_End.IsVisible = false;
                    }
                    else
                    {
                        B_End.IsVisible = true;
                    }
                }
            }

            // Clears the spinner also when the button matched none of the columns.
            activityIndicator.IsRunning = false;
        }

        /// <summary>
        /// Disables the add button so repeated taps cannot push several Insert_Fix pages;
        /// OnAppearing enables it again on return.
        /// </summary>
        void Add_Clicked(System.Object sender, System.EventArgs e)
        {
            B_PAdd.IsEnabled = false;
            Navigation.PushAsync(new Insert_Fix(Brand, Maincategory));
        }

        /// <summary>
        /// B_End stays disabled from the first tap until the dialog is answered and any updates
        /// finish, so a second tap cannot start another run.
        /// </summary>
        async void B_End_Clicked(object sender, EventArgs e)
        {
            string curpage = "[" + ((Button)sender).Text + "]1 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string sql_str = string.Empty;
            B_End.IsEnabled = false;

            // The completion cannot be undone, so nothing is written unless the user confirms.
            var answer = await DisplayAlert(Common_Datas.GetAppName, "최종 완료를 합니다.(최종 완료 후 수정 불가)", "확인", "취소");

            if (answer == true)
            {
                // Closes this brand's open b_fix_q rows for the warehouse, then its
                // b_maincategorylist rows, logging after each update.
                sql_str = "UPDATE b_fix_q SET end_gb = 1 WHERE end_gb = 0 AND warehouse = '" + SqlText(Common_Datas.Selected_WH) + "' AND brand = '" + SqlText(Brand) + "' ";

                DataTableReader dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);
                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_fix_q 최종완료 / " + Brand, null, null);

                sql_str = "UPDATE b_maincategorylist SET end_gb = 1 WHERE end_gb = 0 AND warehouse = '" + SqlText(Common_Datas.Selected_WH) + "' AND brand = '" + SqlText(Brand) + "' ";
                curpage = "[" + ((Button)sender).Text + "]2 " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
                dataTableReader = await Common_Datas.ExeSQL(curpage, sql_str, (int)Define.DBCon.DefaultCon);

                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_maincategorylist 최종완료 / " + Brand, null, null);

                // Goes forward to Selected_StockList instead of popping back to the previous page.
                await Navigation.PushAsync(new Selected_StockList());
            }

            B_End.IsEnabled = true;
        }

        /// <summary>
        /// Returning true stops the default back handling; the pop is queued on the main thread
        /// instead.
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

        /// <summary>
        /// Runs on first display and again on return from Update_Fix or Insert_Fix, so changes made
        /// there show up in the list.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Insert_Fix_Q is awaited so rows exist before Get_Fix_Q reads them.
            await Insert_Fix_Q();
            Get_Fix_Q();
            B_PAdd.IsEnabled = true;
        }
    }
}
