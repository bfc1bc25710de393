using System;
using System.Collections.ObjectModel;
using System.Data;  // DataTable
using System.Linq;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.CommunityToolkit.UI.Views;

using MySqlConnector;
using BarcodeScanner.Mobile;

namespace SelmeZa
{
    public partial class PPlist_Search : ContentPage
    {
        // Form Siza
        double _width = 412;     // 실기기 설치 Test
        double _height = 915;

        #region "Tapped Event"
        private async void Tapped_Brand(object sender, EventArgs e)
        {
            bool C_Check = Check_Setting('A');

            if (C_Check == true)
            {
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                string search_Word = E_Search.Text ?? "";

                // Searches run only for keywords of two or more characters. A null entry text
                // counts as empty.
                if (search_Word.Length > 1)
                {
                    CommonPorc _CommonPorc = new CommonPorc();
                    _CommonPorc.selectList_search_for_ProductPP(StaticService.MainCode, search_Word, StaticService.ProductID, L_Brand.Text, strErrMsg);

                    // The notice shows when the lookup returns any rows, and the list is rebuilt
                    // either way.
                    if(_CommonPorc.dt_temp.Rows.Count > 0)
                            DisplayAlert("알림", "입력하신 검색어로 조회된 목록이 있습니다. 제품목록을 확인해주세요", "확인");

                    // 제품 목록 불러오기
                    SB_Item.Clear();
                    // Only the first nine entries are read, and null entries are skipped.
                    for (int inx = 0; inx < 9; inx++)
                        if (CommonService.Line_List[inx] != null)
                        {
                            // The first non-null entry opens the group with AND and later ones
                            // join with OR, so entries X and Y give " AND ( (A.AA1 = 'X') OR
                            // (A.AA1 = 'Y') )".
                            if (SB_Item.Length == 0)
                                SB_Item.Append(" AND ( (A.AA1 = '" + SqlLiteral(CommonService.Line_List[inx]) + "')");
                            else
                                SB_Item.Append(" OR (A.AA1 = '" + SqlLiteral(CommonService.Line_List[inx]) + "')");
                        }
                    // The group is closed only if one was opened. When every entry is null the
                    // filter string stays empty.
                    if (SB_Item.Length > 0)
                        SB_Item.Append(" )");

                    SQL_ProductList(StaticService.MainCode, StaticService.ProductID, SB_Item.ToString(), L_Brand.Text, L_Maincategory.Text, search_Word);
                }
            }
        }
        
        /// <summary>
        /// Same flow as Tapped_Brand, but the setting check uses 'B'.
        /// </summary>
        private async void Tapped_Maincategory(object sender, EventArgs e)
        {
            bool C_Check = Check_Setting('B');

            if (C_Check == true)
            {
                activityIndicator.IsRunning = true;
                activityIndicator.IsVisible = true;
                string search_Word = E_Search.Text ?? "";

                if (search_Word.Length > 1)
                {
                    CommonPorc _CommonPorc = new CommonPorc();
                    _CommonPorc.selectList_search_for_ProductPP(StaticService.MainCode, search_Word, StaticService.ProductID, L_Brand.Text, strErrMsg);

                    if(_CommonPorc.dt_temp.Rows.Count > 0)
                            DisplayAlert("알림", "입력하신 검색어로 조회된 목록이 있습니다. 제품목록을 확인해주세요", "확인");

                    // 제품 목록 불러오기
                    SB_Item.Clear();
                    for (int inx = 0; inx < 9; inx++)
                        if (CommonService.Line_List[inx] != null)
                        {
                            if (SB_Item.Length == 0)
                                SB_Item.Append(" AND ( (A.AA1 = '" + SqlLiteral(CommonService.Line_List[inx]) + "')");
                            else
                                SB_Item.Append(" OR (A.AA1 = '" + SqlLiteral(CommonService.Line_List[inx]) + "')");
                        }
                    if (SB_Item.Length > 0)
                        SB_Item.Append(" )");

                    SQL_ProductList(StaticService.MainCode, StaticService.ProductID, SB_Item.ToString(), L_Brand.Text, L_Maincategory.Text, search_Word);
                }
            }
        }
        #endregion

        private static string SqlLiteral(string value)
        {
            // Escapes a value for a single-quoted MySQL literal by doubling backslashes and
            // quotes, so O'Ne\l becomes O''Ne\\l. A null value throws, so callers skip null
            // entries.
            return value.Replace("\\", "\\\\").Replace("'", "''");
        }
        
        //========================================================================
        //    Form Load
        //========================================================================
        public PPlist_Search()
        {
            InitializeComponent();
            _CommonPorc = new CommonPorc();

            Line_List = new string[10];
            Series_List = new string[10];
            Size_List = new string[10];

            Check_Maincategory.Clear();
            Check_Maincategory = CommonService.Line_List;

            Check_Brand.Clear();
            Check_Brand = CommonService.Series_List;

            ClickCheck1 = CommonService.ClickCheck1;
            ClickCheck2 = CommonService.ClickCheck2;
            ClickCheck3 = CommonService.ClickCheck3;
            ClickCheck4 = CommonService.ClickCheck4;
            ClickCheck5 = CommonService.ClickCheck5;
            ClickCheck6 = CommonService.ClickCheck6;
            ClickCheck7 = CommonService.ClickCheck7;
            ClickCheck8 = CommonService.ClickCheck8;
            ClickCheck9 = CommonService.ClickCheck9;

            // 리스트
            ObservableCollection<Position_list_PP> positions = new ObservableCollection<Position_list_PP>();

            // The list starts empty until a query fills it.
            CV_ProductList.ItemsSource = positions;

            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, false);
            
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().UseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            // Reloads the list every time the page appears, so returning to it shows fresh rows.
            SQL_ProductListInit(StaticService.MainCode, StaticService.ProductID);

            base.OnAppearing();
        }
    }
}
