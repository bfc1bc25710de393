// Stand-in for Xamarin.Forms' Android platform, headless: FormsAppCompatActivity (LoadApplication
// and the activity lifecycle turned into Application start/sleep/resume, as the real one does) and
// the platform behind it, which does the renderer's part that the Forms core relies on: the page
// on screen (MainPage, the top modal, the current page of a NavigationPage) is platform-enabled
// and gets OnAppearing/OnDisappearing as pushes, pops, modals and MainPage change; modals are kept
// as Android keeps them; PushAsync without a NavigationPage throws as on Android; and the back key
// goes to the page on top.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        enum State { Uninitialized, Create, Start, Resume, Pause, Stop, Restart, Destroy }

        Application application;
        State previous, current;

        internal HeadlessPlatform Platform { get; private set; }

        protected void LoadApplication(Application application)
        {
            if (this.application != null)
                this.application.PropertyChanged -= AppOnPropertyChanged;
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            application.PropertyChanged += AppOnPropertyChanged;
            SetPage(application.MainPage);
        }

        public override void OnBackPressed()
        {
            if (Platform != null && Platform.HandleBackPressed())
                return;
            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Application.ClearCurrent();
            Changed(State.Create);
        }

        protected override void OnStart()
        {
            base.OnStart();
            Changed(State.Start);
        }

        protected override void OnResume()
        {
            base.OnResume();
            Changed(State.Resume);
            // The window is drawn: the page on screen appears.
            Platform?.Attach();
        }

        protected override void OnPause()
        {
            base.OnPause();
            Changed(State.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            Changed(State.Stop);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            Changed(State.Restart);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (application != null)
                application.PropertyChanged -= AppOnPropertyChanged;
            Platform?.Detach();
            Changed(State.Destroy);
        }

        void Changed(State state)
        {
            previous = current;
            current = state;
            if (application == null)
                return;
            if (previous == State.Create && current == State.Start)
                application.SendStart();
            else if (previous == State.Restart && current == State.Start)
                application.SendResume();
            else if (previous == State.Pause && current == State.Stop)
                application.SendSleep();
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "MainPage")
                SetPage(application.MainPage);
        }

        void SetPage(Page page)
        {
            if (!Forms.IsInitialized)
                throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before this");
            if (Platform == null)
                Platform = new HeadlessPlatform(current == State.Resume);
            Platform.SetPage(page);
        }

        /// <summary>The application this activity shows (for the headless phone).</summary>
        internal Application LoadedApplication => application;
    }

    /// <summary>The renderer's part of the Android platform, with no native view.</summary>
    sealed class HeadlessPlatform : INavigation
    {
        readonly List<Page> modals = new List<Page>();
        readonly HashSet<Page> hooked = new HashSet<Page>();
        Page page;
        bool attached;

        public HeadlessPlatform(bool attached)
        {
            this.attached = attached;
        }

        /// <summary>The root on top: the last modal, or the main page.</summary>
        public Page Root => modals.LastOrDefault() ?? page;

        public bool IsAttached => attached;

        /// <summary>The page on top and the pages it shows: NavigationPage/TabbedPage current page, FlyoutPage detail.</summary>
        public static List<Page> Chain(Page root)
        {
            var chain = new List<Page>();
            for (var p = root; p != null && !chain.Contains(p); p = Inner(p))
                chain.Add(p);
            return chain;
        }

        static Page Inner(Page p)
        {
            if (p is IPageContainer<Page> container)
                return container.CurrentPage;
            if (p is FlyoutPage flyout)
                return flyout.Detail;
            return null;
        }

        public void SetPage(Page newRoot)
        {
            if (page == newRoot)
                return;
            if (page != null)
            {
                foreach (var root in modals.Concat(new[] { page }).ToList())
                    Hide(root, true);
                modals.Clear();
            }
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
            // A page's OnAppearing may push, pop or replace pages (shown by the hooks as it happens):
            // go down what is on screen now, and stop at a page no longer on screen.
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

        /// <summary>A page taken off the platform loses its renderer: no longer platform-enabled.</summary>
        static void Disable(Page root)
        {
            root.IsPlatformEnabled = false;
            IEnumerable<Page> children = root is NavigationPage nav ? nav.Pages
                : root is MultiPage<Page> multi ? multi.Children
                : root is FlyoutPage flyout ? new[] { flyout.Flyout, flyout.Detail }
                : Enumerable.Empty<Page>();
            foreach (var child in children.Where(c => c != null && c != root).ToList())
                Disable(child);
        }

        bool IsVisible(Page p) => attached && Root != null && Chain(Root).Contains(p);

        void Hook(Page p)
        {
            if (!(p is IPageContainer<Page>) && !(p is FlyoutPage))
                return;
            if (!hooked.Add(p))
                return;
            string property = p is FlyoutPage ? "Detail" : "CurrentPage";
            p.PropertyChanging += (sender, e) =>
            {
                if (e.PropertyName != property || !IsVisible(p))
                    return;
                var inner = Inner(p);
                if (inner != null)
                    Hide(inner, false);
            };
            p.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName != property || !IsVisible(p))
                    return;
                var inner = Inner(p);
                if (inner != null)
                    Show(inner);
            };
            if (p is NavigationPage nav)
            {
                nav.Popped += (sender, e) => Disable(e.Page);
                nav.PoppedToRoot += (sender, e) =>
                {
                    if (e is PoppedToRootEventArgs args)
                        foreach (var popped in args.PoppedPages)
                            Disable(popped);
                };
            }
        }

        IReadOnlyList<Page> INavigation.ModalStack => modals.ToList();

        IReadOnlyList<Page> INavigation.NavigationStack => new List<Page>();

        void INavigation.InsertPageBefore(Page page, Page before)
            => throw new InvalidOperationException("InsertPageBefore is not supported globally on Android, please use a NavigationPage.");

        Task<Page> INavigation.PopAsync() => ((INavigation)this).PopAsync(true);

        Task<Page> INavigation.PopAsync(bool animated)
            => throw new InvalidOperationException("PopAsync is not supported globally on Android, please use a NavigationPage.");

        Task<Page> INavigation.PopModalAsync() => ((INavigation)this).PopModalAsync(true);

        Task<Page> INavigation.PopModalAsync(bool animated)
        {
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var modal = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            Hide(modal, true);
            if (attached && Root != null)
                Show(Root);
            return Task.FromResult(modal);
        }

        Task INavigation.PopToRootAsync() => ((INavigation)this).PopToRootAsync(true);

        Task INavigation.PopToRootAsync(bool animated)
            => throw new InvalidOperationException("PopToRootAsync is not supported globally on Android, please use a NavigationPage.");

        Task INavigation.PushAsync(Page root) => ((INavigation)this).PushAsync(root, true);

        Task INavigation.PushAsync(Page root, bool animated)
            => throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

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

        void INavigation.RemovePage(Page page)
            => throw new InvalidOperationException("RemovePage is not supported globally on Android, please use a NavigationPage.");
    }
}
