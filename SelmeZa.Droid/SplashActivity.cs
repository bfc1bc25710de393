/*
 * Launcher splash screen that, on each resume, waits briefly on a background task and then opens
 * MainActivity.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace SelmeZa.Droid
{
    /// <summary>
    /// NoHistory drops this activity from the back stack once MainActivity opens, so Back does not
    /// return here.
    /// </summary>
    [Activity(Label = "담소보니", Theme = "@style/Theme.Splash", MainLauncher = true, NoHistory = true, ScreenOrientation = Android.Content.PM.ScreenOrientation.Sensor, ConfigurationChanges = Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
    public class SplashActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            // The lambda discards the task from SimulateStartup, so startupWork completes at its
            // first await, before navigation happens.
            Task startupWork = new Task(() => { SimulateStartup(); });
            startupWork.Start();
        }

        async Task SimulateStartup()
        {
            await Task.Delay(100);
            StartActivity(new Intent(Application.Context, typeof(MainActivity)));
        }
    }
}
