// Part of the headless phone: what the system shows of the app (the Forms activity on top, its
// application and the page on screen) and switching the phone on afresh for the next run in the
// same process (Xamarin.Forms keeps process-wide statics, so one app runs at a time).
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Headless
{
    public static class Handset
    {
        static FormsAppCompatActivity FormsActivity => ActivityManager.Top as FormsAppCompatActivity;

        /// <summary>The Forms application the activity on top shows, or null.</summary>
        public static Application Application => FormsActivity?.LoadedApplication;

        /// <summary>True once the activity on top shows a Forms application on its window.</summary>
        public static bool ShowsApplication => FormsActivity?.Platform?.IsAttached == true && Application != null;

        /// <summary>The root page on top: the last modal, or the main page.</summary>
        public static Page Root => FormsActivity?.Platform?.Root;

        /// <summary>The root on top and the pages inside it that are on screen, the innermost last.</summary>
        public static IReadOnlyList<Page> Chain => Root == null ? new List<Page>() : HeadlessPlatform.Chain(Root);

        /// <summary>The page on screen.</summary>
        public static Page Page
        {
            get
            {
                var chain = Chain;
                return chain.Count == 0 ? null : chain[chain.Count - 1];
            }
        }

        /// <summary>
        /// The phone is switched on afresh: a new main loop on the calling thread, no activity, no
        /// dialog, toast, popup or timer of a previous run, the network on.
        /// </summary>
        public static void Reset()
        {
            MainLoop.Bind();
            HeadlessPlatformServices.StopTimers();
            ActivityManager.Reset();
            Display.Reset();
            Popup.CloseAll();
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        }
    }
}
