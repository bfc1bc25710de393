/*
 * Checks the app from launch through login. The login page shows the app name and version, and a
 * missing app-init row sends startup to an error page. A good login reaches the store menu and
 * keeps the id for the next start, while a bad or empty password leaves the user on login with a
 * toast.
 */
using Xamarin.Essentials;
using Xunit;

namespace SelmeZa.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartShowsLoginWithVersionAndRememberedId()
        {
            string screen = Start();
            Assert.Contains("== SelmeZa.LoginPage (stack 1) ==", screen);
            Assert.Contains("LAppName [Label] (double tap) SelmeZa", screen);
            Assert.Contains("LFileVersion [Label] (double tap) 1.0.0.0", screen);
            // The login button must be enabled on a fresh start.
            Assert.DoesNotContain("LoginBtn [Button] (disabled)", screen);

            Do("type Uid hong");
            Do("type Upw 1234");
            Do("tap LoginBtn");
            // The second start shows the id that the login stored.
            screen = Phone.Start();
            Assert.Contains("Uid [Entry] hong", screen);
        }

        [Fact]
        public void StartWithoutAppInitShowsErrorPage()
        {
            // With no 0_app_init rows the version check fails, so startup stops on the error page.
            string screen = Start(db => Execute("DELETE FROM 0_app_init"));
            Assert.Contains("== SelmeZa.ErrorPage", screen);
            Assert.Contains("버전 확인에 실패 했습니다.", screen);
        }

        [Fact]
        public void LoginReachesStoreMenuWithUserAndStore()
        {
            string screen = Login("hong");
            Assert.Contains("== SelmeZa.Selected_WareHouse (stack 2) ==", screen);
            Assert.Contains("L_Id [Label] hong", screen);
            Assert.Contains("L_Wh [Label] 본사_main", screen);
            // The password is kept in the secure storage, not among the plain preferences.
            Assert.Equal("", Preferences.Get("LoginPW", ""));
            Assert.Equal("1234", SecureStorage.GetAsync("LoginPW").Result);
        }

        /// <summary>
        /// An empty password is rejected with the same toast as a wrong one.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData("9999")]
        public void WrongOrEmptyPasswordStaysOnLogin(string pw)
        {
            Start();
            Do("type Uid hong");
            Do("type Upw " + pw);
            string screen = Do("tap LoginBtn");
            Assert.Contains("== SelmeZa.LoginPage", screen);
            Assert.Contains("TOAST 아이디 또는 비밀번호 오류입니다.", screen);
        }
    }
}
