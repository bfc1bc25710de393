// Part of the headless phone (stand-in for Android's activity manager): creates the activity an
// Intent names and runs its lifecycle on the main thread, keeps the back stack, finishes NoHistory
// activities once they are left, and carries the back key and the app going to the background and
// coming back. As on Android, StartActivity and Finish take effect on the main thread after the
// caller returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;

namespace Headless
{
    public static class ActivityManager
    {
        static readonly List<Activity> stack = new List<Activity>();

        /// <summary>The back stack, the activity on screen last.</summary>
        public static IReadOnlyList<Activity> Activities => stack.ToList();

        public static Activity Top => stack.LastOrDefault();

        /// <summary>False while the app is in the background (after Sleep).</summary>
        public static bool InForeground { get; private set; }

        /// <summary>Forgets every activity (no lifecycle is run): the phone is switched on afresh.</summary>
        public static void Reset()
        {
            stack.Clear();
            InForeground = false;
        }

        /// <summary>The activity type marked [Activity(MainLauncher = true)] in the assembly.</summary>
        public static Type FindMainLauncher(Assembly assembly)
        {
            return assembly.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>The launcher starts the app: the activity is created, started and resumed (on the calling thread).</summary>
        public static Activity Launch(Type activityType)
        {
            InForeground = true;
            var activity = (Activity)Activator.CreateInstance(activityType);
            stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            return activity;
        }

        internal static void StartActivity(Intent intent)
        {
            var loop = MainLoop.Current;
            loop.Post(() => loop.Run(() => Start(intent.Component)));
        }

        static void Start(Type activityType)
        {
            var previous = Top;
            if (previous != null && !previous.IsFinishing)
                previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(activityType);
            stack.Add(activity);
            activity.PerformCreate(null);
            activity.PerformStart();
            activity.PerformResume();
            if (previous != null && !previous.IsFinishing)
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    previous.IsFinishing = true;
                    stack.Remove(previous);
                    previous.PerformDestroy();
                }
            }
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            var loop = MainLoop.Current;
            loop.Post(() => loop.Run(() => Remove(activity)));
        }

        static void Remove(Activity activity)
        {
            if (!stack.Contains(activity))
                return;
            bool onTop = activity == Top;
            if (onTop && InForeground)
                activity.PerformPause();
            stack.Remove(activity);
            if (onTop && InForeground && Top != null)
            {
                Top.PerformRestart();
                Top.PerformStart();
                Top.PerformResume();
            }
            if (onTop && InForeground)
                activity.PerformStop();
            activity.PerformDestroy();
            if (stack.Count == 0)
                InForeground = false;
        }

        /// <summary>The back key: the activity on screen handles it.</summary>
        public static void Back() => Top?.OnBackPressed();

        /// <summary>The app goes to the background (the home key, or another app comes in front).</summary>
        public static void Sleep()
        {
            if (Top == null || !InForeground)
                return;
            InForeground = false;
            Top.PerformPause();
            Top.PerformStop();
        }

        /// <summary>The app comes back to the front.</summary>
        public static void Resume()
        {
            if (Top == null || InForeground)
                return;
            InForeground = true;
            Top.PerformRestart();
            Top.PerformStart();
            Top.PerformResume();
        }
    }
}
