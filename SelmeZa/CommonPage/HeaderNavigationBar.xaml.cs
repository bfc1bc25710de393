/*
 * Header bar control that shows the user id and selected warehouse from the shared static
 * Common_Datas values, and handles taps on its back, logout and store-change images. The back
 * handler reads the type name of the top page on the app's main navigation stack and picks an
 * action. From the main or warehouse page it asks to end the app; from the stock list it opens a
 * warehouse page; elsewhere it usually pops.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


namespace SelmeZa.CommonPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderNavigationBar : StackLayout

    {
        public HeaderNavigationBar()
        {
            InitializeComponent();

            // The labels are filled once here, so later changes to Common_Datas do not refresh a
            // header that already exists.
            L_Id.Text = Common_Datas.Uid;
            L_Wh.Text = Common_Datas.Selected_WH;

        }

        async void Tapped_BackImg(object sender, EventArgs e)
        {
            // Page types without a ToString override return their namespace-qualified type name,
            // which is why the cases below use full names.
            string topPageName = Application.Current.MainPage.Navigation.NavigationStack[Application.Current.MainPage.Navigation.NavigationStack.Count - 1].ToString();

            switch (topPageName)
            {
                case "SelmeZa.MainPage":
                case "SelmeZa.Selected_WareHouse":
                    
                    END_APP();
                    
                    break;
                case "SelmeZa.Selected_StockList":

                    // A new warehouse page is pushed for the stored warehouse, instead of popping
                    // back to an earlier page.
                    await Navigation.PushAsync(new SelmeZa.Selected_WareHouse(Common_Datas.Selected_WH));

                    break;

                case "SelmeZa.Search_SaleCategory":

                    Search_SaleCategory Page = Application.Current.MainPage.Navigation.NavigationStack.OfType<Search_SaleCategory>().LastOrDefault();
                   
                    // The static Page_gb flag sets the back behaviour. With "category" the page is
                    // popped. With "sname" the flag is reset and the category search runs again on
                    // the newest Search_SaleCategory in the stack, so the user stays on that page.
                    if (Search_SaleCategory.Page_gb.Equals("category"))
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation?.PopAsync();
                        });
                    }
                    else if (Search_SaleCategory.Page_gb.Equals("sname"))
                    {
                        Search_SaleCategory.Page_gb = "category";
                        await Page.DoSearchCategory();
                    }                    
                    
                    break;


                default:
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await Navigation?.PopAsync();
                    });
                    break;
            }
        }


        async void Tapped_LogoutImg(object sender, EventArgs e)
        {

            var answer = await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "로그아웃 합니다.", "확인", "취소");

            if (answer)
            {
                LogoutActivity.Logout();
            }
        }


        async void Tapped_StoreChangeImg(object sender, EventArgs e)
        {

            // Users whose group equals "매니저" get no prompt and cannot change store.
            if (Common_Datas.Ugroup.Equals("매니저")) return;

            var answer = await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "선택매장을 변경 합니다.", "확인", "취소");

            if (answer)
            {

                Common_Datas.Selected_WH = "";
                // Setting a new MainPage discards the whole navigation stack, and the cleared
                // warehouse leaves no store selected.
                Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new MainPage());



            }
        }


        public static async void END_APP()
        {

            var answer = await Application.Current.MainPage.DisplayAlert(Common_Datas.GetAppName, "프로그램을 종료합니다.", "확인", "취소");

            if (answer)
            {

                // The process is killed only after the user confirms.
                System.Diagnostics.Process.GetCurrentProcess().Kill();
                return;
               
            }
            
        }
        
    }
}
