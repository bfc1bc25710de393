using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa.CommonPage
{
    // 업데이트 안내 (LoginPage pushes it when the installed version is older)
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AutoUpdateView : ContentPage
    {
        public AutoUpdateView()
        {
            InitializeComponent();

            L_AppRev.Text = Common_Datas.GetAppRev;
            L_Version.Text = Common_Datas.INI_Version;
        }

        // The download address comes from 0_app_init.OTAURL.
        private async void B_Update_Clicked(object sender, EventArgs e)
        {
            await Launcher.OpenAsync(Common_Datas.INI_OTAURL);
        }
    }
}
