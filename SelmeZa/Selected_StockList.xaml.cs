/*
 * Shows today's stock-count lists for the selected warehouse and sends a tapped entry to a
 * follow-up page chosen by its status. Get_StockList runs one MySQL query over b_maincategorylist
 * and b_fix_q, refills the shared StockList and rebinds the list view; it runs on every appearance
 * and on pull-to-refresh. Tap_Add first deletes unfinished rows from earlier days in three tables,
 * then opens the brand picker only if no unfinished '전체' list exists today. The back button
 * replaces the main page rather than popping this one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Selected_StockList : ContentPage
	{
        /// <summary>
        /// Bound as the list view's ItemsSource and reused across loads: it is cleared and refilled
        /// in place rather than replaced.
        /// </summary>
        public List<Model_StockSearchBM> StockList = new List<Model_StockSearchBM>();

		public Selected_StockList ()
		{
			InitializeComponent ();
            // Copies the app-level colour into this page's own resources, so XAML that refers to
            // "DynamicColor" picks it up.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];
            LV_StockList.RefreshCommand = new Command(() =>
            {
                Get_StockList();
                // Get_StockList is async void and not awaited, so the spinner stops once the query
                // has started, not when the rows arrive.
                LV_StockList.IsRefreshing = false;
            });
		}

		/// <summary>
		/// Doubles backslashes and single quotes so the value can sit inside a single-quoted SQL
		/// literal, e.g. A'B becomes A''B; null becomes an empty string.
		/// </summary>
		private static string EscapeSqlValue(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}

			return value.Replace("\\", "\\\\").Replace("'", "''");
		}

		public async void Get_StockList()
		{
			// The bracketed warehouse and step number plus the class and method name label this
			// query for ExeSQL.
			string curpage = "[" + Common_Datas.Selected_WH + "]1 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
			string Commonsql = string.Empty;

            // Status per group: end_gb 1 gives '완료'; end_gb 0 with no joined b_fix_q row gives
            // '미완료', and with at least one gives '재고확정중'. A '전체' row joins every fix row of its
            // warehouse, while other rows join on maincategory. Grouping by date, warehouse, brand
            // and end_gb folds one brand's categories into a comma list through GROUP_CONCAT.
            Commonsql = "SELECT " +
                      "	  a.wdate, a.brand, GROUP_CONCAT(a.maincategory) AS maincategory, a.worker,  " +
                      "	  case  " +
                      "	  when (a.end_gb = 0 AND (COUNT(b.end_gb) = 0)) then '미완료' " +
                      "	  when (a.end_gb = 0 AND (COUNT(b.end_gb) <> 0)) then '재고확정중'" +
                      "	  when (a.end_gb = 1) then '완료' END AS end_gb " +
                      " FROM( " +
                      "	  SELECT  " +
                      "		  DATE_FORMAT(wdate, '%Y-%m-%d') as wdate, brand, maincategory, worker, end_gb, warehouse, wdate AS wdate2 " +
                      "	  FROM b_maincategorylist   " +
                      "	  WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "'   " +
                      "   )a   " +
                      "   LEFT JOIN ( " +
                      "	  SELECT  " +
                      "		  brand, prodcode, maincategory, end_gb, warehouse " +
                      "	  FROM( " +
                      "		  SELECT  " +
                      "		      a.brand, a.prodcode, b.maincategory, a.end_gb, a.warehouse " +
                      "		  FROM b_fix_q a  " +
                      "		  LEFT JOIN c_product b ON a.prodcode = b.prodcode  " +
                      "		  WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "' GROUP BY a.brand, b.maincategory, a.end_gb " +
                      "	  )bb " +
                      " )b ON ( " +
                      " (a.brand = '전체' AND a.warehouse = b.warehouse) " +
                      " OR (a.brand <> '전체' AND a.maincategory = b.maincategory) ) " +
                      " GROUP BY DATE_FORMAT(a.wdate, '%Y-%m-%d'), a.warehouse, a.brand, a.end_gb " +
                      " ORDER BY a.wdate2 DESC ";


            DataTableReader SubDataTableReader = await Common_Datas.ExeSQL(curpage, Commonsql, (int)Define.DBCon.DefaultCon);
            
			// StockList is a plain List with no change notification, so the view is unbound and
			// later rebound to make it read the new contents.
			LV_StockList.ItemsSource = null;

			StockList.Clear();

			// Both branches bind the list, so an empty result still shows an empty view.
			if(SubDataTableReader.HasRows)
			{
				while (SubDataTableReader.Read())
				{
					// A fixed label comes first and the four trailing empty strings fill fields
					// this list does not use.
					StockList.Add(new Model_StockSearchBM("당일리스트", SubDataTableReader["wdate"].ToString(), SubDataTableReader["end_gb"].ToString(), SubDataTableReader["brand"].ToString(), SubDataTableReader["maincategory"].ToString(), SubDataTableReader["worker"].ToString(), "", "", "", ""));
				}

				LV_StockList.ItemsSource = StockList;
			}

			else
			{
				LV_StockList.ItemsSource = StockList;
			}

		}

		/// <summary>
		/// Dispatches on Str2: '미완료' opens Selected_WHQList and '재고확정중' opens Selected_FixList,
		/// both given Str3 and Str4. Any other status opens Complete_FixList, unless Str3 is '전체',
		/// which shows only a short alert.
		/// </summary>
		async void LV_StockList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (e.SelectedItem != null)
			{
                if (((Model_StockSearchBM)e.SelectedItem).Str2.Equals("미완료"))
				{
					// Clearing the selection lets the same row be tapped again; the resulting null
					// selection is ignored by the outer check, while e still holds the tapped item
					// for the push.
					LV_StockList.SelectedItem = null;

                    await Navigation.PushAsync(new Selected_WHQList(((Model_StockSearchBM)e.SelectedItem).Str3, ((Model_StockSearchBM)e.SelectedItem).Str4));
				}

				else if(((Model_StockSearchBM)e.SelectedItem).Str2.Equals("재고확정중"))
				{
					LV_StockList.SelectedItem = null;

					await Navigation.PushAsync(new Selected_FixList(((Model_StockSearchBM)e.SelectedItem).Str3, ((Model_StockSearchBM)e.SelectedItem).Str4));
				}

				else
				{
					LV_StockList.SelectedItem = null;

					if (((Model_StockSearchBM)e.SelectedItem).Str3.Equals("전체"))
					{
						DependencyService.Get<IMessage>().ShortAlert("전체리스트는 엑셀로만 확인 가능합니다.");
					}
					else
					{
						await Navigation.PushAsync(new Complete_FixList(((Model_StockSearchBM)e.SelectedItem).Str1, ((Model_StockSearchBM)e.SelectedItem).Str3));
					}
				}
			}
		}

		void Tap_LastStockList(object sender, EventArgs e)
		{
			Navigation.PushAsync(new Search_LastStockList());
		}

		async void Tap_Add(object sender, EventArgs e)
		{
			string curpage = "[" + Common_Datas.Selected_WH + "]1 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
			string Commonsql = string.Empty;

			// The button stays disabled and the indicator runs while the deletes, the check and
			// the navigation are awaited, so a second tap cannot start the sequence again.
			activityIndicator.IsRunning = true;
			F_Add.IsEnabled = false;

            // 이전 미완료 데이터 삭제
            Commonsql = "DELETE FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') <> CURDATE() AND end_gb = 0 AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "' ";
            // Removes this warehouse's unfinished rows that are not dated today; the deletes run
            // one after another, each awaited, and the step number in curpage changes with each
            // query.
            await Common_Datas.ExeSQL(curpage, Commonsql, (int)Define.DBCon.DefaultCon);
            LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_maincategorylist 미완료전체삭제");

            // 이전 미완료 데이터 삭제
            Commonsql = "DELETE FROM b_warehouse_q WHERE DATE_FORMAT(wdate, '%Y-%m-%d') <> CURDATE() AND end_gb = 0 AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "' ";
            curpage = "[" + Common_Datas.Selected_WH + "]2 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            await Common_Datas.ExeSQL(curpage, Commonsql, (int)Define.DBCon.DefaultCon);
            LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_warehouse_q 미완료전체삭제");

            // 이전 미완료 데이터 삭제
            curpage = "[" + Common_Datas.Selected_WH + "]3 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            Commonsql = "DELETE FROM b_fix_q WHERE DATE_FORMAT(wdate, '%Y-%m-%d') <> CURDATE() AND end_gb = 0 AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "' ";
            await Common_Datas.ExeSQL(curpage, Commonsql, (int)Define.DBCon.DefaultCon);
            LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "b_warehouse_q 미완료전체삭제");

            // 당일 미완료전체 리스트 체크 
            curpage = "[" + Common_Datas.Selected_WH + "]4 " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            Commonsql = "SELECT * FROM b_maincategorylist WHERE DATE_FORMAT(wdate, '%Y-%m-%d') = CURDATE() AND brand = '전체' AND end_gb = 0 AND warehouse = '" + EscapeSqlValue(Common_Datas.Selected_WH) + "' ";
            // Looks only for today's unfinished '전체' list for this warehouse; any such row blocks
            // starting a new list.
            DataTableReader FixDataTableReader = await Common_Datas.ExeSQL(curpage, Commonsql, (int)Define.DBCon.DefaultCon);

            if(FixDataTableReader.HasRows)
            {
                DependencyService.Get<IMessage>().ShortAlert("당일리스트에 진행 중인 전체 재고조사가 있습니다.");
            }
            else
            {
                await Navigation.PushAsync(new Search_StockBrandMainCategory("brand"));
            }

            F_Add.IsEnabled = true;
            activityIndicator.IsRunning = false;
		}

		protected override bool OnBackButtonPressed()
		{
			// Rebuilds the navigation stack with the warehouse page as its root; returning true
			// stops the default back handling.
			Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));

			return true;
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			// Stops the indicator if the page is left while Tap_Add is still awaiting.
			activityIndicator.IsRunning = false;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			LV_StockList.SelectedItem = null;

			// Reloading on every appearance shows statuses changed on a child page after returning
			// to this one.
			Get_StockList();
		}
	}
}
