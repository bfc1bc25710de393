/*
 * Runs the login screen: on each appearance it reads the app's name and version, loads the
 * server's app settings and the group names, and may open the upgrade view, keeping the login
 * button unwired until that finishes. A login then calls a stored procedure and copies the
 * returned user row into the shared Common_Datas fields. Depending on those fields it opens the
 * password change page, rejects a manager whose department fails the warehouse check, or replaces
 * the main page. Back presses ask before ending the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        /// <summary>
        /// Static and shared with other pages; Get_GNames rebuilds it on every appearance.
        /// </summary>
        public static List<string> G_Snames = new List<string>(); // 그룹 네임을 담는다.
        public static string local_str = String.Empty;

        /// <summary>
        /// Restores the last ID so only the password is needed, and sets Common_Datas.Uid early
        /// because the log titles built before login use it.
        /// </summary>
        public LoginPage()
        {
            InitializeComponent();
            Uid.Text = Preferences.Get("LoginID", "");
            Common_Datas.Uid = Uid.Text;
            Common_Datas.Selected_WH = Preferences.Get("LastWH","본사_main");
            Upw.Focus();
        }

        /// <summary>
        /// Returns 0 when the server settings or group names could not be read, 1 when ready, and 2
        /// when the upgrade view was pushed; OnAppearing replaces the main page on 0.
        /// </summary>
        public async Task<int> Set_VersionSTR()
        {
            int l_ret = 0;
            Boolean b;
            Assembly assembly = typeof(LoginPage).Assembly;
            AssemblyName assemblyName = assembly.GetName();
            Version version = assemblyName.Version;
            LAppName.Text = assemblyName.Name;
            LFileVersion.Text = version.ToString();
            LCopyright.Text = AssemblyCopyright();
            Common_Datas.GetAppName = LAppName.Text;
            Common_Datas.GetAppRev = LFileVersion.Text;
            b = await Check_app_init();
            if (b.Equals(true))
            {
                b = await Get_GNames();
                if (b.Equals(true))
                {
                    l_ret = 1;
                    if (!LFileVersion.Text.Contains(Common_Datas.INI_Version.Substring(0, 3)))
                    {
                        await DisplayAlert(Common_Datas.GetAppName, "업그레이드를 시작합니다..\r\n설치 버전 : " + LFileVersion.Text + " \r\n최신 버전 : " + Common_Datas.INI_Version, "OK");
                        CommonPage.AutoUpdateView AUV = new CommonPage.AutoUpdateView();
                        await Application.Current.MainPage.Navigation.PushModalAsync(AUV);
                        l_ret = 2;
                    }
                }
            }
            return l_ret;
        }

        public string AssemblyCopyright()
        {
            object[] attribute = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
            if (attribute.Length == 0)
            {
                return "";
            }
            return ((AssemblyCopyrightAttribute)attribute[0]).Copyright;
        }

        void Uid_Completed(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Uid.Text))
            {
                Uid.Text.Trim();
                Upw.Focus();
            }
        }

        /// <summary>
        /// Pressing enter in the password box submits the same way the button does.
        /// </summary>
        void Upw_Completed(object sender, EventArgs e)
        {
            if (!String.IsNullOrEmpty(Upw.Text))
            {
                Upw.Text.Trim();
                LoginBtn_Clicked(sender, e);
            }
        }

        void LoginBtn_Clicked(object sender, EventArgs e)
        {
            string l_id = Uid.Text;
            string l_pw = Upw.Text;
            // Both fields must be non-empty before trimming; a value of only spaces passes this
            // check and is sent empty after the trim.
            if (!string.IsNullOrEmpty(l_id) && !string.IsNullOrEmpty(l_pw))
            {
                l_id = l_id.Trim();
                l_pw = l_pw.Trim();
                Get_LoginData(l_id, l_pw);
            }
            else
            {
                DependencyService.Get<IMessage>().ShortAlert("아이디 또는 비밀번호 오류입니다.");
                return;
            }
        }

        /// <summary>
        /// Doubles backslashes first, then single quotes, so the added backslashes are not doubled
        /// again: a'b\c becomes a''b\\c. Null is passed through.
        /// </summary>
        private static string Escape_SQL(string p_str)
        {
            if (p_str == null) return p_str;
            return p_str.Replace("\\", "\\\\").Replace("'", "''");
        }

        // 로그인 했을때 상태 체크
        public async void Get_LoginData(string p_id, string p_pw)
        {
            // The log title carries the current user ID and the method name.
            string LOG_TIT = "[" + Common_Datas.Uid + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string l_sql = string.Empty;
            l_sql = "CALL `App_Login`('Login', '" + Escape_SQL(p_id) + "', '" + Escape_SQL(p_pw) + "', '', '')";
            using (var reader = await Common_Datas.ExeSQL(LOG_TIT, l_sql, (int)Define.DBCon.DefaultCon))
            {
                if (reader.HasRows)
                {
                    // If several rows come back, each overwrites the shared fields, so the last
                    // row's values are used.
                    while (reader.Read())
                    {
                        Common_Datas.Uid = reader["user"].ToString();
                        Common_Datas.Uphone = reader["phone"].ToString();
                        Common_Datas.Upw = reader["pw"].ToString();
                        Common_Datas.Uchange = reader["check_pw"].ToString();
                        Common_Datas.Ugroup = reader["cgroup"].ToString();
                        Common_Datas.Udept = reader["department"].ToString();
                        Common_Datas.Ugb = reader["gb"].ToString();
                    }
                    // 비밀번호 변경해야할 때 변경하는 페이지로 넘김
                    if (Common_Datas.Uchange.Equals("TRUE"))
                    {
                        await Navigation.PushAsync(new ChangePW());
                    }
                    else
                    {   //  로그인 성공
                        // The ID and password are saved before the warehouse check, so they are
                        // stored even when a manager is then rejected.
                        Preferences.Set("LoginID", Common_Datas.Uid);
                        await SecureStorage.SetAsync("LoginPW", Common_Datas.Upw);
                        if (Common_Datas.Ugroup.Equals("매니저"))
                        {
                            // A manager is tied to the warehouse named by their department; if it
                            // fails the check, the login stops here with no page change.
                            if(!Common_Datas.Check_Warehouse(Common_Datas.Udept))
                            {
                                DependencyService.Get<IMessage>().ShortAlert("매장 정보 오류입니다. 관리자에게 문의하세요");
                                LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "로그인 실패 - 매장 정보 오류", Common_Datas.Uid, Common_Datas.Udept);
                                return;
                            }
                            Common_Datas.Selected_WH = Common_Datas.Udept;
                        }
                        else
                        {
                            // Other groups keep the warehouse they last chose, falling back to the
                            // same default the constructor uses.
                            Common_Datas.Selected_WH = Preferences.Get("LastWH", "본사_main");
                        }
                        LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "로그인 성공", Common_Datas.Uid, Common_Datas.Udept);
                        Application.Current.MainPage = new NavigationPage(new MainPage());
                    }
                }
                else
                {
                    DependencyService.Get<IMessage>().ShortAlert("아이디 또는 비밀번호 오류입니다.");
                    LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, "아이디 또는 비밀번호 오류입니다.", p_id, null);
                }
            }
        }

        /// <summary>
        /// Returns true when at least one row matches; with several rows the last one's values stay
        /// in the INI fields.
        /// </summary>
        public async Task<Boolean> Check_app_init()
        {
            string LOG_TIT = "[" + Common_Datas.Uid + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string l_sql = String.Empty;
            Boolean l_ret = false;
            //새로운 버전 체크
            l_sql = "SELECT * from 0_app_init where AppName = 'SelmeZa' ";
            using (var reader = await Common_Datas.ExeSQL(LOG_TIT, l_sql, (int)Define.DBCon.DefaultCon))
            {
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Common_Datas.INI_ServerName = reader["ServerName"].ToString();
                        Common_Datas.INI_Version = reader["Version"].ToString();
                        Common_Datas.INI_OTAURL = reader["OTAURL"].ToString();
                        Common_Datas.INI_ExtStr = reader["ExtStr"].ToString();
                    }
                    l_ret = true;
                }
            }

            return l_ret;
        }

        // 그룹네임을 가지고 온다.
        public async Task<Boolean> Get_GNames()
        {
            string LOG_TIT = "[" + Common_Datas.Uid + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            Boolean l_ret = false;
            String l_sql = "CALL `App_Login`('Get_GNames', '', '', '', '')";
            // The list is cleared and seeded inside the using block, so the default warehouse is
            // always first even when no rows come back.
            using (var reader = await Common_Datas.ExeSQL(LOG_TIT, l_sql, (int)Define.DBCon.DefaultCon))
            {
                G_Snames.Clear();
                G_Snames.Add("본사_main");//공동창고는 항상 넣는다.
                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        G_Snames.Add(reader["sname"].ToString());
                    }
                    // An empty result returns false, which makes Set_VersionSTR return 0 and sends
                    // the app to the error page.
                    l_ret = true;
                }
            }
            return l_ret;
        }

        /// <summary>
        /// Returning true consumes the back press so the page stays; END_APP decides whether the
        /// process ends.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            END_APP();
            return true;
        }
        public async void END_APP()
        {
            bool l_chk = await DisplayAlert(Common_Datas.GetAppName, "프로그램을 종료합니다.", "확인", "취소");
            if (l_chk)
            {
                // Runs only when the user confirms; cancelling leaves the login page as it was.
                Process.GetCurrentProcess().Kill();
            }
        }
        private async void Tapped_Developer(object sender, EventArgs e)
        {
            uint time = 2500;
            DependencyService.Get<IMessage>().ShortAlert("개발기간동안 도움 주신 모든 분들 너무 너무 감사합니다. ^^~");
            DependencyService.Get<IMessage>().ShortAlert("만든사람 : 홍길동 , 이몽룡, 성춘향, 변학도, 심청이, 방자 ");
            // Spins 2*360*25 = 18000 degrees while growing fivefold, then turns back to 9000
            // degrees while shrinking, both over 2.5 seconds.
            await Task.WhenAll(
                I_logo.ScaleTo(5.0, time),
                I_logo.RotateTo(2 * 360 * 25, time));
            await Task.WhenAll(
                I_logo.ScaleTo(1.0, time),
                I_logo.RotateTo(1 * 360 * 25, time)
            );
            // Resets rotation so the next tap starts again from zero rather than from 9000
            // degrees.
            I_logo.Rotation = 0;
            I_logo.RotationX = 0;
            I_logo.RotationY = 0;
            await Navigation.ShowPopupAsync(new Developer());
        }
        
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            activityIndicator.IsRunning = true;
            // Detaching before the startup checks and re-attaching after them keeps exactly one
            // handler even when the page appears again, since the -= also removes any handler left
            // from an earlier pass.
            LoginBtn.Clicked -= LoginBtn_Clicked;
            LoginBtn.IsEnabled = false;
            // Waits the shared delay before the network checks start.
            await Task.Delay(Common_Datas.Delay_msec);
            int l_ret = await Set_VersionSTR();
            // On failure the main page is replaced, but the code below still runs and re-enables
            // the button on the page being left.
            if (l_ret.Equals(0))
            {
                Application.Current.MainPage = new NavigationPage(new ErrorPage(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, "버전 확인에 실패 했습니다.", Common_Datas.Uid, null));
            }

            activityIndicator.IsRunning = false;
            LoginBtn.IsEnabled = true;
            LoginBtn.Clicked += LoginBtn_Clicked;
        }
    }
}
