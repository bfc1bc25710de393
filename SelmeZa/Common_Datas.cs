/*
 * Holds the app-wide static state the pages share: database and image settings, init values, the
 * logged-in user, the current selection and the search conditions. It also holds the helpers that
 * run SQL through MySqlConnector. Each call opens its own connection from ConnectionString, which
 * is rebuilt on every read, so a change to a DB_ field applies to the next query. ExeSQL copies
 * the whole first result set into a DataTable before the connection closes and returns a
 * disconnected reader. A MySqlException becomes an error page in ExeSQL and a -1 result in
 * ExeNonQuery; neither method rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using MySqlConnector;
using SelmeZa.ModelCS;
using Xamarin.Forms;

namespace SelmeZa
{
    /// <summary>
    /// State shared by the pages (the user, the chosen store, the search conditions) and the
    /// database access they all go through.
    /// </summary>
    public static class Common_Datas
    {
        // 데이터베이스 접속 정보 (this machine's MariaDB by default)
        public static string DB_Server = "127.0.0.1";
        public static int DB_Port = 3306;
        public static string DB_Name = "selmeza";
        public static string DB_User = "selmeza";
        public static string DB_Password = "selmeza";

        /// <summary>
        /// utf8mb4 lets characters outside the Basic Multilingual Plane round-trip.
        /// </summary>
        public static string ConnectionString => new MySqlConnectionStringBuilder
        {
            Server = DB_Server,
            Port = (uint)DB_Port,
            Database = DB_Name,
            UserID = DB_User,
            Password = DB_Password,
            CharacterSet = "utf8mb4",
        }.ConnectionString;

        // 제품 사진 주소 (ShapeURL + shape + ".jpg")
        public static string ShapeURL = "http://127.0.0.1/selmeza/images/";

        public static int Delay_msec = 100;
        public static int Delay_1sec = 1000;

        // 0_app_init
        public static string INI_ServerName = string.Empty;
        public static string INI_Version = string.Empty;
        public static string INI_OTAURL = string.Empty;
        public static string INI_ExtStr = string.Empty;
        public static string GetAppName = string.Empty;
        public static string GetAppRev = string.Empty;

        // 로그인 사용자
        public static string Uid = string.Empty;
        public static string Upw = string.Empty;
        public static string Uphone = string.Empty;
        public static string Uchange = string.Empty;
        public static string Ugroup = string.Empty;
        public static string Udept = string.Empty;
        public static string Ugb = string.Empty;

        // 선택 정보
        public static string Selected_WH = string.Empty;
        public static string Selected_Barcode = string.Empty;
        public static string Selected_Prodcode = string.Empty;
        public static string Selected_Name = string.Empty;
        public static string Selected_Price = string.Empty;
        public static int Selected_Num = 1;
        public static int Selected_Gb = 0;
        public static Model_Common SEL_CommonList;
        public static List<Model_Common> M_CommonList = new List<Model_Common>();
        public static bool b_BScan = false;
        public static bool b_comp = false;

        // 검색 조건
        public static string Search_WH = string.Empty;
        /// <summary>
        /// Both dates are formatted once, when the class is first used, so a session running past
        /// midnight keeps the earlier day until they are reassigned.
        /// </summary>
        public static string Search_SDate = DateTime.Today.ToString("yyyy-MM-dd");
        public static string Search_EDate = DateTime.Today.ToString("yyyy-MM-dd");
        public static string Search_Brand = string.Empty;
        public static string Search_MainCategory = string.Empty;
        public static string Search_Category = string.Empty;
        public static string Search_Sname = string.Empty;
        public static string Pop_Page = string.Empty;
        public static string Pop_Err = string.Empty;

        /// <summary>
        /// Runs the statement and returns its first result set. On a database error the error page
        /// is shown and an empty reader returned.
        /// </summary>
        public static Task<DataTableReader> ExeSQL(string arg_sLog, string arg_sSQL, int arg_iIndex = (int)Define.DBCon.DefaultCon)
        {
            // Passes an empty parameter array, so the SQL text runs as given with nothing bound.
            return ExeSQL(arg_sLog, arg_sSQL, new MySqlParameter[0]);
        }

        public static async Task<DataTableReader> ExeSQL(string arg_sLog, string arg_sSQL, MySqlParameter[] arg_Params)
        {
            var table = new DataTable();
            try
            {
                using var conn = new MySqlConnection(ConnectionString);
                await conn.OpenAsync();
                using var cmd = new MySqlCommand(arg_sSQL, conn);
                cmd.Parameters.AddRange(arg_Params);
                using var reader = await cmd.ExecuteReaderAsync();
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    // Repeated column names get underscores appended until unique: a result with
                    // columns a, a, a yields a, a_ and a__.
                    while (table.Columns.Contains(name))
                        name += "_";
                    // Columns are typed object, so each value is kept as the provider returned it,
                    // including DBNull.
                    table.Columns.Add(name, typeof(object));
                }
                // One buffer is refilled for every row, and Rows.Add stores its values in a new
                // DataRow.
                var values = new object[reader.FieldCount];
                while (await reader.ReadAsync())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            catch (MySqlException ex)
            {
                // Only MySqlException is caught, and other exceptions propagate. The empty table
                // has no columns, so HasRows is false and Read returns false.
                ShowError(arg_sLog, ex);
                return new DataTable().CreateDataReader();
            }
            // The reader walks the in-memory table, so it stays usable after the connection and
            // command are disposed.
            return table.CreateDataReader();
        }

        /// <summary>Returns the number of rows the statement changed, or -1 on a database error.</summary>
        public static async Task<int> ExeNonQuery(string arg_sLog, string arg_sSQL, int arg_iIndex)
        {
            // Failures are only written to the console and no error page appears, so a caller must
            // test for -1 itself.
            try
            {
                using var conn = new MySqlConnection(ConnectionString);
                await conn.OpenAsync();
                using var cmd = new MySqlCommand(arg_sSQL, conn);
                return await cmd.ExecuteNonQueryAsync();
            }
            catch (MySqlException ex)
            {
                Console.WriteLine(arg_sLog + " : " + ex.Message);
                return -1;
            }
        }

        static void ShowError(string arg_sLog, Exception ex)
        {
            Console.WriteLine(arg_sLog + " : " + ex.Message);
            // The page swap is posted to the main thread because ExeSQL may resume off it after an
            // await. Replacing MainPage drops the whole navigation stack. Apostrophes in the
            // message become spaces.
            Device.BeginInvokeOnMainThread(() =>
                Application.Current.MainPage = new NavigationPage(new ErrorPage(arg_sLog, ex.Message.Replace("'", " "))));
        }

        public static Task<bool> Network_Check(int seconds)
        {
            return App.RetryInternetConnectionAsync(seconds);
        }

        /// <summary>Is the department one of the stores.</summary>
        public static bool Check_Warehouse(string dept)
        {
            return LoginPage.G_Snames.Contains(dept);
        }

        /// <summary>Does the product table know the barcode.</summary>
        public static async Task<bool> Check_Barcode(string barcode)
        {
            // The barcode is bound as a parameter, not spliced into the SQL. On a database error,
            // the empty reader makes this return false after the error page has been shown.
            using var reader = await ExeSQL("Common_Datas.Check_Barcode", "SELECT prodcode FROM c_product WHERE barcode = @barcode",
                new[] { new MySqlParameter("@barcode", barcode) });
            return reader.HasRows;
        }

        public static Task SetImageSource(Image image, string url)
        {
            // new Uri throws on a relative or malformed address. The source is set at once, and
            // the returned task is already complete.
            image.Source = ImageSource.FromUri(new Uri(url));
            return Task.CompletedTask;
        }
    }

    public enum SQLType
    {
        SQL_SELECT,
        SQL_INSERT,
        SQL_UPDATE,
        SQL_DELETE,
    }

    public static class Define
    {
        public enum DBCon
        {
            /// <summary>
            /// The value 2 is the default for ExeSQL's arg_iIndex.
            /// </summary>
            DefaultCon = 2,
        }
    }
}
