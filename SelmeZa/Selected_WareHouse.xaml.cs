/*
 * Serves as the menu page for a chosen warehouse. The constructor records the warehouse, sizes the
 * menu grid, and shows or hides two order tiles based on the user's department and group. Each
 * tile handler disables every tile, stores a menu number in Common_Datas.Selected_Num, logs the
 * action and pushes the next page. OnAppearing turns the tiles back on, and the back button ends
 * the app.
 */
using System;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;



using Xamarin.Essentials;

using System.Reflection;

using System.Threading.Tasks;



namespace SelmeZa

{

    // Xamarin.Forms.Xaml 파일에 대한 코드 숨김입니다.

    // http://Xamarin.com/form/xamlc/introduction 에서 xaml 파일을 컴파일하는 방법에 대해 자세히 알아보세요.

    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Selected_WareHouse : ContentPage

    {

        /// <summary>
        /// Star weights for the rows added after the three fixed rows; a weight of 0 gives a row no
        /// height.
        /// </summary>
        int counterWeight;

        int orderWeight;

        int stockWeight;



        public Selected_WareHouse(string p_wh)

        {

            InitializeComponent();



            // Keeps the warehouse in shared static state for other pages and in Preferences under
            // "LastWH", so it outlasts an app restart.
            Common_Datas.Selected_WH = p_wh;

            Preferences.Set("LastWH", Common_Datas.Selected_WH);



            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) });



            // Users whose department or group contains one of the listed substrings get the order
            // tiles. Example: such a user gets seven 1* rows, each a seventh of the grid, while
            // anyone else gets weights 1,1,1,1,0,0,1, so five rows split the height in fifths.
            if (Common_Datas.Udept.Contains("본점") || Common_Datas.Ugroup.Contains("팀장") || Common_Datas.Ugroup.Contains("임원")

                || Common_Datas.Ugroup.Contains("개발자"))

            {

                // For other users orderWeight stays 0, so rows 4 and 5 get no height and the hidden
                // tiles leave no gap.
                orderWeight = 1;

                F_Jumon.IsVisible = true;

                F_Forward.IsVisible = true;

            }

            else

            { 

                F_Jumon.IsVisible = false;

                F_Forward.IsVisible = false;

            }

            counterWeight = 1;

            F_Counter.IsVisible = true;

            stockWeight = 1;

            F_Stock.IsVisible = true;

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(counterWeight, GridUnitType.Star) });

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(orderWeight, GridUnitType.Star) });

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(orderWeight, GridUnitType.Star) });

            G_Menu.RowDefinitions.Add(new RowDefinition { Height = new GridLength(stockWeight, GridUnitType.Star) });

        }

        /// <summary>
        /// Switches all seven tiles together. Handlers pass false before navigating so a second tap
        /// cannot push another page, and OnAppearing passes true.
        /// </summary>
        public void BUT_Enable(bool b_on = true)

        {

            F_SearchProduct.IsEnabled = b_on;

            F_Sales.IsEnabled = b_on;

            F_Request.IsEnabled = b_on;

            F_Jumon.IsEnabled = b_on;

            F_Counter.IsEnabled = b_on;

            F_Forward.IsEnabled = b_on;

            F_Stock.IsEnabled = b_on;

        }



        private async void SearchProduct(object sender, EventArgs e)

        {

            BUT_Enable(false);

            // Each handler sets its own number, 1 through 7, in shared state before logging and
            // pushing.
            Common_Datas.Selected_Num = 1;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            // Stops an earlier product code from being carried along into the search.
            Common_Datas.Selected_Prodcode = string.Empty;

            await Navigation.PushAsync(new Search_Product());

        }

        private async void Sales(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 2;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            await Navigation.PushAsync(new Search_SaleCondition());

        }

        private async void Request(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 3;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);



            // The awaited delay lets the UI loop draw the spinner before the new page is built and
            // pushed.
            activityIndicator.IsRunning = true;



            await Task.Delay(Common_Datas.Delay_msec);

            await Task.Run(() =>

            {

                Device.BeginInvokeOnMainThread(() =>

                {

                    activityIndicator.IsRunning = true;

                });

            });



            await Navigation.PushAsync(new Request_Price_tag());



            // Stops the spinner after the push completes; the tiles stay disabled until
            // OnAppearing.
            activityIndicator.IsRunning = false;

        }

        private async void Counter(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 4;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            // One page type serves three tiles, told apart by this argument: 3 here, 1 for Jumon
            // and 2 for Forward.
            await Navigation.PushAsync(new PPList_Counter(3));

        }

        private async void Jumon(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 5;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            await Navigation.PushAsync(new PPList_Counter(1));

        }

        private async void Forward(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 6;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            await Navigation.PushAsync(new PPList_Counter(2));

        }

        private async void Stock(object sender, EventArgs e)

        {

            BUT_Enable(false);

            Common_Datas.Selected_Num = 7;

            LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, MethodBase.GetCurrentMethod().Name, Common_Datas.Uid, Common_Datas.Udept);

            await Navigation.PushAsync(new Selected_StockList());

        }



        protected override bool OnBackButtonPressed()

        {

            // Returning true marks the back press as handled, so no page is popped and END_APP
            // decides what follows.
            CommonPage.HeaderNavigationBar.END_APP();

            return true;

        }

        protected override void OnDisappearing()

        {

            base.OnDisappearing();

        }

        protected override void OnAppearing()

        {

            base.OnAppearing();

            BUT_Enable(true);



            // Clears any barcode left in shared state each time the menu shows, including after
            // returning from another page.
            Common_Datas.Selected_Barcode = string.Empty;

        }

    }

}
