/*
 * Shows a password-change page with the user's ID and phone. If the entered password passes the
 * checks, it is sent to the `App_Login` procedure in 'ChangePW' mode, then saved on the device. A
 * log entry is written and the app then moves to the main page.
 */
using MySqlConnector;
using System;
using System.Reflection;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChangePW : ContentPage
    {
        public ChangePW()
        {
            InitializeComponent();
            L_Name.Text = Common_Datas.Uid;
            L_Phone.Text = Common_Datas.Uphone;
        }

        private void Upw_Focused(object sender, FocusEventArgs e)
        {
            // The password label turns red while the entry has focus and back to white when it
            // loses focus.
            L_Upw.TextColor = Color.Red;
        }
        private void Upw_Unfocused(object sender, FocusEventArgs e)
        {
            L_Upw.TextColor = Color.White;
        }
        private void E_Upw_Completed(object sender, EventArgs e)
        {
            // Pressing Enter in the entry runs the same path as the button.
            ChangePwBtn_Clicked(sender, e);
        }

        /// <summary>
        /// 비밀번호 바꾸기
        /// </summary>
        private async void ChangePwBtn_Clicked(object sender, EventArgs e)
        {
            string opName = "[" + Common_Datas.Uid + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string db_command = string.Empty;
            

            if (ValidityCheck())
            {
                // The password and ID are placed inside quoted SQL literals, so both go through
                // EscapeSql first.
                db_command = "CALL `App_Login`('ChangePW', '" + EscapeSql(E_Upw.Text) + "', '" + EscapeSql(Common_Datas.Uid) + "', '', '') ";
                await Common_Datas.ExeSQL(opName, db_command, (int)Define.DBCon.DefaultCon);

                // This runs only after the update has been awaited. The ID goes to plain
                // preferences and the password to secure storage.
                Preferences.Set("LoginID", Common_Datas.Uid);
                await SecureStorage.SetAsync("LoginPW", E_Upw.Text);

                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name, "로그인 성공 - 초기 비밀번호 변경", Common_Datas.Uid, Common_Datas.Udept);


                // Replacing MainPage discards this page, so back navigation cannot return to it.
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
            
        }//endof ChangePwBtn_Clicked()

        private static string EscapeSql(string value)
        {
            // Doubles backslashes and single quotes, in that order. A null value is returned as
            // null.
            return value == null ? null : value.Replace("\\", "\\\\").Replace("'", "''");
        }

        public bool ValidityCheck()
        {
            bool blResult = false;


            if (string.IsNullOrEmpty(E_Upw.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("비밀번호를 작성해주세요.");
                E_Upw.Focus();
            }
            else if (E_Upw.Text.Length < 4)
            {
                DependencyService.Get<IMessage>().ShortAlert("4자리 비밀번호를 작성해주세요.");
                E_Upw.Focus();
            }
            else if (E_Upw.Text.Equals(L_Phone.Text.Substring(9, 4)))
            {
                // Reached when the entry equals the four characters from index 9 of the phone
                // label, for example "5678" from "010-1234-5678".
                DependencyService.Get<IMessage>().ShortAlert("초기 비밀번호와 다르게 작성해주세요.");
                E_Upw.Text = "";
                E_Upw.Focus();
            }
            else
            {
                blResult = true;
            }



            return blResult;

        }//endof ValidityCheck()

        protected override void OnAppearing()
        {
            base.OnAppearing();

            E_Upw.Focus();
        }
    }//endof class ChangePW
}//endof namespace SelmeZa
