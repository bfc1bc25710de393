using System;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Pop_GetDate : Popup
	{
		public string pb_value = "RB_Brand";
		public Pop_GetDate()
		{
			// Sizes the popup as a square whose side is the shorter screen dimension, so a 360x640
			// screen gives 360x360.
			if (App.ScreenWidth < App.ScreenHeight)
				this.Resources["dPopSize"] = new Size(App.ScreenWidth, App.ScreenWidth);
			else
				this.Resources["dPopSize"] = new Size(App.ScreenHeight, App.ScreenHeight);
			InitializeComponent();
			DateTime max_date = new DateTime(DateTime.Today.Year, 1, 31);
			DP_Sdate.MaximumDate = max_date;
			DP_Edate.MaximumDate = max_date;
			// Caps both pickers at today, so neither date can be in the future.
			DP_Sdate.MaximumDate = DateTime.Today;
			DP_Edate.MaximumDate = DateTime.Today;
			// The default range runs from one month ago to today.
			DP_Sdate.Date = DateTime.Today.AddMonths(-1);
			DP_Edate.Date = DateTime.Today;
		}

		private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
		{
			// Holds the Value of the radio button whose check state last changed.
			pb_value = ((RadioButton)sender).Value.ToString();
		}

		private void B_Check_Clicked(object sender, EventArgs e)
		{
			// Whole days between the two dates: Jan 1 to Feb 2 gives 32, which triggers the alert,
			// while a 31-day span passes silently.
			TimeSpan ts = DP_Edate.Date.Subtract(DP_Sdate.Date);
			if(ts.Days > 31)
			{
				DependencyService.Get<IMessage>().ShortAlert("조회가능한 날짜일수는 31일입니다.");
			}
		}
	}
}
