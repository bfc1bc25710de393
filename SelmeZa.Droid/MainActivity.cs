using Android.App;
using Android.Content.PM;
using Android.OS;

namespace SelmeZa.Droid
{
    /// <summary>
    /// The Forms activity the splash screen starts: it sets up Xamarin.Forms, tells the shared app
    /// the screen size in device-independent units (the popups size themselves from it) and loads
    /// the app.
    /// </summary>
    [Activity(Label = "SelmeZa", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize)]
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);

            var metrics = Resources.DisplayMetrics;
            App.ScreenWidth = (int)(metrics.WidthPixels / metrics.Density);
            App.ScreenHeight = (int)(metrics.HeightPixels / metrics.Density);

            LoadApplication(new App());
        }
    }
}
