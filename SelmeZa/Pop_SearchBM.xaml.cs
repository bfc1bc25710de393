/*
 * Shows a popup listing the distinct values of one product column, named by the page string, read
 * from c_product, with a placeholder row at the top, and writes the picked value into the shared
 * search state in Common_Datas. For "maincategory" the query is narrowed by the current brand
 * filter. Picking the placeholder clears that filter, picking any other row stores it, and then
 * the popup closes.
 */
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_SearchBM : Popup
    {
        public List<Model_Sale> BMList = new List<Model_Sale>();
        /// <summary>
        /// Serves both as the column name in the query and as the mode switch: "brand" writes
        /// Search_Brand, any other value writes Search_Category.
        /// </summary>
        string Page = string.Empty;

        public Pop_SearchBM(string p_page)
        {
            InitializeComponent();

            Page = p_page;
            // Get_ProductBM is async void, so the constructor returns before the query ends and
            // the list fills in later.
            Get_ProductBM();
        }

        public async void Get_ProductBM()
        {
            string sFuncName = "[" + Page + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

            #region 쿼리
            string sSQL = string.Empty;

            string sWhere = string.Empty;

            if (Page.Equals("maincategory"))
            {
                // Doubles backslashes and single quotes so the brand text fits inside the quoted
                // LIKE pattern; a null brand becomes empty, giving '%%'.
                string sBrand = (Common_Datas.Search_Brand ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
                sWhere = " WHERE brand LIKE '%" + sBrand + "%' ";
            }

            // For "brand" this gives "SELECT brand FROM c_product  GROUP BY brand Order by brand",
            // one row per distinct brand.
            sSQL = "SELECT " + Page + " FROM c_product " + sWhere + " GROUP BY " + Page + " Order by brand";
            #endregion

            var dt = await Common_Datas.ExeSQL(sFuncName, sSQL, (int)Define.DBCon.DefaultCon);

            LV_BMList.ItemsSource = null;

            BMList.Clear();

            // With no rows the list stays empty and ItemsSource stays null.
            if (dt.HasRows)
            {        
                if (Page.Equals("brand"))
                    BMList.Add(new Model_Sale("브랜드", "", "", ""));
                else
                    BMList.Add(new Model_Sale("대분류", "", "", ""));

                while (dt.Read())
                {
                    BMList.Add(new Model_Sale(dt[Page].ToString(), "", "", ""));
                }

                LV_BMList.ItemsSource = BMList;
            }
        }

        private void LV_BMList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Choosing the placeholder row stores an empty string, which clears that filter.
            if (Page.Equals("brand"))
                Common_Datas.Search_Brand = ((Model_Sale)e.SelectedItem).Str1.Equals("브랜드") ? string.Empty : ((Model_Sale)e.SelectedItem).Str1;
            else
                Common_Datas.Search_Category = ((Model_Sale)e.SelectedItem).Str1.Equals("대분류") ? string.Empty : ((Model_Sale)e.SelectedItem).Str1;

            Dismiss("");
        }
    }
}
