/*
 * Shows the stock-fix records for one date and brand in the currently selected warehouse, loaded
 * from MySQL. The constructor stores the date and brand, then starts Get_Fix_Q, which builds the
 * query, turns each row into a Model_StockSearchBM in fixqList and binds that list to LV_FixqList.
 * Selecting an item opens Complete_FixProduct for it. The image taps handle going back, logging
 * out after confirmation, and changing store, which clears Common_Datas.Selected_WH and restarts
 * at MainPage.
 */
using System;
using System.Collections.Generic;
using SelmeZa;
using SelmeZa.ModelCS;
using MySqlConnector;
using System.Data.Common;
using System.Data;
using SelmeZa.CustomCS;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Complete_FixList : ContentPage
    {
        public string Wdate = string.Empty;
        public string Brand = string.Empty;
        public List<Model_StockSearchBM> fixqList = new List<Model_StockSearchBM>();

        public Complete_FixList(string p_wdate, string p_brand)
        {
            InitializeComponent();

            this.Wdate = p_wdate;
            this.Brand = p_brand;

            // Get_Fix_Q is async void and is not awaited here, so the constructor returns before
            // the rows arrive and the list fills in later.
            this.Get_Fix_Q();

            Resources["DynamicColor"] = Application.Current.Resources["ButColor3"];
        }

        private void Tapped_BackImg(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Tapped_LogoutImg(object sender, System.EventArgs e)
        {
            var answer = await this.DisplayAlert(Common_Datas.GetAppName, "로그아웃 합니다.", "확인", "취소");
            if (answer)
            {
                LogoutActivity.Logout();
            }
        }


        private async void Tapped_StoreChangeImg(object sender, System.EventArgs e)
        {//스토어 변경 버튼
            //유저 그룹 체크
            if (Common_Datas.Ugroup.Equals("매니저"))
            {
                // Users in the manager group cannot change store; the tap returns without any
                // prompt.
                return;
            }

            var answer = await this.DisplayAlert(Common_Datas.GetAppName, "선택매장을 변경 합니다.", "확인", "취소");
            if (answer)
            {
                // The selected warehouse is cleared before MainPage replaces the navigation stack,
                // so a store must be chosen again.
                Common_Datas.Selected_WH = "";

                //실행
                App.Current.MainPage = new NavigationPage(new MainPage());
            }
        }

        private static string Esc(string value)
        {
            // Null passes through unchanged; any other value is escaped so it can sit inside the
            // single-quoted SQL literals built in Get_Fix_Q.
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        
        public async void Get_Fix_Q()
        {
            string mypg = "[" + this.Wdate + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string where_brand = string.Empty;
            string sql = string.Empty;

            //브랜드 체크
            if (!this.Brand.Equals("전체"))
            {//전체가 아니라면
                // The filter ends in AND because it is inserted before the warehouse condition.
                // When the brand is "전체" (all), the string stays empty and every brand is
                // returned.
                where_brand = " a.brand = '" + Esc(this.Brand) + "' AND ";
            }

            //조회 구문
            sql = "SELECT a.idx, a.server_q, a.wh_q, (a.server_q - wh_q) AS cq, a.quantity, a.prodcode, b.barcode, b.prodname, a.worker " +
                    "FROM b_fix_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode " +
                    " WHERE DATE_FORMAT(a.wdate, '%Y-%m-%d') = '" + Esc(Wdate) + "' " +
                    " AND " + where_brand + " a.warehouse = '" + Esc(Common_Datas.Selected_WH) + "' " +
                    " ORDER BY a.wdate ";

            DataTableReader rd = await Common_Datas.ExeSQL(mypg, sql, (int)Define.DBCon.DefaultCon);

            // When no rows come back, ItemsSource is never set and the list stays empty.
            if (rd.HasRows)
            {
                while (rd.Read())
                {
                    this.fixqList.Add(new Model_StockSearchBM("완료확정",
                                                              rd["idx"].ToString(),
                                                              rd["server_q"].ToString(),
                                                              rd["wh_q"].ToString(),
                                                              rd["cq"].ToString(),
                                                              rd["quantity"].ToString(),
                                                              rd["barcode"].ToString(),
                                                              rd["prodname"].ToString(),
                                                              rd["worker"].ToString(),
                                                              ""));
                }

                LV_FixqList.ItemsSource = fixqList;
            }
            
        }

        // ListView ItemSelected(선택된 항목 값 가져오기)
        private async void LV_FixqList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Clearing the selection lets the same item be tapped again. The resulting call
                // with a null item is skipped by the check above.
                LV_FixqList.SelectedItem = null; // 혹시나 재터치 일어나면 처리
                await Navigation.PushAsync(new Complete_FixProduct(((Model_StockSearchBM)e.SelectedItem).Str1));
            }
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PopAsync(); //현제 페이지 종료
            // Returning true stops the default back handling, since the page has already been
            // popped.
            return true;
        }

        //뒤로 갈대 페이지가 사라지기 전에 일어나는 이벤트
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        //페이지 등장할때 일어나는 이벤트
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears any selection left over from returning from the detail page.
            LV_FixqList.SelectedItem = null;
        }
    }
}
