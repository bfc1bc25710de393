/*
 * Shows a popup that looks up where a product or barcode is stored by calling a stored procedure,
 * then writes the result into a label. The constructor picks the path: a non-empty barcode runs
 * the rack lookup, otherwise the product code runs the main-location lookup. Both lookups are
 * async void, so the constructor returns before any rows arrive and the label fills in later.
 */
using System;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_LocationData : Popup
    {
        public Pop_LocationData(string p_prodcode, string p_barcode = "")
        {
            InitializeComponent();
            // Cleared first because the rack lookup appends to the text instead of replacing it.
            L_Location.Text = "";

            if (!string.IsNullOrEmpty(p_barcode))
            {
                L_Title.Text = "RackNi Location";
                View_RackNi(p_barcode);
            }
            else
            {
                L_Title.Text = "본사_Main Location";
                View_Location(p_prodcode);
            }
        }

        private static string EscapeSql(string p_value)
        {
            // Backslashes are doubled before quotes are doubled, so a\ becomes a\\ and a'b becomes
            // a''b inside the quoted argument.
            return (p_value ?? "").Replace("\\", "\\\\").Replace("'", "''");
        }

        public async void View_Location(string p_prodcode)
        {
            string LogHead = "[" + p_prodcode + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string LS_Sql = "CALL `Torrizo_Cal2`('Pop_LocationDataChatNi', '" + EscapeSql(p_prodcode) + "', '', '', '', '', '', '', '', '') ";

            using var LReader = await Common_Datas.ExeSQL(LogHead, LS_Sql, (int)Define.DBCon.DefaultCon);
            if (LReader.HasRows == true)
            {
                while (LReader.Read())
                {
                    // Each row overwrites the label, so when several rows come back only the last
                    // location stays shown.
                    L_Location.Text = LReader["location"].ToString();
                }
            }
        }

        public async void View_RackNi(string p_barcode)
        {
            string LogHead = "[" + p_barcode + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string LS_Sql = "CALL `Torrizo_Cal2`('Pop_LocationDataRackNi', '" + EscapeSql(p_barcode) + "', '', '', '', '', '', '', '', '') ";

            using var LReader = await Common_Datas.ExeSQL(LogHead, LS_Sql, (int)Define.DBCon.DefaultCon);
            if (LReader.HasRows == true)
            {
                // Applied only when rows exist, to suit the multi-line list built below.
                L_Location.FontSize = 16;
                L_Location.HorizontalTextAlignment = TextAlignment.Start;
                while (LReader.Read())
                {
                    string LS_Location = LReader["location"]?.ToString() ?? "";
                    string LS_Quantity = LReader["quantity"]?.ToString() ?? "";
                    string LS_Worker = LReader["worker"]?.ToString() ?? "";
                    string LS_Wdate = LReader["wdate"]?.ToString() ?? "";
                    // Keeps the first 10 characters of the date text, so a 19-character timestamp
                    // is cut to 10.
                    LS_Wdate = LS_Wdate.Length > 10 ? LS_Wdate.Substring(0, 10) : LS_Wdate;

                    // Each row adds one line of the form location / quantity / worker / date,
                    // listing several racks one under another.
                    L_Location.Text += LS_Location + " / " + LS_Quantity + " / " + LS_Worker + " / " + LS_Wdate + " \r\n";
                }
            }
        }
    }
}
