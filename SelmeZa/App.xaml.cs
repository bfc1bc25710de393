/*
 * Sets up the app: the constructor starts a camera-permission request and shows the login page
 * inside a navigation page, and the lifecycle hooks act on the network. On sleep, the cancellation
 * source, stream and TCP client fields are released. On resume, a two-second connectivity check
 * runs, and if it fails an alert is shown. A static flag and two screen dimensions are kept as
 * shared app-wide values.
 */
using System;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace SelmeZa
{
    public partial class App : Application
    {
        public static bool IsUserLoggedIn { get; set; }
        public static int ScreenHeight { get; set; } = 0;  // 전역 변수
        public static int ScreenWidth { get; set; } = 0;  // 전역 변수

        public App()
        {
            InitializeComponent();
            // The task is not awaited, so MainPage is set before the permission prompt resolves,
            // and its result is discarded.
            Check_Permission();
            MainPage = new NavigationPage(new LoginPage());
        }

        /// <summary>
        /// Asks only when the current status is not Granted; any exception is logged and returns
        /// false.
        /// </summary>
        public static async Task<bool> Check_Permission()
        {
            try
            {
                var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
                if (cameraStatus != PermissionStatus.Granted)
                    cameraStatus = await Permissions.RequestAsync<Permissions.Camera>();

                return cameraStatus == PermissionStatus.Granted;
            }
            catch (Exception ex)
            {
                Console.WriteLine("권한 요청 오류: " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Polls every 200 ms, so the default of 2 seconds allows at most 10 checks; returns true
        /// on the first check that reports Internet access, otherwise false.
        /// </summary>
        public static async Task<bool> RetryInternetConnectionAsync(int retryDurationSeconds = 2)
        {
            int elapsedMs = 0;
            bool l_ret = false;

            while (elapsedMs < retryDurationSeconds * 1000)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    return true;
                }

                await Task.Delay(200);
                elapsedMs += 200;
            }
            return l_ret;
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnSleep()
        {
            base.OnSleep();
            DisconnectFromServer();
        }

        private CancellationTokenSource _cts;
        private TcpClient _client;
        private NetworkStream _stream;

        protected override async void OnResume()
        {
            base.OnResume();
            if (!await Common_Datas.Network_Check(2))
            {
                // The alert goes through the main thread because the code after the await may not
                // be running on the UI thread.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    Console.WriteLine("OnResume-인터넷 연결 실패 2초!: ");
                    await Application.Current.MainPage.DisplayAlert("인터넷 연결 실패", "2초 동안 연결을 확인했지만 실패했습니다.", "확인");
                });
            }
        }

        /// <summary>
        /// Cancels first, then releases the stream before the client. Each field is nulled, so a
        /// second call passes through the null-conditional calls harmlessly.
        /// </summary>
        private void DisconnectFromServer()
        {
            try
            {
                _cts?.Cancel();
                _cts = null;

                _stream?.Close();
                _stream?.Dispose();
                _stream = null;

                _client?.Close();
                _client?.Dispose();
                _client = null;
            }
            catch (Exception ex)
            {
                Console.WriteLine("SOCKET-소켓 정리 중 예외: " + ex.Message);
                // Apostrophes in the message are replaced with spaces before the error page is
                // built.
                Application.Current.MainPage = new NavigationPage(new ErrorPage("SOCKET", "소켓 정리 중 예외: " + ex.Message.Replace("'"," ")));
            }
        }
    }
}
