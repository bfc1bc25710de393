using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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

        // The app's statics as a phone starts them (lists are made anew).
        static readonly Dictionary<FieldInfo, object> fresh = new[] { typeof(Common_Datas), typeof(LoginPage), typeof(Request_Price_tag) }
            .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(field => !field.IsLiteral && !field.IsInitOnly)
            .ToDictionary(field => field, field => field.GetValue(null));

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
            foreach (var pair in fresh)
                pair.Key.SetValue(null, pair.Value is IList ? Activator.CreateInstance(pair.Value.GetType()) : pair.Value);
            Common_Datas.DB_Name = Db;
            prepare?.Invoke(Db);
            return phone.Start();
        }

        /// <summary>Starts the app and logs in; returns the screen after the login.</summary>
        protected string Login(string id, string pw = "1234", Action<string> prepare = null)
        {
            Start(prepare);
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

        /// <summary>A command that must reach the app (not refused as "no view ...").</summary>
        protected string Go(string command)
        {
            string screen = Do(command);
            Assert.StartsWith("== ", screen);
            return screen;
        }

        /// <summary>The number of the row on screen that shows text first (where the database gives no order).</summary>
        protected int Row(string text)
        {
            var row = System.Text.RegularExpressions.Regex.Match(phone.Screen(), @"^\s+(\d+): " + System.Text.RegularExpressions.Regex.Escape(text) + @"\b", System.Text.RegularExpressions.RegexOptions.Multiline);
            Assert.True(row.Success, text + " is not on screen");
            return int.Parse(row.Groups[1].Value);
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
