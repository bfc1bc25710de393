/*
 * Shows one confirmed-quantity record from b_fix_q, joined with its c_product details, and lets
 * the user save a new quantity for it. The constructor loads the record by its idx. Edits to the
 * box, per-box and loose-quantity entries recompute the total in L_Checkq each time an entry loses
 * focus. The complete button recomputes the total once more, runs ValidityCheck, then writes the
 * quantity, the current Uid and the reason back to the same idx row, logs the change and returns
 * to the previous page.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Xamarin.CommunityToolkit.Extensions;

using static SelmeZa.Common_Datas; 

namespace SelmeZa
{
    // 확정 수량 수정
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Update_Fix : ContentPage
    {
        /// <summary>
        /// Key of the b_fix_q row being edited. It is set once in the constructor and used both to
        /// load and to update that row.
        /// </summary>
        private string Idx = string.Empty;
        private string Brand = string.Empty;
        /// <summary>
        /// Brand and Maincategory are filled by Get_FixProduct; Brand is later written into the
        /// activity log on save.
        /// </summary>
        private string Maincategory = string.Empty;

        /// <summary>
        /// Makes the loose-quantity entry take focus after a load only while this is true.
        /// OnAppearing sets it back to true.
        /// </summary>
        private bool b_1st = true;
        public Update_Fix(string p_idx)
        {
            InitializeComponent();

            Idx = p_idx;
            Get_FixProduct();

            // The page's DynamicColor resource takes the application-wide ButColor3 colour, so
            // XAML bound to DynamicColor follows it.
            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];

        }

        // SQL 문자열 값 이스케이프
        private static string SqlText(string value)
        {
            // Backslashes are doubled first, then single quotes. For example, O'Ne\il becomes
            // O''Ne\\il, so the value stays inside its '...' literal in the built SQL.
            return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
        }

        // 확정 품목 가져오기
        public async void Get_FixProduct()
        {
            var path = "[" + Idx + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

            string sql = string.Empty;
            // cq is the server quantity minus the warehouse quantity; for example 10 and 7 give 3.
            // brand is selected twice, and reader["brand"] reads it by name.
            sql = "SELECT b.brand, a.prodcode, a.server_q, a.wh_q, a.reason, (a.server_q - a.wh_q) AS cq, a.quantity, a.worker, b.prodname, b.maincategory, b.barcode, b.speccode, b.shape, b.brand " +
                  " FROM (SELECT server_q, wh_q, quantity, prodcode, worker, reason FROM b_fix_q WHERE idx = '" + SqlText(Idx) + "')a " +
                  " LEFT JOIN c_product b ON a.prodcode = b.prodcode ";

            DataTableReader reader = await ExeSQL(path, sql, arg_iIndex: (int)Define.DBCon.DefaultCon);

            if (reader.HasRows)
            {
                // If several rows come back, each one overwrites the labels, so the last row read
                // is what stays on screen.
                while (reader.Read())
                {
                    L_ServerQ.Text = reader["server_q"].ToString();

                    L_WhQ.Text = reader["wh_q"].ToString();

                    L_CQ.Text = reader["cq"].ToString();

                    E_EU.Text = reader["reason"].ToString();

                    L_SaveQ.Text = reader["quantity"].ToString();

                    L_Worker.Text = reader["worker"].ToString();

                    L_Prodcode.Text = reader["prodcode"].ToString();

                    L_Prodname.Text = reader["prodname"].ToString();

                    L_Maincategory.Text = reader["maincategory"].ToString();

                    L_Barcode.Text = reader["barcode"].ToString();

                    L_Speccode.Text = reader["speccode"].ToString();

                    L_Brand.Text = reader["brand"].ToString();

                    // The product image is loaded from ShapeURL plus the shape value plus ".jpg".
                    await SetImageSource(I_Image, ShapeURL + reader["shape"].ToString() + ".jpg");

                    this.Brand = reader["brand"].ToString();

                    this.Maincategory = reader["maincategory"].ToString();
                }
            }

            // 수량 쪽으로 포커스 주기
            if (b_1st)
            {
                b_1st = false;

                E_Bulk.Focus();
            }
        }


        // ▣ 사진보기 화면으로 이동
        private async void Tapped_Img(object sender, EventArgs e)
        {
            // The popup gets the image source as text, which is the URL that Get_FixProduct built.
            await Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Image.Source.ToString()));
        }

        private async void B_Complete_Clicked(object sender, EventArgs e)
        {
            var path = "[" + (sender as Button).Text + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

            string sql = string.Empty;

            // The button stays disabled while the save runs, which stops a second tap from sending
            // another UPDATE. It is enabled again at the end whether the check passes or not.
            B_Complete.IsEnabled = false;

            // The entry that still has focus has raised no Unfocused yet, so the total is worked out again here.
            Entry_Unfocused(E_Box.IsFocused ? E_Box : E_BoxBulk.IsFocused ? E_BoxBulk : E_Bulk, null);

            if (ValidityCheck())
            {
                // The computed total in L_Checkq, not any single entry, is stored as the new
                // quantity.
                sql = "UPDATE b_fix_q SET quantity = '" + SqlText(L_Checkq.Text) +
                      "', worker = '" + SqlText(Uid) + "', reason = '" + SqlText(E_EU.Text) + "' WHERE idx = '" + SqlText(Idx) + "'";

                await ExeSQL(path, sql, arg_iIndex: (int)Define.DBCon.DefaultCon);

                // The short toast is shown on every platform except iOS.
                if (Device.RuntimePlatform != Device.iOS)
                {
                    DependencyService.Get<IMessage>().ShortAlert("수정했습니다.");
                }

                // 딜레이
                await Task.Delay(Delay_msec);

                LogActivity.Insert_Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    "b_fix_q 수정 / " + Brand + " / " + L_Prodcode.Text + " / " + L_Checkq.Text);


                // 이전창으로
                await Navigation.PopAsync();
            }

            B_Complete.IsEnabled = true;
        }

        /// <summary>
        /// Checks run in order and the first failure shows its message. Example: box 2 with no
        /// per-box count asks for the per-box count. A loose quantity alone, with both box fields
        /// empty, passes. A negative total in L_Checkq is refused.
        /// </summary>
        public bool ValidityCheck()
        {
            bool valid = false;

            if (String.IsNullOrEmpty(E_Box.Text) && String.IsNullOrEmpty(E_BoxBulk.Text) && String.IsNullOrEmpty(E_Bulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요.");

                E_Box.Focus();
            }
            else if (!String.IsNullOrEmpty(E_Box.Text) && String.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요.");

                E_BoxBulk.Focus();
            }
            else if (String.IsNullOrEmpty(E_Box.Text) && !String.IsNullOrEmpty(E_BoxBulk.Text))
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요.");

                E_Box.Focus();
            }
            else if (Int32.Parse(L_Checkq.Text) < 0)
            {
                DependencyService.Get<IMessage>().ShortAlert("마이너스 수량입니다. (수량 0 이하 입력불가)");
            }
            else
            {
                valid = true;
            }

            return valid;
        }

        // 박스 입력 completed
        private void E_Box_Completed(object sender, EventArgs e)
        {
            E_BoxBulk.Focus();
        }

        // 박스 입수량 completed
        private void E_BoxBulk_Completed(object sender, EventArgs e)
        {
            E_Bulk.Focus();
        }

        // 수량 completed
        private void E_Bulk_Completed(object sender, EventArgs e)
        {
            B_Complete.Focus();
        }

        // 수량 계산
        private void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            // b_check turns false when the entry that lost focus holds text that is not an
            // integer. That entry is then cleared and refocused, and every part is left at 0, so
            // the total shows 0.
            bool b_result;  // 숫자 확인
            bool b_check = true;


            int i_box = 0;
            int i_boxbulk = 0;
            int i_bulk = 0;
            int i_check = 0;

            if (!String.IsNullOrEmpty((sender as Entry).Text))
            {
                int i;
                b_result = Int32.TryParse((sender as Entry).Text, out i);

                if (!b_result)
                {
                    DependencyService.Get<IMessage>().ShortAlert((sender as Entry).Text + " 은 숫자가 아닙니다. 올바른 숫자를 입력해주세요.");

                    (sender as Entry).Text = string.Empty;

                    (sender as Entry).Focus();

                    b_check = false;
                }
            }

            if (b_check)
            {
                if (!String.IsNullOrEmpty(E_Box.Text))
                {
                    i_box = Int32.Parse(E_Box.Text);
                }
                if (!String.IsNullOrEmpty(E_BoxBulk.Text))
                {
                    i_boxbulk = Int32.Parse(E_BoxBulk.Text);
                }
                if (!String.IsNullOrEmpty(E_Bulk.Text))
                {
                    i_bulk = Int32.Parse(E_Bulk.Text);
                }
            }

            // Example: 3 boxes of 12 plus 5 loose gives 3*12+5 = 41. A box count with an empty
            // per-box field adds 0 for the boxes.
            i_check = (i_box * i_boxbulk) + i_bulk;             // 박스 단위 포함해서 최종적으로 입력할 수량

            L_Checkq.Text = i_check.ToString();
        }

        // Back button
        protected override bool OnBackButtonPressed()
        {
            // 페이지 이동
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Navigation.PopAsync();

            });

            // 백버튼 안먹게
            return true;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnAppearing()
        {
            // Resets the first-load flag each time the page appears, so the next Get_FixProduct
            // run focuses E_Bulk again.
            b_1st = true;

            base.OnAppearing();
        }
    }
}
