/*
 * Plays a fixed animation sequence in a popup and then closes it. The constructor starts the
 * sequence, and each step shows one element, rotates it for 10000 ms, hides it and shows the next
 * after a Delay_1sec pause.
 */
using System;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Developer : Popup
    {
        public Developer()
        {
            InitializeComponent();
            // Show_Image is async void, so the constructor returns at its first await while the
            // animation keeps running.
            Show_Image();
        }

        public async void Show_Image()
        {
            // Rotation and fade-in both last 10000 ms, so WhenAll ends after about ten seconds.
            await Task.WhenAll(
                        Developer_N.RotateTo(360, 10000),
                        Developer_N.FadeTo(1, 10000)
                );
            Developer_N.IsVisible = false;
            Developer_S.IsVisible = true;
            await Task.Delay(Common_Datas.Delay_1sec);
            // The spin direction alternates from element to element.
            await Task.WhenAll(
                        Developer_S.RotateTo(-360, 10000)
                );
            Developer_S.IsVisible = false;
            Developer_C.IsVisible = true;
            await Task.Delay(Common_Datas.Delay_1sec);
            await Task.WhenAll(
                        Developer_C.RotateTo(360, 10000)
                );
            Developer_C.IsVisible = false;
            Developer_J.IsVisible = true;
            await Task.Delay(Common_Datas.Delay_1sec);
            await Task.WhenAll(
                        Developer_J.RotateTo(-360, 10000)
                );
            Developer_J.IsVisible = false;
            Developer_SS.IsVisible = true;
            await Task.Delay(Common_Datas.Delay_1sec);
            // The last rotating element fades out instead of in.
            await Task.WhenAll(
                        Developer_SS.RotateTo(360, 10000),
                        Developer_SS.FadeTo(0, 10000)
                );
            Developer_SS.IsVisible = false;
            L_Txt.IsVisible = true;
            await Task.Delay(Common_Datas.Delay_1sec);
            // Closes the popup with an empty-string result after five 10000 ms rotations and five
            // Delay_1sec pauses.
            Dismiss("");
        }
    }
}
