/*
 * Runs a camera barcode scanner page that stores the first decoded QR, Code 128 or EAN-13 value in
 * Common_Datas.Selected_Barcode and then pops itself off the navigation stack, so the page
 * underneath can read that shared value. OnAppearing sets the formats and starts scanning, and the
 * detection handler stops scanning before it navigates. Header taps go back, log out after a
 * confirmation, or clear the selected store and rebuild the main page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BarcodeScanner.Mobile;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Application = Xamarin.Forms.Application;
using NavigationPage = Xamarin.Forms.NavigationPage;

using SelmeZa.CommonPage;

namespace SelmeZa.CommonPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        public ScanPage()
        {
            InitializeComponent();
            // The theme key is built from Selected_Num, so a value of 2 gives "ButColor2", and
            // that key must exist in the application resources.
            string color = "ButColor" + Common_Datas.Selected_Num.ToString();
            this.Resources["DynamicColor"] = (Color)Application.Current.Resources[color];
            this.L_Id.Text = Common_Datas.Uid;
        }

        private void FlashlightButton_Clicked(object sender, EventArgs e)
        {
            Camera.TorchOn = !Camera.TorchOn;
        }

        private void SwitchCameraButton_Clicked(object sender, EventArgs e)
        {
            Camera.CameraFacing = Camera.CameraFacing == CameraFacing.Back ? CameraFacing.Front : CameraFacing.Back;
        }

        private void CameraView_OnDetected(object sender, OnDetectedEventArg e)
        {
            if (e.BarcodeResults.Count >= 1)
            {
                // Scanning stops before the pop so that later frames cannot overwrite the stored
                // value or start more pops.
                Camera.IsScanning = false;
                Common_Datas.Selected_Barcode = e.BarcodeResults[0].DisplayValue;

                // The pop is sent to the main thread because the detection event may arrive off
                // the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await Navigation.PopAsync();
                });
            }
        }

        private void Tapped_BackImg(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private async void Tapped_LogoutImg(System.Object sender, System.EventArgs e)
        {
            bool answer = await DisplayAlert(Common_Datas.GetAppName, "로그아웃 합니다.", "확인", "취소");
            if (answer == true)
            {
                LogoutActivity.Logout();
            }
        }

        private async void Tapped_StoreChangeImg(System.Object sender, System.EventArgs e)
        {
            // Users whose Ugroup equals this value return at once without any prompt, so their
            // store selection cannot change.
            if(Common_Datas.Ugroup.Equals("매니저"))
            {
                return;
            }
            bool answer = await DisplayAlert(Common_Datas.GetAppName, "선택매장을 변경 합니다.", "확인", "취소");
            if (answer == true)
            {
                // Selected_WH is cleared before a new MainPage becomes the root, and that new root
                // drops the whole navigation stack.
                Common_Datas.Selected_WH = "";
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Methods.SetSupportBarcodeFormat(BarcodeFormats.QRCode | BarcodeFormats.Code128 | BarcodeFormats.Ean13);
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
            Camera.IsScanning = true;
            Camera.Zoom = 0.7f;
            // Setting the slider to the starting zoom raises ValueChanged, which writes the same
            // 0.7 back to Camera.Zoom.
            ZoomSlider.Value = 0.7;
        }

        private void ZoomSlider_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            Camera.Zoom = (float)e.NewValue;
        }
    }
}
