/*
 * Shows a quantity entry page for the selected product and saves the entered quantity through a
 * stored procedure call. Init_Objects fills the labels from the shared selection in Common_Datas
 * and switches the insert mode to 2 when the selected row has a Str13 value. Whenever one of the
 * three entries loses focus or completes, Check_Entry parses them and shows the box count times
 * the per-box count plus the loose count in L_Q. Insert_Clicked recomputes that total, runs
 * ValidityCheck, calls Set_DBTable, records in Common_Datas.b_BScan which button was pressed and
 * then pops the page.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Act_Product : ContentPage
    {
        /// <summary>
        /// Last parsed values of E_Box, E_BoxBulk and E_Bulk, kept between Check_Entry calls, so a
        /// field still holding text keeps its earlier value.
        /// </summary>
        int e_box;
        int e_boxbulk;
        int e_bulk;
        /// <summary>
        /// Total shown in L_Q, worked out again on every Check_Entry call.
        /// </summary>
        int sum_all;
        /// <summary>
        /// Stays 1 unless the selected row carries Str13; it becomes the procedure's first argument
        /// as inst1 or inst2.
        /// </summary>
        int inst_mode = 1;

        public Act_Product()
        {
            InitializeComponent();

            Init_Objects();


        }
        public void Init_Objects()
        {
            Common_Datas.Selected_Barcode = string.Empty;

            L_Title1.Text = "수량입력(" + Common_Datas.Selected_Name + ")";
            // The resource key is built from Selected_Num, so Selected_Num 3 reads "ButColor3";
            // that key must exist in the application resources for the cast to succeed.
            string ColorName = "ButColor" + Common_Datas.Selected_Num.ToString();

            this.Resources["DynamicColor"] = (Color)Application.Current.Resources[ColorName];

            // The image address is ShapeURL followed by Str5 and ".jpg".
            Set_Img(Common_Datas.ShapeURL + Common_Datas.SEL_CommonList.Str5 + ".jpg");

            E_Memo.Text = Common_Datas.SEL_CommonList.Str9;
            L_Brand.Text = Common_Datas.SEL_CommonList.Str10;
            L_Maincategory.Text = Common_Datas.SEL_CommonList.Str11;
            L_Prodcode.Text = Common_Datas.SEL_CommonList.Str4;
            L_Barcode.Text = Common_Datas.SEL_CommonList.Str6;
            L_Speccode.Text = Common_Datas.SEL_CommonList.Str12;
            L_Prodname.Text = Common_Datas.SEL_CommonList.Str3;

            // The loose count starts from Str2, and OnAppearing focuses this entry with all its
            // text selected so typing replaces it.
            E_Bulk.Text = Common_Datas.SEL_CommonList.Str2;

            L_AllQ.Text = Common_Datas.SEL_CommonList.Str14;
            L_MainQ.Text = Common_Datas.SEL_CommonList.Str15;
            L_MYQ.Text = Common_Datas.SEL_CommonList.Str16;

            // A non-empty Str13 picks mode 2, and the same Str13 is sent as the procedure's num
            // argument.
            if (!string.IsNullOrEmpty(Common_Datas.SEL_CommonList.Str13))
            {
                inst_mode = 2;
            }
        }
        /// <summary>
        /// Because this is async void, the constructor does not wait for the image to load.
        /// </summary>
        public async void Set_Img(string l_str)
        {
            await Common_Datas.SetImageSource(I_Img, l_str);

        }
        public void Check_Entry(object sender)
        {
            bool b_Valid;
            bool b_Entry = false;
            if (!string.IsNullOrEmpty(((Entry)sender).Text)) //값이 있는상태
            {
                // Only the sender is checked with TryParse; a bad value clears that entry and puts
                // focus back on it.
                b_Valid = int.TryParse(((Entry)sender).Text, out int e);
                if (b_Valid == false)
                {
                    DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("올바른 숫자를 입력해주세요.");
                    ((Entry)sender).Text = string.Empty;
                    ((Entry)sender).Focus();
                }
                else
                {
                    b_Entry = true;
                }
            }

            // Only after a valid number do all three non-empty entries get parsed again.
            if (b_Entry)
            {
                if (!string.IsNullOrEmpty(E_Box.Text))
                {
                    e_box = int.Parse(E_Box.Text);
                }
                if (!string.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    e_boxbulk = int.Parse(E_BoxBulk.Text);
                }
                if (!string.IsNullOrEmpty(E_Bulk.Text))
                {
                    e_bulk = int.Parse(E_Bulk.Text);
                }
            }
            else
            {
                // On empty or rejected input, only entries that are now empty are zeroed; the
                // others keep their earlier values.
                if (string.IsNullOrEmpty(E_Box.Text))
                {
                    e_box = 0;
                }
                if (string.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    e_boxbulk = 0;
                }
                if (string.IsNullOrEmpty(E_Bulk.Text))
                {
                    e_bulk = 0;
                }
            }

            // For example, 3 boxes of 12 plus 5 loose gives 3 * 12 + 5 = 41.
            sum_all = (e_box * e_boxbulk) + e_bulk;
            L_Q.Text = sum_all.ToString();
        }

        /// <summary>
        /// Rejects all three entries empty, and a box count or per-box count given without the
        /// other; a loose count on its own passes.
        /// </summary>
        public bool ValidityCheck()
        {
            bool b_valid = false;
            if (string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) && string.IsNullOrEmpty(E_Bulk.Text)) //모두 두값이 입력되지 않아으면
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (!string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text)) //박스 수량만 입력한경우
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("박스 입수량을 입력해주세요.");
                E_BoxBulk.Focus();

            }
            else if (string.IsNullOrEmpty(E_Box.Text) && !string.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("박스 수량을 입력해주세요.");
                E_Box.Focus();
            }
            else if (string.IsNullOrEmpty(L_Q.Text))
            {
                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert("수량을 입력하세요");
            }

            else
            {
                b_valid = true;
            }
            return b_valid;
        }

        async void Tapped_Img(object sender, EventArgs e)
        {
            // The popup receives the image source's string form, not the image itself.
            await Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Img.Source.ToString()));
        }

        /// <summary>
        /// Returning true stops the default back handling, and the pop is done on the main thread
        /// instead.
        /// </summary>
        protected override bool OnBackButtonPressed() //뒤로가기 버튼눌렀을때 호출됨.
        {
            Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
            return true;
        }


        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            Check_Entry(sender);
        }
        private void E_Box_Completed(object sender, EventArgs e)
        {
            Check_Entry(sender);
        }

        /// <summary>
        /// Null becomes an empty string; anything else goes through MySqlConnector's string
        /// escaping.
        /// </summary>
        private static string Sql_Escape(string value)
        {
            return value == null ? string.Empty : MySqlConnector.MySqlHelper.EscapeString(value);
        }

        public async Task Set_DBTable()
        {
            // Tag passed to ExeSQL together with the query, starting with the product code in
            // brackets.
            string curpage = "[" + L_Prodcode.Text + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;
            string l_query = string.Empty;
            string p_code = string.Empty;
            string p_q = string.Empty;
            string c_wh = string.Empty;
            string n_uid = string.Empty;
            string c_memo = string.Empty;
            string num = string.Empty;
            string gb = string.Empty;

            activityIndicator.IsRunning = true;
            // Awaiting Delay_msec gives the spinner a chance to show before the query runs.
            await Task.Delay(Common_Datas.Delay_msec);

            p_code = L_Prodcode.Text;
            // The label's sum is saved; Insert_Clicked works it out from the entries just before.
            p_q = L_Q.Text;
            c_wh = Common_Datas.Selected_WH;
            n_uid = Common_Datas.Uid;
            c_memo = E_Memo.Text;
            gb = Common_Datas.Selected_Gb.ToString();
            num = Common_Datas.SEL_CommonList.Str13;


            // The mode comes from inst_mode ('inst1' or 'inst2'). Every other value is escaped
            // before being put inside quotes. The two empty strings fill positional parameters and
            // must keep their place.
            l_query = string.Format("CALL `Torrizo_Cal2`('inst{0}', '{1}', '{2}', '{3}', '{4}', '{5}','' ,'' ,'{6}' ,'{7}')", inst_mode, Sql_Escape(p_code), Sql_Escape(p_q), Sql_Escape(c_wh), Sql_Escape(n_uid), Sql_Escape(c_memo), Sql_Escape(num), Sql_Escape(gb));

            // Runs as an insert; the spinner is stopped once the call returns.
            await Common_Datas.ExeSQL(curpage, l_query, (int)SQLType.SQL_INSERT);
            activityIndicator.IsRunning = false;
        }





        /// <summary>
        /// The button stays disabled for the whole save, and it is enabled again on both the valid
        /// and the invalid path.
        /// </summary>
        private async void Insert_Clicked(object sender, EventArgs e)
        {
            ((Button)sender).IsEnabled = false; //멀티터치 방지

            // The caption is kept so that the branch below can tell the two save buttons apart.
            string b_name = ((Button)sender).Text;


            activityIndicator.IsRunning = true;

            // The entry that still has focus has raised no Unfocused yet, so the total is worked out again here.
            Check_Entry(E_Box.IsFocused ? E_Box : E_BoxBulk.IsFocused ? E_BoxBulk : E_Bulk);

            // Only a passing check reaches the database call and the pop.
            if (ValidityCheck()) //유효성검사 통과한경우
            {
                await Set_DBTable();

                DependencyService.Get<IMessage>(DependencyFetchTarget.GlobalInstance).ShortAlert(L_Q.Text + " 입력");

                ((Button)sender).IsEnabled = true;
                activityIndicator.IsRunning = false;

                // A caption of "저장 후 스캔" sets b_BScan to true and any other caption sets it to
                // false, before the page is popped.
                if (b_name.Equals("저장 후 스캔"))
                {
                    Common_Datas.b_BScan = true;
                }
                else
                {
                    Common_Datas.b_BScan = false;
                }

                Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });
            }

            else //유효성 검사 비통과
            {
                ((Button)sender).IsEnabled = true;
                activityIndicator.IsRunning = false;
            }
        }



        /// <summary>
        /// Only passes through to the base class.
        /// </summary>
        protected override void OnDisappearing() //다른 행위 일때
        {
            base.OnDisappearing();
        }
        protected override void OnAppearing() //다시 돌아왔을떼
        {
            base.OnAppearing();
            // Focus goes to the loose-count entry on every appearance.
            E_Bulk.Focus();
            // Selecting the whole text means the prefilled Str2 value is overwritten by the first
            // keystroke.
            E_Bulk.SelectionLength = E_Bulk.Text.Length; //초기 포커스시 모두 선택되도록.
            // Cleared each time the page appears, so only a save from this visit can set it.
            Common_Datas.b_BScan = false;

        }
    }
}
