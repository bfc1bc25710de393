/*
 * Loads finished stock entries for the selected warehouse, grouped by day and brand, and shows
 * them in a list. Tapping a row opens Complete_FixList for that row. The query starts from the
 * constructor without being awaited, so the list fills after the page is built. Selection is
 * cleared on tap and again when the page reappears, so the same row can be picked again.
 */
using SelmeZa.ModelCS;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_LastStockList : ContentPage
    {
        public List<Model_StockSearchBM> LastStockList = new List<Model_StockSearchBM>();

        public Search_LastStockList()
        {
            InitializeComponent();

            // Not awaited, so rows arrive asynchronously after the constructor returns.
            Get_LastStockList();

            Resources["DynamicColor"] = Application.Current.Resources["ButColor3"];
        }

        public async void Get_LastStockList()
        {
            // A label made of the bracketed warehouse plus the reflected type and method name,
            // passed to ExeSQL together with the query.
            string sql_info = "[" + Common_Datas.Selected_WH + "] " + System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodInfo.GetCurrentMethod().Name;

            // A null warehouse becomes empty, and backslashes and single quotes are doubled so the
            // value stays inside the quoted literal: O'Neil becomes O''Neil.
            string wh = (Common_Datas.Selected_WH ?? "").Replace("\\", "\\\\").Replace("'", "''");

            // Returns one row per day and brand where end_gb is 1, with that group's main
            // categories comma-joined (A and B give "A,B"), newest day first.
            string sql = @"SELECT 
                                DATE_FORMAT(wdate, '%Y-%m-%d') AS wdate, 
                                brand, 
                                GROUP_CONCAT(maincategory) AS maincategory, 
                                worker 
                            FROM b_maincategorylist 
                            WHERE 
                                end_gb = 1 
                                AND warehouse = '" + wh + @"'
                            GROUP BY 
                                DATE_FORMAT(wdate, '%Y-%m-%d'), 
                                brand
                            ORDER BY wdate DESC
                            ";

            DataTableReader MyData = await Common_Datas.ExeSQL(sql_info, sql, (int)Define.DBCon.DefaultCon);

            // List<T> raises no change events, so the source is detached here and reassigned later
            // to make the ListView redraw. With no rows it stays null and the list shows empty.
            LV_LastStockList.ItemsSource = null;
            LastStockList.Clear();

            if (MyData.HasRows)
            {
                while (MyData.Read())
                {
                    LastStockList.Add(new Model_StockSearchBM("", MyData["wdate"].ToString(), 
                                                                  MyData["brand"].ToString(),
                                                                  MyData["maincategory"].ToString(),
                                                                  MyData["worker"].ToString(),
                                                                  "", "", "", "", ""));

                }

                LV_LastStockList.ItemsSource = LastStockList;
            }
        }

        private async void LV_LastStockList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                LV_LastStockList.SelectedItem = null;

                // The "전체" (all) row is never opened; only a short toast is shown.
                if (((Model_StockSearchBM)e.SelectedItem).Str2.Equals("전체"))
                {
                    DependencyService.Get<IMessage>().ShortAlert("전체리스트는 엑셀로만 확인 가능합니다.");
                }
                else
                {
                    await Navigation.PushAsync(new Complete_FixList(((Model_StockSearchBM)e.SelectedItem).Str1, ((Model_StockSearchBM)e.SelectedItem).Str2));
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Pops the page manually, and returning true consumes the hardware back press.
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

            LV_LastStockList.SelectedItem = null;
        }
    }
}
