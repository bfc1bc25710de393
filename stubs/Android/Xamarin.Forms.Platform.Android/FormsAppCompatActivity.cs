// Stand-in for the Android activity that shows a Xamarin.Forms app, with no renderer. The
// activity loads the app and tells it when it starts, goes to sleep and comes back (from the
// callbacks the phone drives). HeadlessPlatform does for the pages what drawing them would: the
// page on screen (the main page or the last modal, and the current page of a NavigationPage) can
// show alerts and gets OnAppearing/OnDisappearing as pages are pushed, popped or replaced, and
// the back key goes to the page on top.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Application application;
        bool started;

        internal HeadlessPlatform Platform { get; private set; }

        /// <summary>The application this activity shows (for the headless phone).</summary>
        internal Application LoadedApplication => application;

        protected void LoadApplication(Application application)
        {
            this.application = application;
            Platform = new HeadlessPlatform();
            Platform.SetPage(application.MainPage);
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "MainPage")
                    Platform.SetPage(application.MainPage);
            };
        }

        public override void OnBackPressed()
        {
            if (Platform == null || !Platform.HandleBackPressed())
                base.OnBackPressed();
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (started)
                application?.SendResume();
            else
                application?.SendStart();
            started = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // The window is on screen now: so is the page.
            Platform?.Attach();
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Platform?.Detach();
        }
    }

    /// <summary>What the pages' renderers would do for the Forms core, with no native view.</summary>
    sealed class HeadlessPlatform : INavigation
    {
        readonly List<Page> modals = new List<Page>();
        readonly HashSet<Page> hooked = new HashSet<Page>();
        Page page;
        bool attached;

        /// <summary>The root on top: the last modal, or the main page.</summary>
        public Page Root => modals.LastOrDefault() ?? page;

        public bool IsAttached => attached;

        /// <summary>The root and the pages inside it on screen (a NavigationPage's current page), the innermost last.</summary>
        public static List<Page> Chain(Page root)
        {
            var chain = new List<Page>();
            for (var p = root; p != null; p = Inner(p))
                chain.Add(p);
            return chain;
        }

        static Page Inner(Page p) => (p as NavigationPage)?.CurrentPage;

        public void SetPage(Page newRoot)
        {
            if (page == newRoot)
                return;
            foreach (var root in modals.Append(page).Where(r => r != null))
                Hide(root, true);
            modals.Clear();
            page = newRoot;
            if (newRoot == null)
                return;
            Application.Current.NavigationProxy.Inner = this;
            if (attached)
                Show(newRoot);
        }

        public void Attach()
        {
            if (attached)
                return;
            attached = true;
            if (Root != null)
                Show(Root);
        }

        public void Detach()
        {
            if (Root != null)
                Hide(Root, false);
            attached = false;
        }

        public bool HandleBackPressed() => Root?.SendBackButtonPressed() ?? false;

        void Show(Page root)
        {
            foreach (var p in Chain(root))
            {
                Hook(p);
                p.IsPlatformEnabled = true;
            }
            // OnAppearing may push, pop or replace pages (the hooks show those as they come):
            // stop at a page that is no longer on screen.
            for (var p = root; p != null && IsVisible(p); p = Inner(p))
                p.SendAppearing();
        }

        void Hide(Page root, bool removed)
        {
            var chain = Chain(root);
            for (int i = chain.Count - 1; i >= 0; i--)
                chain[i].SendDisappearing();
            if (removed)
                Disable(root);
        }

        /// <summary>A page taken off the screen for good can no longer show alerts.</summary>
        static void Disable(Page root)
        {
            root.IsPlatformEnabled = false;
            if (root is NavigationPage nav)
                foreach (var child in nav.Pages.ToList())
                    Disable(child);
        }

        bool IsVisible(Page p) => attached && Root != null && Chain(Root).Contains(p);

        void Hook(Page p)
        {
            if (!(p is NavigationPage nav) || !hooked.Add(nav))
                return;
            nav.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName == "CurrentPage" && IsVisible(nav) && nav.CurrentPage != null)
                    Hide(nav.CurrentPage, false);
            };
            nav.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentPage" && IsVisible(nav) && nav.CurrentPage != null)
                    Show(nav.CurrentPage);
            };
            nav.Popped += (sender, e) => Disable(e.Page);
            nav.PoppedToRoot += (sender, e) =>
            {
                foreach (var popped in ((PoppedToRootEventArgs)e).PoppedPages)
                    Disable(popped);
            };
        }

        IReadOnlyList<Page> INavigation.ModalStack => modals.ToList();

        IReadOnlyList<Page> INavigation.NavigationStack => throw new NotSupportedException();

        Task INavigation.PushModalAsync(Page modal) => ((INavigation)this).PushModalAsync(modal, true);

        Task INavigation.PushModalAsync(Page modal, bool animated)
        {
            if (attached && Root != null)
                Hide(Root, false);
            modals.Add(modal);
            if (attached)
                Show(modal);
            return Task.CompletedTask;
        }

        void INavigation.InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
        Task<Page> INavigation.PopAsync() => throw new NotSupportedException();
        Task<Page> INavigation.PopAsync(bool animated) => throw new NotSupportedException();
        Task<Page> INavigation.PopModalAsync() => throw new NotSupportedException();
        Task<Page> INavigation.PopModalAsync(bool animated) => throw new NotSupportedException();
        Task INavigation.PopToRootAsync() => throw new NotSupportedException();
        Task INavigation.PopToRootAsync(bool animated) => throw new NotSupportedException();
        Task INavigation.PushAsync(Page page) => throw new NotSupportedException();
        Task INavigation.PushAsync(Page page, bool animated) => throw new NotSupportedException();
        void INavigation.RemovePage(Page page) => throw new NotSupportedException();
    }
}
