// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res and Android.Util
// (Mono.Android): Context, Intent(Context, Type), the two manifest enums the head's [Activity]
// uses, and the display metrics of the phone (1080 x 2340 pixels at density 3) read through
// Context.Resources.DisplayMetrics. Only called members.
using System;
using Headless;

namespace Android.Content
{
    public abstract class Context
    {
        static readonly Res.Resources resources = new Res.Resources();

        public virtual Res.Resources Resources => resources;

        /// <summary>Asks the system to start the activity; it starts on the main thread once the caller returns.</summary>
        public virtual void StartActivity(Intent intent) => ActivityManager.StartActivity(intent);
    }

    public class Intent
    {
        public Intent(Context packageContext, Type type)
        {
            Context = packageContext;
            Component = type;
        }

        internal Context Context { get; }

        /// <summary>The activity class the intent names.</summary>
        public Type Component { get; }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Sensor = 4
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        static readonly Util.DisplayMetrics metrics = new Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 3f };

        public Util.DisplayMetrics DisplayMetrics => metrics;
    }
}

namespace Android.Util
{
    public class DisplayMetrics
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }
}
