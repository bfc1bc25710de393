/*
 * Searches products by a barcode term and lets the user pick one. The constructor sizes the popup,
 * fills the search box and runs a first search. SearchData calls a stored procedure, rebuilds
 * DataList from the rows and binds it to the list view. Selecting an item writes its Str4 into the
 * shared Common_Datas.Selected_Barcode before the popup closes, so callers read that field
 * afterwards.
 */
using SelmeZa.CustomCS;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_GetBarcode : Popup
    {
        public List<Model_StockSearchBM> DataList = new List<Model_StockSearchBM>();

        /// <summary>
        /// The popup is a square whose side is the shorter screen dimension, set before
        /// InitializeComponent loads the XAML.
        /// </summary>
        public Pop_GetBarcode(string search_str)
        {
            if (App.ScreenWidth < App.ScreenHeight)
            {
                Resources["dPopSize"] = new Size(App.ScreenWidth, App.ScreenWidth);
            }
            else
            {
                Resources["dPopSize"] = new Size(App.ScreenHeight, App.ScreenHeight);
            }

            InitializeComponent();

            E_SearchStr.Text = search_str;

            SearchData(search_str);
        }

        public async void SearchData(string search_str)
        {
            activityIndicator.IsRunning = true;

            await Task.Delay(Common_Datas.Delay_msec);

            string sql_info = "[" + search_str + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;

            // Backslashes are doubled and single quotes doubled before the term goes into the SQL
            // string literal; a null term becomes empty.
            string Sql = "CALL `Torrizo_Cal2`(" +
                "'PopGetBarcode', " +
                "'" + (search_str ?? "").Replace("\\", "\\\\").Replace("'", "''") + "', " +
                "'', " +
                "'', " +
                "'', " +
                "'', " +
                "'', " +
                "'', " +
                "'', " +
                "'') ";

            DataTableReader DtR = await Common_Datas.ExeSQL(sql_info, Sql, (int)Define.DBCon.DefaultCon);

            DataList.Clear();

            // Nulling ItemsSource first makes the view rebind when the same DataList instance is
            // assigned again; with no rows it stays empty.
            L_ProdData.ItemsSource = null;

            if (DtR.HasRows)
            {
                while (DtR.Read())
                {
                    DataList.Add(new Model_StockSearchBM("바코드검색", DtR["prodname"].ToString(), DtR["maincategory"].ToString(), DtR["prodcode"].ToString(), DtR["barcode"].ToString(), DtR["shape"].ToString(), "", "", "", ""));
                }

                L_ProdData.ItemsSource = DataList;
            }

            activityIndicator.IsRunning = false;
        }


        private void B_Search_Clicked(object sender, EventArgs e)
        {
            SearchData(E_SearchStr.Text);
        }

        private void B_Select_Clicked(object sender, EventArgs e)
        {
            // Without a selection the button does nothing; otherwise Dismiss returns an empty
            // string as the result.
            if (L_ProdData.SelectedItem != null)
            {
                Common_Datas.Selected_Barcode = ((Model_StockSearchBM)L_ProdData.SelectedItem).Str4;

                Dismiss("");
            }
        }
    }
}
