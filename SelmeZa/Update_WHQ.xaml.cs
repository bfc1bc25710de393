/*
 * Lets the user edit the stored quantity of one b_warehouse_q row, found by the Idx passed in. The
 * constructor loads that row, joined with its c_product details, into the labels and the image.
 * Entry_Unfocused works out boxes times per-box count plus loose units into L_Checkq each time an
 * input loses focus. B_Complete_Clicked works out the total once more, checks it with
 * ValidityCheck, writes it and the current user id back, logs the change and closes the page.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Reflection;

using Xamarin.Forms;
using Xamarin.CommunityToolkit.Extensions;

namespace SelmeZa
{
    public partial class Update_WHQ : ContentPage
    {
        /// <summary>
        /// Row key as given by the caller; each query parses it to long, and text that doesn't
        /// parse becomes 0, so the query then uses idx = 0.
        /// </summary>
        public string Idx = string.Empty;
        /// <summary>
        /// Filled by Get_WHQProduct and used only in the log text on save; stays empty if no row
        /// was read.
        /// </summary>
        public string Brand = string.Empty;

        public Update_WHQ(string p_idx)
        {
            InitializeComponent();

            Idx = p_idx;

            // Get_WHQProduct is async void, so the constructor does not wait for it; the labels
            // and Brand fill in after the page is built.
            Get_WHQProduct();

            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor3"];
        }
        public async void Get_WHQProduct()
        {
            string tag = "[" + Idx + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string qry = string.Empty;

            long.TryParse(Idx, out long idxNum);

            // The inner select picks the row by idx; the LEFT JOIN keeps it even without a
            // matching product, and the product columns then come back as DBNull, whose ToString
            // gives empty text.
            qry = "SELECT b.koreaname, a.prodcode, a.quantity, a.worker, b.prodname, b.maincategory, b.barcode, b.speccode, b.shape, b.brand " +
                   "FROM (SELECT quantity, prodcode, worker " +
                          "FROM b_warehouse_q WHERE idx = " + idxNum + ")a " +
                   "LEFT JOIN c_product b ON a.prodcode = b.prodcode ";

            DataTableReader reader = await Common_Datas.ExeSQL(tag, qry);
            // With no row the labels keep whatever text they already had.
            if (reader.HasRows)
            {
                // If the join yields several rows, each overwrites the labels, so the last one
                // read is shown.
                while (reader.Read())
                {
                    L_SaveQ.Text = reader["quantity"].ToString();
                    L_Worker.Text = reader["worker"].ToString();

                    L_Prodcode.Text = reader["prodcode"].ToString();
                    L_Prodname.Text = reader["prodname"].ToString();
                    L_Maincategory.Text = reader["maincategory"].ToString();
                    L_Barcode.Text = reader["barcode"].ToString();
                    L_Speccode.Text = reader["speccode"].ToString();
                    L_Koreaname.Text = reader["koreaname"].ToString();

                    // The image address is ShapeURL plus the shape value plus ".jpg", e.g. shape
                    // "A1" gives ShapeURL + "A1.jpg".
                    await Common_Datas.SetImageSource(I_Image, Common_Datas.ShapeURL + reader["shape"].ToString() + ".jpg");

                    Brand = reader["brand"].ToString();

                    L_Brand.Text = Brand;
                }
            }
        }
        async void Tapped_Img(object sender, EventArgs e)
        {
            await this.Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Image.Source.ToString()));
        }
        async void B_Complete_Clicked(object sender, EventArgs e)
        {
            string tag = "[" + Idx + "] " + MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + MethodBase.GetCurrentMethod().Name;
            string qry = string.Empty;

            // Disabled while the update is awaited so a second tap can't start another; it is
            // enabled again at the end, also when validation fails.
            B_Complete.IsEnabled = false;

            // The entry that still has focus has raised no Unfocused yet, so the total is worked out again here.
            Entry_Unfocused(E_Box.IsFocused ? E_Box : E_BoxBulk.IsFocused ? E_BoxBulk : E_Bulk, null);

            if (ValidityCheck())
            {
                long.TryParse(Idx, out long idxNum);

                qry = "UPDATE b_warehouse_q SET quantity = '" + EscapeSql(L_Checkq.Text) + "', worker = '" + EscapeSql(Common_Datas.Uid) + "' " +
                       "WHERE idx = " + idxNum;

                DataTableReader reader = await Common_Datas.ExeSQL(tag, qry);

                // The short alert is skipped on iOS here, though ValidityCheck still shows its
                // alerts there.
                if (Device.RuntimePlatform != Device.iOS) { DependencyService.Get<IMessage>().ShortAlert("수정했습니다."); }

                LogActivity.Insert_Log(MethodBase.GetCurrentMethod().DeclaringType.FullName, "수정 / " + Brand + " / " + L_Prodcode.Text + " / " + L_Checkq.Text, Common_Datas.Uid, Common_Datas.Udept);

                // The delay lets the alert be seen before the page is popped.
                await Task.Delay(Common_Datas.Delay_msec); await Navigation.PopAsync();
            }

            B_Complete.IsEnabled = true;
        }
        /// <summary>
        /// Null becomes empty; backslashes are doubled and single quotes doubled, e.g. O'Neil\
        /// becomes O''Neil\\, so the value stays inside its quotes.
        /// </summary>
        static string EscapeSql(string value)
        {
            return value == null ? string.Empty : value.Replace("\\", "\\\\").Replace("'", "''");
        }
        /// <summary>
        /// The checks run in order and only the first failing one shows its alert. Box count and
        /// per-box count must be given together or not at all; loose units alone pass. L_Checkq
        /// must hold a number, which B_Complete_Clicked ensures by working it out just before; a
        /// total of 0 passes.
        /// </summary>
        public bool ValidityCheck()
        {
            bool vResult = false;

            if ( string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) && string.IsNullOrEmpty(E_Bulk.Text) )
            {
                DependencyService.Get<IMessage>().ShortAlert("수량을 입력해주세요."); E_Box.Focus();
            }
            else if ( !string.IsNullOrEmpty(E_Box.Text) && string.IsNullOrEmpty(E_BoxBulk.Text) )
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 입수량을 입력해주세요."); E_BoxBulk.Focus();
            }
            else if ( string.IsNullOrEmpty(E_Box.Text) && !string.IsNullOrEmpty(E_BoxBulk.Text) )
            {
                DependencyService.Get<IMessage>().ShortAlert("박스 수량을 입력해주세요."); E_Box.Focus();
            }
            else if ( int.Parse(L_Checkq.Text) < 0 )
            {
                DependencyService.Get<IMessage>().ShortAlert("마이너스 수량입니다. (수량 0 이하 입력불가)");
            }
            else
            {
                vResult=true;
            }

            return vResult;
        }
        void E_Box_Completed(object sender, EventArgs e)
        {
            E_BoxBulk.Focus();
        }
        void E_BoxBulk_Completed(object sender, EventArgs e)
        {
            E_Bulk.Focus();
        }
        void E_Bulk_Completed(object sender, EventArgs e)
        {
            B_Complete.Focus();
        }
        /// <summary>
        /// Empty inputs count as zero, e.g. 3 boxes of 12 plus 5 loose gives 41, and 3 boxes with
        /// no loose units gives 36.
        /// </summary>
        void Entry_Unfocused(object sender, FocusEventArgs e)
        {
            bool vResult;
            bool isValid = true;
            int box = 0;
            int boxBulk = 0;
            int total = 0;
            int bulk = 0;

            if (!string.IsNullOrEmpty(((Entry)sender).Text))
            {
                vResult = Int32.TryParse(((Entry)sender).Text, out int iResult);
                // When the leaving entry is not a number it is cleared and refocused, and the
                // total shown becomes 0 because none of the inputs is read.
                if (!vResult)
                {
                    DependencyService.Get<IMessage>().ShortAlert(((Entry)sender).Text + " 은 숫자가 아닙니다. 올바른 숫자를 입력해주세요.");
                    ((Entry)sender).Text = string.Empty; ((Entry)sender).Focus();
                    isValid = false;
                }
            }

            if (isValid)
            {
                if ( !string.IsNullOrEmpty(E_Box.Text) )
                {
                    box = Int32.Parse(E_Box.Text);
                }
                if ( !string.IsNullOrEmpty(E_BoxBulk.Text) )
                {
                    boxBulk = Int32.Parse(E_BoxBulk.Text);
                }
                if ( !string.IsNullOrEmpty(E_Bulk.Text) )
                {
                    bulk = Int32.Parse(E_Bulk.Text);
                }
            }

            total = box * boxBulk + bulk;

            L_Checkq.Text = total.ToString();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true stops the default back handling; the page is popped on the main
            // thread instead.
            Device.BeginInvokeOnMainThread(async () => { await Navigation.PopAsync(); });

            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
