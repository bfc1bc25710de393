/*
 * Shows the open stock-count entries for the selected warehouse and a brand, and lets the user add
 * an entry, open one for editing, or go on to the comparison list. OnAppearing and pull-to-refresh
 * both call Get_WHQList, which queries the database through Common_Datas.ExeSQL and refills
 * whqList as the ListView source. Add_Clicked refuses to open Insert_WHQ while b_fix_q holds an
 * open row for the same brand and warehouse. B_Fixq_Clicked asks for confirmation, sets
 * Common_Datas.b_comp, pushes Selected_FixList and takes this page off the stack.
 */
using SelmeZa.CustomCS;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Selected_WHQList : ContentPage
    {
        #region --델리게이트 (Delegate)
        #endregion
        #region --금역변수, 지역변수   (Local Vals)--
        public string Brand = string.Empty;
        public string Maincategory = string.Empty;
        /// <summary>
        /// The same list instance is cleared and refilled on every load.
        /// </summary>
        public List<Model_StockSearchBM> whqList = new List<Model_StockSearchBM>();
        #endregion

        #region --보이기/감추기/사용가능--(Visible / IsEnable)--
        #endregion

        #region --생성자 / Constructor--
        public Selected_WHQList(string p_brand, string p_maincategory)
        {
            InitializeComponent();
            Brand = p_brand;
            Maincategory = p_maincategory;
            Resources["DynamicColor"] = (Color)Xamarin.Forms.Application.Current.Resources["ButColor3"];
            L_Brand.Text = Brand;
            L_Maincategory.Text = Maincategory;

            // Get_WHQList is async void, so IsRefreshing is reset as soon as the query starts, not
            // when it finishes.
            LV_WhqList.RefreshCommand = new Command(() =>
            {
                Get_WHQList();
                this.LV_WhqList.IsRefreshing = false;
            });
        }
        #endregion
        #region --메서드 ( Methods)--
        /// <summary>
        /// Makes a value fit inside a single-quoted SQL literal by doubling backslashes and single
        /// quotes, e.g. O'Neil\ becomes O''Neil\\. Null becomes an empty string.
        /// </summary>
        private static string SqlText(object value)
        {
            string text = Convert.ToString(value) ?? string.Empty;
            return text.Replace("\\", "\\\\").Replace("'", "''");
        }

        // 재고조사 리스트
        public async void Get_WHQList()
        {
            // The warehouse and the method's full name are passed to ExeSQL with the query.
            string exemsg = $"[{Common_Datas.Selected_WH}]1 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                                + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strSql = string.Empty;

            // {0} interpolates the number 0, so only rows with end_gb = 0 are listed, newest wdate
            // first. Maincategory plays no part in the filter.
            strSql = $@"SELECT a.idx, a.quantity, a.prodcode, b.barcode, b.prodname, a.worker FROM b_warehouse_q a LEFT JOIN c_product b ON a.prodcode = b.prodcode WHERE a.end_gb = {0} AND a.warehouse = '{SqlText(Common_Datas.Selected_WH)}' AND a.brand = '{SqlText(Brand)}' ORDER BY a.wdate DESC ";

            System.Data.DataTableReader table = await Common_Datas.ExeSQL(exemsg, strSql, (int)Define.DBCon.DefaultCon);
            // With no rows the source stays null and the list stays empty, so the view shows
            // nothing.
            LV_WhqList.ItemsSource = null;
            whqList.Clear();
            if (table.HasRows)
            {
                while (table.Read())
                {
                    whqList.Add(new Model_StockSearchBM("실사제품리스트", table["idx"].ToString(), table["quantity"].ToString(), table["prodname"].ToString(), table["barcode"].ToString(), table["worker"].ToString(), "", "", "", ""));
                }
                LV_WhqList.ItemsSource = whqList;
            }
        }

        private async void Add_Clicked(object sender, EventArgs e)
        {
            string exemsg = $"[{Common_Datas.Selected_WH}]1 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
                                + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string strSql = string.Empty;
            // Disabled so a second tap cannot push two pages. OnAppearing enables it again, or the
            // refusal below.
            B_pAdd.IsEnabled = false;
            strSql = $"SELECT * FROM b_fix_q WHERE end_gb = 0 AND brand = '{SqlText(Brand)}' AND warehouse = '{SqlText(Common_Datas.Selected_WH)}' ";
            System.Data.DataTableReader table = await Common_Datas.ExeSQL(exemsg, strSql, (int)Define.DBCon.DefaultCon);
            // Any open b_fix_q row blocks adding. The button is re-enabled here; after a
            // successful push it stays disabled until OnAppearing runs.
            if (table.HasRows)
            {
                DependencyService.Get<IMessage>().ShortAlert("전산 비교 후 추가할 수 없습니다.");
                B_pAdd.IsEnabled = true;
            }
            else
                await Navigation.PushAsync(new Insert_WHQ(Brand, Maincategory));
        }

        private async void B_Fixq_Clicked(object sender, EventArgs e)
        {
            B_Fixq.IsEnabled = false;
            // The indicator is started only if it is not already running, followed by a pause of
            // Delay_msec.
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await System.Threading.Tasks.Task.Delay(Common_Datas.Delay_msec);
            }

            if (await DisplayAlert(Common_Datas.GetAppName, @"전산 비교를 합니다.(전산 비교 후 실사 수량 수정 불가)", "확인", "취소") == true)
            {
                Common_Datas.b_comp = true;

                await Navigation.PushAsync(new Selected_FixList(Brand, Maincategory));
                // The page is removed after the push, so going back from Selected_FixList skips
                // this page.
                this.Navigation.RemovePage(this);
            }

            // Runs on both branches. After confirmation the page is already off the stack.
            activityIndicator.IsRunning = false;
            B_Fixq.IsEnabled = true;
        }

        private void LV_WhqList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Clearing the selection lets the same row be chosen again. The ItemSelected event
                // this raises carries null and is ignored by the check above.
                LV_WhqList.SelectedItem = null;
                Navigation.PushAsync(new Update_WHQ(((Model_StockSearchBM)e.SelectedItem).Str1));
            }
        }

        #endregion
        #region --이벤트-- (Events)--
        /// <summary>
        /// Returning true cancels the default back handling. The pop is done through Navigation on
        /// the main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(
                new Action(
                async () =>
                {
                    await Navigation.PopAsync();
                }));
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloading on every appearance shows entries added or changed on the pages pushed
            // from here.
            Get_WHQList();
            B_pAdd.IsEnabled = true;
        }
        #endregion
    }
}
