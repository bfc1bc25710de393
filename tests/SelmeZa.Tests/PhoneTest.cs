using System;
using System.Diagnostics;
using System.IO;
using MySqlConnector;
using PhoneConsole;
using SelmeZa;
using Xamarin.Essentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SelmeZa.Tests
{
    /// <summary>
    /// Each test starts the app the way the phone does (SplashActivity, MainActivity, App) on a
    /// freshly loaded database, and drives it through the device console's Phone.
    /// </summary>
    public abstract class PhoneTest
    {
        // Xamarin.Forms allows one app per process.
        static readonly Phone phone = new Phone();

        protected static readonly string Db = Environment.GetEnvironmentVariable("SELMEZA_TEST_DB") ?? "selmeza_test";

        static string Root
        {
            get
            {
                var dir = new DirectoryInfo(AppContext.BaseDirectory);
                while (!File.Exists(Path.Combine(dir.FullName, "SelmeZa.sln")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        protected Phone Phone => phone;

        /// <summary>Reloads the sample database and starts the app with empty preferences.</summary>
        protected string Start(Action<string> prepare = null)
        {
            var start = Process.Start(new ProcessStartInfo("bash", $"stubs/db/start {Db}") { WorkingDirectory = Root, RedirectStandardOutput = true });
            start.StandardOutput.ReadToEnd();
            start.WaitForExit();
            Assert.Equal(0, start.ExitCode);

            Preferences.FilePath = Path.Combine(Path.GetTempPath(), "selmeza-tests", Guid.NewGuid() + ".txt");
            // A phone starts the app with its statics fresh.
            typeof(Common_Datas).TypeInitializer.Invoke(null, null);
            typeof(LoginPage).TypeInitializer.Invoke(null, null);
            typeof(Request_Price_tag).TypeInitializer.Invoke(null, null);
            Common_Datas.DB_Name = Db;
            prepare?.Invoke(Db);
            return phone.Start();
        }

        /// <summary>Starts the app and logs in; returns the screen after the login.</summary>
        protected string Login(string id, string pw = "1234")
        {
            Start();
            Do("type Uid " + id);
            Do("type Upw " + pw);
            return Do("tap LoginBtn");
        }

        protected string Do(string command)
        {
            string screen = phone.Do(command);
            Assert.True(phone.Idle, "still busy after: " + command);
            Assert.Empty(phone.Crashes);
            return screen;
        }

        /// <summary>A value from the test database.</summary>
        protected static object Scalar(string sql, params MySqlParameter[] parameters)
        {
            using var conn = new MySqlConnection(Common_Datas.ConnectionString);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddRange(parameters);
            return cmd.ExecuteScalar();
        }

        protected static void Execute(string sql, params MySqlParameter[] parameters)
        {
            using var conn = new MySqlConnection(Common_Datas.ConnectionString);
            conn.Open();
            using var cmd = new MySqlCommand(sql, conn);
            cmd.Parameters.AddRange(parameters);
            cmd.ExecuteNonQuery();
        }
    }
}
