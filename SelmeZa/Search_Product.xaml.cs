/*
 * Implements a product search page that queries a stored procedure by warehouse, search text,
 * brand and main category, then lists the matching products. Get_Product fills the shared
 * M_ProductList and binds it to the list view, and the sort buttons rebind sorted copies of that
 * list. The page passes state through Common_Datas: ScanPage leaves a barcode, and item selection
 * leaves a product code. OnAppearing reads whichever is set, clears both and reruns the search.
 * Brand and category filters come from popups that write Common_Datas.Search_Brand and
 * Search_Category, which the page then shows in its labels.
 */
using SelmeZa.CommonPage;
using SelmeZa.ModelCS;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_Product : ContentPage
    {
        /// <summary>
        /// Holds the rows from the last query in server order. Sorting binds new lists and never
        /// reorders this one, so every sort starts again from the query order.
        /// </summary>
        public List<Model_Product> M_ProductList = new List<Model_Product>();

        public Search_Product()
        {
            InitializeComponent();
            // Sets the page-level DynamicColor resource from the application's ButColor1 entry, so
            // elements here that reference DynamicColor take that color.
            Resources["DynamicColor"] =  Xamarin.Forms.Application.Current.Resources["ButColor1"];
        }

        /// <summary>
        /// Doubles each backslash and each single quote, so O'Brien becomes O''Brien. A null input
        /// returns null, and the string concatenation in Get_Product then adds nothing for it.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("'", "''");
        }

        public async Task Get_Product()
        {
            string M_Brand = L_Brand.Text;
            string M_Maincategory = L_Maincategory.Text;
            // Builds a context label from the search text in brackets and the reflected type and
            // method name. It is passed to ExeSQL along with the query.
            string curpage = "[" + E_Search.Text + "] " +  System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName +  "." + MethodBase.GetCurrentMethod().Name;
            // Calls the stored procedure with a fixed first argument, then the selected warehouse,
            // search text, brand and main category, then five empty strings. Each user value goes
            // through EscapeSql before it is placed inside quotes.
            string strSQL = "CALL `Torrizo_Cal2`('torrizo_cal2', '" + EscapeSql(Common_Datas.Selected_WH) + "','" + EscapeSql(E_Search.Text) + "', '" + EscapeSql(M_Brand) + "', '" + EscapeSql(M_Maincategory) + "', '', '', '', '', '')";
            
            activityIndicator.IsRunning = true;
            // The await lets the page start showing the running indicator before the list is
            // cleared and the query runs.
            await Task.Delay(Common_Datas.Delay_msec);
            LV_Product.ItemsSource = null;
            LV_Product.SelectedItem = null;
            M_ProductList.Clear();

            DataTableReader M_DataTableReader = await Common_Datas.ExeSQL(curpage, strSQL, (int)Define.DBCon.DefaultCon);
            // With no rows, ItemsSource stays null and M_ProductList stays empty. OnAppearing
            // relies on that empty list to show its no-data alert.
            if (M_DataTableReader.HasRows)
            {
                    while (M_DataTableReader.Read())
                    {
                        // Every named column must be present in the result set. ToString turns
                        // database nulls into empty strings, so the quantity fields can be empty
                        // and later parse to 0 when sorting.
                        M_ProductList.Add(new Model_Product(
                        M_DataTableReader["prodname"].ToString(),
                        M_DataTableReader["prodcode"].ToString(),
                        M_DataTableReader["brand"].ToString(),
                        M_DataTableReader["maincategory"].ToString(),
                        M_DataTableReader["shape"].ToString(),
                        M_DataTableReader["barcode"].ToString(),
                        M_DataTableReader["koreaname"].ToString(),
                        M_DataTableReader["searchstr"].ToString(),
                        M_DataTableReader["purchaseprice"].ToString(),
                        M_DataTableReader["price"].ToString(),
                        M_DataTableReader["mainprice"].ToString(),
                        M_DataTableReader["outletprice"].ToString(),
                        M_DataTableReader["companyname"].ToString(),
                        M_DataTableReader["incomecost"].ToString(),
                        M_DataTableReader["all_q"].ToString(),
                        M_DataTableReader["main_q"].ToString(),
                        M_DataTableReader["wh_q"].ToString(),
                        M_DataTableReader["my_q"].ToString(),
                        M_DataTableReader["d_day"].ToString(),
                        M_DataTableReader["quantity"].ToString(),
                        M_DataTableReader["rackniq"].ToString()));
                    }
                    LV_Product.ItemsSource = M_ProductList;
            }
            activityIndicator.IsRunning = false;
        }

        async void B_Scan_Clicked(object sender, EventArgs e)
        {
            E_Search.Text = string.Empty;
            Common_Datas.Selected_Barcode = string.Empty;
            await Navigation.PushAsync(new ScanPage());
        }

        void B_Check_Clicked(object sender, EventArgs e)
        {
            // Get_Product is only queued on the main thread and is not awaited, so this handler
            // returns before the query finishes.
            LV_Product.IsRefreshing = true;
            LV_Product.ItemsSource = null;
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Get_Product();
            });
            LV_Product.IsRefreshing = false;
        }

        void E_Search_Completed(object sender, EventArgs e)
        {
            // Pressing Enter in the search box follows the same path as the search button.
            B_Check_Clicked(sender, e);
        }

        async void LV_Product_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem further down raises this event again with a null item, and
            // this guard ignores that second call.
            if (LV_Product.SelectedItem == null ) return;
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            Common_Datas.Search_Brand = string.Empty;
            Common_Datas.Search_Category = string.Empty;
            ObservableCollection<Model_Product> M_ProductData = new ObservableCollection<Model_Product>() { (Model_Product)e.SelectedItem };
            
            activityIndicator.IsRunning = false;
            //증간을 위해서 PushModalAsync() 대신 PushAsync()
            LV_Product.SelectedItem = null;
            // Saves the current search text so that, on return from the detail page, OnAppearing
            // reruns the same search. Because that path is not a scan, it stays on the list and
            // does not reopen the detail page.
            Common_Datas.Selected_Prodcode = E_Search.Text;
            await Navigation.PushAsync(new Selected_Product(M_ProductData));
        }

        async void Tapped_Brand(object sender, EventArgs e)
        {
            var Result = await Navigation.ShowPopupAsync(new Pop_SearchBM("brand"));

            // An empty or null result means the popup succeeded and wrote
            // Common_Datas.Search_Brand. Any other string sends the user to ErrorPage with the
            // popup's stored page and error.
            string tempBrand = (string)Result;
            if (string.IsNullOrEmpty(tempBrand))
            {
                L_Brand.Text = Common_Datas.Search_Brand;
                // Picking a brand also clears the search text and the category filter, so the next
                // search uses only the new brand.
                E_Search.Text = string.Empty;
                Common_Datas.Search_Category = string.Empty;
                L_Maincategory.Text = Common_Datas.Search_Category;
            }
            else
                await Navigation.PushAsync(new ErrorPage(Common_Datas.Pop_Page, Common_Datas.Pop_Err));
        }

        async void Tapped_Maincategory(object sender, EventArgs e)
        {
            var Result = await Navigation.ShowPopupAsync(new Pop_SearchBM("maincategory"));

            string tempMaincategory = (string)Result;
            // Same result rule as the brand popup, but the search text and brand are left as they
            // are.
            if (string.IsNullOrEmpty(tempMaincategory))
                L_Maincategory.Text = Common_Datas.Search_Category;
            else
                await Navigation.PushAsync(new ErrorPage(Common_Datas.Pop_Page, Common_Datas.Pop_Err));
        }

        async void LV_Sorting_Clicked(object sender, EventArgs e)
        {
            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);

            // Each toggling button flips between two states. A bare label sorts descending and
            // gains ▼; a label with ▼ sorts ascending and drops it. For example, 브랜드 sorts Z to A
            // and becomes 브랜드▼, and the next tap sorts A to Z and becomes 브랜드 again.
            if (((Button)sender).Text.Equals("브랜드"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Brand).ToList();
                ((Button)sender).Text = "브랜드▼";
            }
            else if (((Button)sender).Text.Equals("브랜드▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => x.Brand).ToList();
                ((Button)sender).Text = "브랜드";
            }

            else if (((Button)sender).Text.Equals("대분류"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Maincategory).ToList();
                ((Button)sender).Text = "대분류▼";
            }
            else if (((Button)sender).Text.Equals("대분류▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => x.Maincategory).ToList();
                ((Button)sender).Text = "대분류";
            }
            else if (((Button)sender).Text.Equals("품목명"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Prodname).ToList();
                ((Button)sender).Text = "품목명▼";
            }
            else if (((Button)sender).Text.Equals("품목명▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => x.Prodname).ToList();
                ((Button)sender).Text = "품목명";
            }
            else if (((Button)sender).Text.Equals("바코드"))
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Barcode).ToList();
            
            else if (((Button)sender).Text.Equals("품목코드"))
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Prodcode).ToList();

            else if (((Button)sender).Text.Equals("형태코드"))
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => x.Shape).ToList();
           
            else if (((Button)sender).Text.Equals("본사"))
            {
                // Quantities are text. TryParse gives 0 when parsing fails, so "" and "12.5" both
                // sort as 0, and "12" sorts above "9" as a number would.
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => { int.TryParse(x.Main_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "본사▼";
            }
            else if (((Button)sender).Text.Equals("본사▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => { int.TryParse(x.Main_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "본사";
            }

            else if (((Button)sender).Text.Equals("매장"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => { int.TryParse(x.My_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "매장▼";
            }
            else if (((Button)sender).Text.Equals("매장▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => { int.TryParse(x.My_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "매장";
            }

            else if (((Button)sender).Text.Equals("전체"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderByDescending(x => { int.TryParse(x.All_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "전체▼";
            }
            else if (((Button)sender).Text.Equals("전체▼"))
            {
                LV_Product.ItemsSource = M_ProductList.OrderBy(x => { int.TryParse(x.All_Q, out int number); return number; }).ToList();
                ((Button)sender).Text = "전체";
            }
            activityIndicator.IsRunning = false;
        }

        async void Tapped_Main(object sender, EventArgs e)
        {
            #region  팝업 알림 처리하기
            // Runs only after the user confirms the dialog.
            bool answer = await DisplayAlert(Common_Datas.GetAppName, "Main 화면으로 이동 합니다", "예", "아니요");
            if (answer)
            {
                //Selected_WareHouse Main 화면으로 이동
                if (Device.RuntimePlatform == "iOS")
                    Application.Current.MainPage = new NavigationPage(new Selected_WareHouse(Common_Datas.Selected_WH));
                else
                    await Navigation.PopToRootAsync();
            }
            #endregion
        }

        protected override bool OnBackButtonPressed()
        {
            // Clears the scanned barcode and the listed rows so the page starts empty if it is
            // shown again.
            Common_Datas.Selected_Barcode = string.Empty;
            LV_Product.SelectedItem = null;
            M_ProductList.Clear();
            LV_Product.ItemsSource = M_ProductList;
            Navigation.PopAsync();
            // Returning true stops the default back handling, so only the PopAsync above removes
            // the page.
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A scanned barcode takes priority over a saved product code. Both are cleared before
            // the search, so a later appearance does not repeat it.
            bool scanned = !string.IsNullOrEmpty(Common_Datas.Selected_Barcode);
            string tempsc = scanned ? Common_Datas.Selected_Barcode : Common_Datas.Selected_Prodcode;
            if (!string.IsNullOrEmpty(tempsc))
            {
                E_Search.Text = tempsc;
                Common_Datas.Selected_Prodcode = string.Empty;
                Common_Datas.Selected_Barcode = string.Empty;
                await Get_Product();   // 1. 바코드 검색결과
                // Only a scan that finds exactly one product opens its detail page directly. For
                // example, a scan with one row opens that product, a scan with two rows stays on
                // the list, and any search with zero rows shows the short alert.
                if (scanned && M_ProductList.Count == 1)
                {
                    ObservableCollection<Model_Product> M_ProductData = new ObservableCollection<Model_Product>() { M_ProductList[0] };
                    await Navigation.PushAsync(new Selected_Product(M_ProductData));
                }
                else if (M_ProductList.Count == 0)
                    DependencyService.Get<IMessage>().ShortAlert("검색어에 해당하는 데이터가 없습니다.");
            }
        }
    }
}
