/*
 * Shows an error screen that first checks the network, then either logs and displays the error or
 * shows a no-connection message with a toast. A missing user id or department falls back to the
 * shared values in Common_Datas. The hardware back button is blocked, so the only way out is the
 * button, which opens LoginPage once the network check passes.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorPage : ContentPage
    {
        string Page = string.Empty;
        string ErrMsg = string.Empty;
        string Uid = string.Empty;
        string Depart = string.Empty;

        public ErrorPage(string p_page,string p_err = null, string p_uid = null, string p_depart = null)
        {
            InitializeComponent();
            Page   = p_page;
            ErrMsg = p_err;
            Uid    = p_uid;
            if (string.IsNullOrEmpty(Uid) == true)
            {
                Uid = Common_Datas.Uid;
            }
            Depart    = p_depart;
            if (string.IsNullOrEmpty(Depart) == true)
            {
                Depart = Common_Datas.Udept;
            }
            // N_Connected is async void, so the constructor returns before the network check
            // finishes.
            N_Connected();
        }

        public async void N_Connected()
        {
            //인터넷 체크후 재연결
            if (await Common_Datas.Network_Check(2) == true)
            {
                Network_True();
            }
            else
            {
                Network_False();
            }

        }
        public void Network_True()
        {
            // 기존에 인터넷이 끊어졌던 것은 로그 기록 제외
            if (ErrMsg == null || ErrMsg.Contains("Network subsystem is down.") == false)
            {
                // A null ErrMsg is still logged; only messages containing the network-down text
                // are skipped.
                LogActivity.Insert_Log(Page, ErrMsg, Uid, Depart);
            }
            // For example, Page "Main" and ErrMsg "x" display as "Main\n  x".
            L_ErrMsg.Text = Page + "\n  " + ErrMsg;
        }

        public void Network_False()
        {
            L_ErrT.Text = "인터넷 연결을 찾을 수 없습니다.";
            L_ErrMsg.Text = "네트워크 케이블, 모뎀, 라우터 또는 Wi-Fi를 확인하여 인터넷을 연결 하고 다시 시도해주세요.";

            DependencyService.Get<IMessage>().LongAlert("인터넷을 연결하고 눌러주세요.");
        }
        async void B_BeforePage_Clicked(object sender, EventArgs e)
        {
            //인터넷 체크후 재연결
            if (await Common_Datas.Network_Check(2) == true)
            {
                // PushAsync keeps this page on the navigation stack beneath LoginPage.
                await Navigation.PushAsync(new LoginPage());
            }
            else
            {
                Network_False();
            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press.
            return (true);
        }
    }
}
