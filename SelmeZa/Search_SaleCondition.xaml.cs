/*
 * A menu page for sales searches with four entry controls: by days, by product code, by brand and
 * by category. Each handler disables its own control, runs the activity indicator through the
 * shared Common_Datas.Delay_msec wait, and pushes the matching search page. OnAppearing re-enables
 * all four controls and copies Selected_WH into Search_WH, so a control stays disabled until this
 * page shows again.
 */
using System;
using System.Threading.Tasks;

using SelmeZa.CommonPage;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Search_SaleCondition : ContentPage
    {
        public Search_SaleCondition()
        {
            InitializeComponent();
            // For this user group the category control is hidden, and the brand control stacks
            // vertically and spans both grid columns.
            if (Common_Datas.Ugroup.Equals("매니저"))
            {
                F_SaleCategory.IsVisible = false;
                S_SaleBrand.Orientation = StackOrientation.Vertical;
                Grid.SetColumnSpan(F_SaleBrand, 2);
            }

            // Copies the app-level ButColor2 into this page's DynamicColor key.
            Resources["DynamicColor"] = Application.Current.Resources["ButColor2"];
        }

        async void SaleDays(System.Object sender, System.EventArgs e)
        {
            // Disabling the control first stops repeated taps from pushing the page twice during
            // the delay.
            F_SaleDays.IsEnabled = false;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);
            await Navigation.PushAsync(new Search_SaleDays());
            // Runs only after PushAsync completes.
            activityIndicator.IsRunning = false;
        }

        async void SaleProdcode(System.Object sender, System.EventArgs e)
        {
            F_SaleProdcode.IsEnabled = false;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);
            await Navigation.PushAsync(new Search_SaleProduct("Search_SaleProduct"));
            activityIndicator.IsRunning = false;
        }

        async void SaleBrand(System.Object sender, System.EventArgs e)
        {
            F_SaleBrand.IsEnabled = false;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);
            await Navigation.PushAsync(new Search_SaleBrandMainCategory("brand"));
            activityIndicator.IsRunning = false;
        }

        async void SaleCategory(System.Object sender, System.EventArgs e)
        {
            F_SaleCategory.IsEnabled = false;

            activityIndicator.IsRunning = true;
            await Task.Delay(Common_Datas.Delay_msec);
            await Navigation.PushAsync(new Search_SaleCategory("category"));
            activityIndicator.IsRunning = false;
        }

        protected override bool OnBackButtonPressed()
        {
            // The pop runs on the main thread, and returning true suppresses the default back
            // handling.
            Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Overwrites any earlier Search_WH each time the page appears.
            Common_Datas.Search_WH = Common_Datas.Selected_WH;

            F_SaleDays.IsEnabled = true;
            F_SaleProdcode.IsEnabled = true;
            F_SaleBrand.IsEnabled = true;
            F_SaleCategory.IsEnabled = true;
        }
    }
}
