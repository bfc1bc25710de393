using Android.App;
using Android.Widget;
using SelmeZa.Droid.Services;

[assembly: Xamarin.Forms.Dependency(typeof(MessageAndroid))]
namespace SelmeZa.Droid.Services
{
    /// <summary>
    /// Android implementation of the shared IMessage contract: the message is shown as a toast.
    /// </summary>
    public class MessageAndroid : IMessage
    {
        public void LongAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
        }

        public void ShortAlert(string message)
        {
            Toast.MakeText(Application.Context, message, ToastLength.Short).Show();
        }
    }
}
