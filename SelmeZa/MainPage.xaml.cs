/*
 * Lists warehouse names from LoginPage.G_Snames, filters them without regard to case as the user
 * types, and opens a Selected_WareHouse page for the tapped name. The choice is stored lowercase
 * in Common_Datas.Selected_WH. When that value is set, OnAppearing pushes that warehouse's page
 * again instead of reloading the list.
 */
using SelmeZa.CommonPage; 
using System; 
using System.Collections.Generic; 
using System.Linq; 
using Xamarin.Essentials; 
using Xamarin.Forms; 
using Xamarin.Forms.Internals; 
using Xamarin.Forms.Xaml; 
 
namespace SelmeZa{ 
    public partial class MainPage : ContentPage 
    { 
        /// <summary>
        /// Full, unfiltered copy of the names; the text filter always works from this list, not
        /// from the current ItemsSource.
        /// </summary>
        List<string> wh_list = new List<string>();
        public MainPage()
        {
            InitializeComponent();
        }
        public void Get_WarehouseName()
        {
            LV_WareHouse.SelectedItem = null;

            // Cleared first so repeated calls don't add the names twice.
            wh_list.Clear();

            for (int i = 0; i < LoginPage.G_Snames.Count; i++)
            {
                wh_list.Add(LoginPage.G_Snames[i]);
            }

            LV_WareHouse.ItemsSource = wh_list;
        }

        /// <summary>
        /// An empty or null entry matches every name because Contains("") is true. For example,
        /// "ab" shows both "Lab" and "ABC".
        /// </summary>
        private void E_WareHouse_TextChanged (object sender, TextChangedEventArgs e)
        {
            // 대소문자 구분 없이 검색하기 위해 ToLower 사용
            LV_WareHouse.ItemsSource = wh_list.Where(f => f.ToLower().Contains((e.NewTextValue ?? string.Empty).ToLower())).ToList();
        }

        private async void LV_WareHouse_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                // Resetting the selection lets a second tap on the same row raise this event
                // again. The reset also raises it with null, which the check above ignores.
                LV_WareHouse.SelectedItem = null;

                Common_Datas.Selected_WH = e.SelectedItem.ToString().ToLower();

                await Navigation.PushAsync(new Selected_WareHouse(Common_Datas.Selected_WH));
            }
        }

        protected  override bool OnBackButtonPressed()
        {
            HeaderNavigationBar.END_APP();

            // Returning true stops the default back navigation.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (!String.IsNullOrEmpty(Common_Datas.Selected_WH))
            {
                Navigation.PushAsync(new Selected_WareHouse(Common_Datas.Selected_WH));
            }
            else
            {
                Get_WarehouseName();
            }
        }


    }
}
