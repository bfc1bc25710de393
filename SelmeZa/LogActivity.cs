using System;
using System.Threading.Tasks;
using MySqlConnector;
using Xamarin.Forms;

namespace SelmeZa
{
    /// <summary>
    /// Writes what the user did to the log table. A failed write is only printed, so logging never
    /// takes the user off the page.
    /// </summary>
    public static class LogActivity
    {
        public static async void Insert_Log(string page, string msg, string uid = null, string dept = null)
        {
            try
            {
                using var conn = new MySqlConnection(Common_Datas.ConnectionString);
                await conn.OpenAsync();
                using var cmd = new MySqlCommand("INSERT INTO app_log (page, msg, uid, dept) VALUES (@page, @msg, @uid, @dept)", conn);
                cmd.Parameters.AddWithValue("@page", page);
                cmd.Parameters.AddWithValue("@msg", msg);
                cmd.Parameters.AddWithValue("@uid", uid ?? Common_Datas.Uid);
                cmd.Parameters.AddWithValue("@dept", dept ?? Common_Datas.Udept);
                await cmd.ExecuteNonQueryAsync();
            }
            catch (MySqlException ex)
            {
                Console.WriteLine("Insert_Log : " + ex.Message);
            }
        }
    }

    public static class LogoutActivity
    {
        /// <summary>Back to the login page; the ID stays remembered for the next login.</summary>
        public static void Logout()
        {
            Common_Datas.Upw = string.Empty;
            Application.Current.MainPage = new NavigationPage(new LoginPage());
        }
    }
}
