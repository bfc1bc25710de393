/*
 * Shows a single image in a square popup whose side is the shorter of the screen's width and
 * height. The constructor takes an image string, removes "Uri: " from it and loads it into I_Img
 * through Common_Datas.SetImageSource.
 */
using System;
using System.Collections.Generic;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SelmeZa.ModelCS;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pop_ShowPhoto : Popup
    {
        public List<Model_StockSearchBM> DataList = new List<Model_StockSearchBM>();
        public Pop_ShowPhoto(string Name_str)
        {
            #region 팝업사이즈 물리키 해상도 사용

            // For example, a 400 by 800 screen gives a 400 by 400 popup.
            if (App.ScreenWidth < App.ScreenHeight)
                Resources["dPopSize"] = new Size(App.ScreenWidth, App.ScreenWidth);
            else
                Resources["dPopSize"] = new Size(App.ScreenHeight, App.ScreenHeight);

            #endregion

            InitializeComponent();

            Name_str = Name_str.Replace("Uri: ", "");

            Set_Img(Name_str);
        }

        /// <summary>
        /// Async void, so the constructor does not wait and the image appears once loading
        /// finishes.
        /// </summary>
        public async void Set_Img(string l_str)
        {
            await Common_Datas.SetImageSource(I_Img, l_str);
        }
    }
}
