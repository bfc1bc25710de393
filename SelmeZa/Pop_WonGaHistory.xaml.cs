/*
 * Shows a product's dated purchase costs in a popup. The constructor puts the code into
 * L_Prodcode, then Get_Incomecost reads that label, queries e_purchasecost for nonzero costs (one
 * row per date, newest first) and binds them to LV_IncomeCost.
 */
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelmeZa.ModelCS;
using System.Reflection;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_WonGaHistory : Popup
    {
        public List<Model_Sale> M_ICList = new List<Model_Sale>();

        public Pop_WonGaHistory(string prodcode)
        {
            InitializeComponent();

            L_Prodcode.Text = prodcode;

            // This call is not awaited because the method is async void, so the list fills after
            // the constructor has returned.
            Get_Incomecost();
        }

        public async void Get_Incomecost()
        {

            string sql_info = "[" + L_Prodcode.Text + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;

            // Doubling backslashes and single quotes keeps the code inside its quoted SQL literal,
            // and null becomes empty.
            string safeProdcode = (L_Prodcode.Text ?? "").Replace("\\", "\\\\").Replace("'", "''");

            string SQL = "";
            SQL = "SELECT DATE_FORMAT(edate, '%Y-%m-%d') as edate, FORMAT(incomecost,'#,###') as incomecost FROM e_purchasecost ";
            SQL += "WHERE prodcode = '" + safeProdcode + "' AND incomecost <> 0 GROUP BY edate ORDER BY edate desc";


            var ItemReader = await Common_Datas.ExeSQL(sql_info, SQL, (int)Define.DBCon.DefaultCon);

            M_ICList.Clear();

            if (ItemReader.HasRows)
            {
                while (ItemReader.Read())
                {
                    M_ICList.Add(new Model_Sale(ItemReader["edate"].ToString(), ItemReader["incomecost"].ToString(), "", ""));
                }

                // ItemsSource is set only when rows came back; with none, the list view keeps
                // whatever source it had.
                LV_IncomeCost.ItemsSource = M_ICList;
            }


        }
    }
}
