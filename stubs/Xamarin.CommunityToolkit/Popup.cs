// Stand-in for Xamarin.CommunityToolkit (not served here): Popup and ShowPopupAsync only. A popup
// shown with ShowPopupAsync stands on top of the page it was shown from (Popup.Open, which the
// device's screen reads) until Dismiss(result) completes the awaiting call with that result, or a
// tap outside (LightDismiss) completes it with null when IsLightDismissEnabled.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty("Content")]
    public class Popup : VisualElement
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) => { if (n is View v) v.Parent = (Element)b; });
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
        public static readonly BindableProperty IsLightDismissEnabledProperty = BindableProperty.Create(nameof(IsLightDismissEnabled), typeof(bool), typeof(Popup), true);

        static readonly List<Popup> open = new List<Popup>();
        TaskCompletionSource<object> result;

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public bool IsLightDismissEnabled { get => (bool)GetValue(IsLightDismissEnabledProperty); set => SetValue(IsLightDismissEnabledProperty, value); }

        /// <summary>The popups on screen, the top one last.</summary>
        public static IReadOnlyList<Popup> Open { get { lock (open) return open.ToList(); } }

        internal Task<object> Show(Page page)
        {
            Parent = page;
            result = new TaskCompletionSource<object>();
            lock (open)
                open.Add(this);
            return result.Task;
        }

        public void Dismiss(object result)
        {
            lock (open)
                if (!open.Remove(this))
                    return;
            this.result.TrySetResult(result);
        }

        /// <summary>A tap outside the popup.</summary>
        public void LightDismiss()
        {
            if (IsLightDismissEnabled)
                Dismiss(null);
        }

        /// <summary>Closes every popup on screen, as the app's own window going away does.</summary>
        public static void CloseAll()
        {
            foreach (var popup in Open)
                popup.Dismiss(null);
        }
    }
}

namespace Xamarin.CommunityToolkit.Extensions
{
    public static class NavigationExtensions
    {
        public static Task<object> ShowPopupAsync(this INavigation navigation, Popup popup)
        {
            Page page = navigation.ModalStack.LastOrDefault() ?? navigation.NavigationStack.LastOrDefault() ?? Application.Current?.MainPage;
            return popup.Show(page);
        }
    }
}
