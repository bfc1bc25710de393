// Stand-in for Android.App (Mono.Android): Activity and its lifecycle callbacks, Application.Context
// and the [Activity] attribute, with only the members the app's Android head calls or overrides.
// The system's side (creating activities, running their lifecycle, the back stack) is
// Headless.ActivityManager in this assembly.
using System;
using Android.Content;
using Android.OS;
using Headless;

namespace Android.App
{
    public class Activity : Context
    {
        /// <summary>True once Finish was called (or the system finished it).</summary>
        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        /// <summary>The back key; by default the activity finishes.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void Finish() => ActivityManager.Finish(this);

        internal void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
    }

    public class Application : Context
    {
        static readonly Application context = new Application();

        /// <summary>The application's context.</summary>
        public static Context Context => context;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
    }
}
