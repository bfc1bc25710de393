/*
 * Drives the app through a scripted phone harness, logging in, typing, tapping and answering
 * dialogs, and checks the screen text, dialogs, toasts and database rows that result. Each step
 * returns a screen dump whose header names the current page and its navigation stack depth, and
 * widgets are matched by name and type. Some tests also reach state beyond the screen: secure
 * storage and preferences, the shared database port, the network switch, and the main loop that
 * runs gestures and popups. One test starts the device as a separate process because confirming
 * exit ends the process that hosts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Headless;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    /// <summary>Account, store menu and app life: password change, store change, logout, exit, errors, update, credits.</summary>
    public class AccountTests : PhoneTest
    {
        /// <summary>
        /// Upper bound on running the main loop, first while waiting for the credits popup to open
        /// and then while waiting for the loop to go idle.
        /// </summary>
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(60);

        [Fact]
        public void ForcedPasswordChangeSavesItAndNextLoginGoesToMenu()
        {
            // Logging in with the initial password lands on the password-change page, pushed above
            // the login page at depth two, with the user's phone number shown.
            string screen = Login("choi", "5678");
            Assert.Contains("== SelmeZa.ChangePW (stack 2) ==", screen);
            Assert.Contains("L_Phone [Label] 010-1234-5678", screen);

            Do("type E_Upw 4321");
            screen = Do("tap ChangePwBtn");
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            // After the change, the database holds the new password with the change flag cleared,
            // and the password is kept in secure storage while the preferences entry stays empty.
            Assert.Equal("4321", Scalar("SELECT pw FROM c_user WHERE `user` = 'choi'"));
            Assert.Equal("FALSE", Scalar("SELECT check_pw FROM c_user WHERE `user` = 'choi'"));
            Assert.Equal("4321", SecureStorage.GetAsync("LoginPW").Result);
            Assert.Equal("", Preferences.Get("LoginPW", ""));

            // Restarting shows the remembered id, so only the new password is typed, and this time
            // login skips the change page.
            screen = Phone.Start();
            Assert.Contains("Uid [Entry] choi", screen);
            Do("type Upw 4321");
            screen = Do("tap LoginBtn");
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            Assert.Contains("L_Id [Label] choi", screen);
        }

        [Theory]
        [InlineData("", "비밀번호를 작성해주세요.")]
        [InlineData("123", "4자리 비밀번호를 작성해주세요.")]
        [InlineData("5678", "초기 비밀번호와 다르게 작성해주세요.")]
        public void PasswordRulesKeepChangePW(string pw, string toast)
        {
            // Each rejected password (empty, under four digits, or equal to the initial one) keeps
            // the user on the change page with its own toast and leaves the change flag set in the
            // database.
            Login("choi", "5678");
            Do("type E_Upw " + pw);
            string screen = Do("tap ChangePwBtn");
            Assert.Contains("== SelmeZa.ChangePW", screen);
            Assert.Contains("TOAST " + toast, screen);
            Assert.Equal("TRUE", Scalar("SELECT check_pw FROM c_user WHERE `user` = 'choi'"));
        }

        [Theory]
        [InlineData("lee", null)]
        [InlineData("kim", "강남점")]
        public void ManagerGoesOnlyToTheStoreOfTheirDepartment(string id, string store)
        {
            string screen = Login(id);
            // A null store stands for the manager whose department matches no store: login is
            // refused with a store-error toast and the login page remains.
            if (store == null)
            {
                Assert.Contains("== SelmeZa.LoginPage", screen);
                Assert.Contains("TOAST 매장 정보 오류입니다. 관리자에게 문의하세요", screen);
                return;
            }
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            Assert.Contains("L_Wh [Label] " + store, screen);

            // The store icon does nothing for a manager.
            screen = Do("tap I_WhImg");
            // No confirmation dialog opens and the store label is unchanged.
            Assert.Empty(Phone.Dialogs);
            Assert.Contains("L_Wh [Label] " + store, screen);
        }

        [Fact]
        public void EveryMenuTileOpensItsPageAndIsLogged()
        {
            Login("park");
            // Pairs each menu tile with the page it opens; the counter, order and forward tiles
            // all open the same list page.
            var tiles = new[]
            {
                ("F_SearchProduct", "Search_Product"), ("F_Sales", "Search_SaleCondition"), ("F_Request", "Request_Price_tag"),
                ("F_Counter", "PPList_Counter"), ("F_Jumon", "PPList_Counter"), ("F_Forward", "PPList_Counter"), ("F_Stock", "Selected_StockList"),
            };
            foreach (var (tile, page) in tiles)
            {
                // The trailing space after the page name stops a page from matching a longer name
                // that starts the same way.
                Assert.Contains("== SelmeZa." + page + " ", Do("tap " + tile));
                Assert.Contains("== SelmeZa.Selected_WareHouse", Do("back"));
            }
            // Seven tile taps must leave exactly seven log rows for this user on pages whose name
            // begins with the store menu's name.
            Assert.Equal(7L, Scalar("SELECT COUNT(*) FROM app_log WHERE page LIKE 'SelmeZa.Selected_WareHouse%' AND uid = 'park'"));
        }

        [Theory]
        [InlineData("hong", false)]
        [InlineData("park", true)]
        [InlineData("jung", true)]
        public void OrderTilesOnlyForMainStoreStaffAndSeniorRoles(string id, bool shown)
        {
            string screen = Login(id);
            Assert.Contains("F_Counter [Frame]", screen);
            // The counter tile shows for every user, while the order and forward tiles appear only
            // for the users marked true.
            Assert.Equal(shown, screen.Contains("F_Jumon [Frame]"));
            Assert.Equal(shown, screen.Contains("F_Forward [Frame]"));
        }

        [Fact]
        public void ChangeStorePicksFromFilteredListAndIsRemembered()
        {
            Login("hong");
            Do("tap I_WhImg");
            Assert.Contains("선택매장을 변경 합니다.", Phone.Dialogs.Single());
            // Cancelling the confirmation keeps the store menu and the current store.
            string screen = Do("answer 취소");
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            Assert.Contains("L_Wh [Label] 본사_main", screen);

            Do("tap I_WhImg");
            screen = Do("answer 확인");
            // Confirming replaces the stack with the store list page at depth one, listing four
            // stores, which typing a filter narrows to a single row.
            Assert.Contains("== SelmeZa.MainPage (stack 1) ==", screen);
            Assert.Contains("LV_WareHouse [ListView] 4 rows", screen);
            screen = Do("type E_WareHouse 홍대");
            // Carriage returns are stripped so the row line can be matched with a plain newline.
            Assert.Contains("LV_WareHouse [ListView] 1 rows\n  0: 홍대점", screen.Replace("\r", ""));
            screen = Do("pick LV_WareHouse 0");
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            Assert.Contains("L_Wh [Label] 홍대점", screen);

            // After a restart and login, the chosen store is still selected.
            Phone.Start();
            Do("type Upw 1234");
            Assert.Contains("L_Wh [Label] 홍대점", Do("tap LoginBtn"));
        }

        [Fact]
        public void LogoutReturnsToLoginWithIdAndStoresAreNotListedTwice()
        {
            Login("hong");
            Do("tap I_Logout");
            Assert.Contains("로그아웃 합니다.", Phone.Dialogs.Single());
            string screen = Do("answer 확인");
            Assert.Contains("== SelmeZa.LoginPage (stack 1) ==", screen);
            // The login page comes back with the id kept, so only the password needs typing.
            Assert.Contains("Uid [Entry] hong", screen);

            Do("type Upw 1234");
            Do("tap LoginBtn");
            Do("tap I_WhImg");
            // After a second login the store list must still hold four rows, so stores are not
            // added a second time.
            Assert.Contains("LV_WareHouse [ListView] 4 rows", Do("answer 확인"));
        }

        [Theory]
        [InlineData("LoginPage", "back")]
        [InlineData("MainPage", "back")]
        [InlineData("Selected_WareHouse", "back")]
        [InlineData("Selected_WareHouse", "tap I_BackImg")]
        public void ExitAsksAndCancelStays(string page, string command)
        {
            // The login page needs only a start; the other pages need a login, and the store list
            // page is reached by confirming the store icon's dialog.
            if (page == "LoginPage")
                Start();
            else
                Login("hong");
            if (page == "MainPage")
            {
                Do("tap I_WhImg");
                Do("answer 확인");
            }
            // Back, or the back icon on the store menu, asks before exiting; cancelling closes the
            // dialog and leaves the page where it was.
            Do(command);
            Assert.Contains("프로그램을 종료합니다.", Phone.Dialogs.Single());
            string screen = Do("answer 취소");
            Assert.Empty(Phone.Dialogs);
            Assert.Contains("== SelmeZa." + page + " ", screen);
        }

        [Theory]
        [InlineData("back")]                                               // LoginPage
        [InlineData("type Uid hong\ntype Upw 1234\ntap LoginBtn\nback")]    // the store menu's bar
        public void ExitConfirmedEndsTheApp(string commands)
        {
            // Ending the app ends its process, so the phone runs as a process of its own here.
            var device = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Device"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true,
                StandardInputEncoding = new UTF8Encoding(false), StandardOutputEncoding = Encoding.UTF8,
            };
            // A fresh directory under the temp path, named by a new GUID, is handed to the device
            // process through its environment.
            device.Environment["SELMEZA_DEVICE_DIR"] = Path.Combine(Path.GetTempPath(), "selmeza-tests", Guid.NewGuid().ToString());
            using var app = Process.Start(device);
            // The script ends by confirming exit and then asking for a screen; closing input marks
            // the end of the commands.
            app.StandardInput.Write(commands + "\nanswer 확인\nshow\n");
            app.StandardInput.Close();
            string output = app.StandardOutput.ReadToEnd();
            app.WaitForExit();
            Assert.Contains("ALERT SelmeZa | 프로그램을 종료합니다.", output);
            // The show command must never be echoed, so the process ended before reading it, and
            // its exit code must be nonzero.
            Assert.DoesNotContain("> show", output);
            Assert.NotEqual(0, app.ExitCode);
        }

        [Fact]
        public void DatabaseDownShowsErrorPageThatWaitsForTheNetwork()
        {
            Start();
            // Binding to port zero lets the system pick a free port, which is released at once so
            // connections to it are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The shared port points at the closed port only for the login tap and is restored to
            // 3306 before any assertion can fail.
            Common_Datas.DB_Port = closedPort;
            Do("type Uid hong");
            Do("type Upw 1234");
            string screen = Do("tap LoginBtn");
            Common_Datas.DB_Port = 3306;
            Assert.Contains("== SelmeZa.ErrorPage", screen);
            // The error label names the login page's Get_LoginData method and carries the
            // connection failure text.
            Assert.Contains("L_ErrMsg [Label] [] SelmeZa.LoginPage+<Get_LoginData>", screen);
            Assert.Contains("Unable to connect", screen);
            // Back on the error page keeps it open and asks nothing.
            Assert.Contains("== SelmeZa.ErrorPage", Do("back"));
            Assert.Empty(Phone.Dialogs);

            // With the network off, the retry button stays on the error page with the
            // no-connection text and toast; once on, it returns to the login page.
            Do("network off");
            screen = Do("tap B_BeforePage");
            Assert.Contains("L_ErrT [Label] 인터넷 연결을 찾을 수 없습니다.", screen);
            Assert.Contains("TOAST 인터넷을 연결하고 눌러주세요.", screen);

            Do("network on");
            screen = Do("tap B_BeforePage");
            Assert.Contains("== SelmeZa.LoginPage", screen);
            Assert.Contains("LoginBtn [Button] 로그인", screen);
        }

        [Theory]
        [InlineData("on", false)]
        [InlineData("off", true)]
        public void ResumeAlertsOnlyWithoutNetwork(string network, bool alert)
        {
            Start();
            Do("network " + network);
            Do("sleep");
            Do("resume");
            // The network state is set before sleep and resume, and the internet-failure dialog
            // must appear only when it was off.
            Assert.Equal(alert, Phone.Dialogs.Any(d => d.Contains("인터넷 연결 실패")));
        }

        [Fact]
        public void NewerVersionAlertsThenUpdateOpensDownload()
        {
            // The version in the init table is raised before start, so the installed version is
            // older and the upgrade alert opens.
            string screen = Start(db => Execute("UPDATE 0_app_init SET Version = '2.0.0'"));
            string alert = Phone.Dialogs.Single();
            Assert.Contains("업그레이드를 시작합니다..", alert);
            Assert.Contains("설치 버전 : 1.0.0.0", alert);
            Assert.Contains("최신 버전 : 2.0.0", alert);

            // Answering the alert opens the update view with the latest version, and its update
            // button opens the download address recorded by the phone.
            screen = Do("answer OK");
            Assert.Contains("== SelmeZa.CommonPage.AutoUpdateView", screen);
            Assert.Contains("L_Version [Label] 2.0.0", screen);
            Do("tap B_Update");
            Assert.Equal(new[] { "https://example.com/selmeza.apk" }, Phone.Opened);
        }

        [Fact]
        public void DoubleTapOnVersionThanksAndShowsCreditsUntilTheyClose()
        {
            Start();
            var block = Phone.Find<StackLayout>("ST_REV");
            var loop = MainLoop.Current;
            // The tap is raised on the main loop through the version block's single tap
            // recognizer.
            loop.Run(() => block.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(block));
            // Running the loop until the credits popup opens; its screen and both toasts are then
            // checked.
            Assert.True(loop.RunUntil(() => Phone.Popup is Developer, Limit));
            Assert.Contains("새봄상회 개발진", Phone.Screen());
            Assert.Contains("개발기간동안 도움 주신 모든 분들 너무 너무 감사합니다. ^^~", Phone.Toasts);
            Assert.Contains(Phone.Toasts, t => t.StartsWith("만든사람 :"));

            // Running until idle lets the popup close on its own, after which no popup remains and
            // nothing has crashed.
            Assert.True(loop.RunUntilIdle(Limit));
            Assert.Null(Phone.Popup);
            Assert.Empty(Phone.Crashes);
        }
    }
}
