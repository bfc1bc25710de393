// Stand-in for Android.Widget.Toast (Mono.Android): a shown toast is recorded on the phone's
// display (Headless.Display.Toasts), which the device console prints as TOAST lines.
using Android.Content;
using Headless;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast
    {
        readonly string text;

        Toast(string text)
        {
            this.text = text;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Display.ShowToast(text);
    }
}
