/*
 * Shows one completed stock-count confirmation as a read-only page. The constructor builds the
 * layout in code, stores the idx, then starts an async query that joins the confirmation row with
 * its product data and fills the labels and image. Tapping the image opens a photo popup built
 * from the image source.
 */
using System;
using System.Data;
using MySqlConnector;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace SelmeZa
{
    public partial class Complete_FixProduct : ContentPage
    {
        private Image I_Image;
        private Label L_Brand, L_Maincategory, L_Prodcode, L_Barcode, L_Speccode, L_Prodname, L_Koreaname, L_ServerQ, L_WhQ, L_CQ, L_SaveQ, L_Worker, L_EU;

        private string Idx = string.Empty;

        public Complete_FixProduct(string p_idx)
        {
            // Must run before Get_FixProduct, because it creates the labels and image that the
            // query results are written into.
            InitializeComponent();

            Idx = p_idx;
            // Not awaited, so the page appears with empty labels until the query completes.
            Get_FixProduct();

            // The title and divider lines bind DynamicColor through SetDynamicResource, so setting
            // it here still recolours them.
            Resources["DynamicColor"] = (Color)Xamarin.Forms.Application.Current.Resources["ButColor3"];
        }

        // 완료된 확정 품목 가져오기
        public async void Get_FixProduct()
        {
            var path = "[" + Idx + "] " + System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName + "." + System.Reflection.MethodBase.GetCurrentMethod().Name;

            // cq is the difference server_q minus wh_q, e.g. 10 and 7 give 3; the LEFT JOIN keeps
            // the confirmation row even when no product matches, leaving the product columns
            // empty.
            string sql = "SELECT b.brand, a.prodcode, a.server_q, a.wh_q, a.reason, (a.server_q - a.wh_q) AS cq, a.quantity, a.worker, b.prodname, b.koreaname, b.maincategory, b.barcode, b.speccode, b.shape " +
                         " FROM (SELECT server_q, wh_q, quantity, prodcode, worker, reason FROM b_fix_q WHERE idx = @idx)a " +
                         " LEFT JOIN c_product b ON a.prodcode = b.prodcode ";

            DataTableReader reader = await Common_Datas.ExeSQL(path, sql, new[] { new MySqlParameter("@idx", Idx) });

            if (reader.HasRows)
            {
                // If several rows matched, each pass overwrites the labels, so the last row is
                // what shows.
                while (reader.Read())
                {
                    L_Brand.Text = reader["brand"].ToString();
                    L_Maincategory.Text = reader["maincategory"].ToString();
                    L_Prodcode.Text = reader["prodcode"].ToString();
                    L_Barcode.Text = reader["barcode"].ToString();
                    L_Speccode.Text = reader["speccode"].ToString();
                    L_Prodname.Text = reader["prodname"].ToString();
                    L_Koreaname.Text = reader["koreaname"].ToString();
                    L_ServerQ.Text = reader["server_q"].ToString();
                    L_WhQ.Text = reader["wh_q"].ToString();
                    L_CQ.Text = reader["cq"].ToString();
                    L_SaveQ.Text = reader["quantity"].ToString();
                    L_Worker.Text = reader["worker"].ToString();
                    L_EU.Text = reader["reason"].ToString();

                    // The picture URL is ShapeURL plus the shape value plus ".jpg".
                    await Common_Datas.SetImageSource(I_Image, Common_Datas.ShapeURL + reader["shape"].ToString() + ".jpg");
                }
            }
        }

        // ▣ 사진보기 화면으로 이동
        private async void Tapped_Img(object sender, EventArgs e)
        {
            await Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Image.Source.ToString()));
        }

        /// <summary>
        /// App resource keys must exist with matching types, or these casts throw.
        /// </summary>
        private void InitializeComponent()
        {
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            On<iOS>().SetUseSafeArea(true);

            object Resource(string key) => Xamarin.Forms.Application.Current.Resources[key];

            Label Caption(string text) => new Label
            {
                Text = text,
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            BoxView TopLine() => new BoxView
            {
                Color = (Color)Resource("TopColor1"),
                HeightRequest = 2,
                HorizontalOptions = LayoutOptions.Fill
            };

            BoxView DynamicLine()
            {
                var line = new BoxView { HeightRequest = 2, HorizontalOptions = LayoutOptions.Fill };
                line.SetDynamicResource(BoxView.ColorProperty, "DynamicColor");
                return line;
            }

            Label Value(TextAlignment horizontal) => new Label
            {
                HorizontalTextAlignment = horizontal,
                VerticalTextAlignment = TextAlignment.Center
            };

            Label Quantity()
            {
                var label = Value(TextAlignment.Center);
                label.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
                return label;
            }

            Frame Cell(string colorKey, int row, int column, int columnSpan, params View[] children)
            {
                var stack = new StackLayout();
                foreach (var child in children)
                    stack.Children.Add(child);
                var frame = new Frame { BorderColor = (Color)Resource(colorKey), Content = stack };
                Grid.SetRow(frame, row);
                Grid.SetRowSpan(frame, 1);
                Grid.SetColumn(frame, column);
                Grid.SetColumnSpan(frame, columnSpan);
                return frame;
            }

            L_Brand = Value(TextAlignment.Center);
            L_Maincategory = Value(TextAlignment.Center);
            L_Prodcode = Value(TextAlignment.Start);
            L_Barcode = Value(TextAlignment.Start);
            L_Speccode = Value(TextAlignment.Start);
            L_Prodname = Value(TextAlignment.Start);
            L_Koreaname = Value(TextAlignment.Start);
            L_ServerQ = Quantity();
            L_WhQ = Quantity();
            L_CQ = Quantity();
            L_SaveQ = Quantity();
            L_Worker = Value(TextAlignment.Center);
            L_EU = Value(TextAlignment.Start);

            I_Image = new Image
            {
                Aspect = Aspect.AspectFit,
                HeightRequest = (double)Resource("PImageSize"),
                MinimumHeightRequest = (double)Resource("PImageSize")
            };
            Grid.SetRow(I_Image, 2);
            Grid.SetRowSpan(I_Image, 3);
            Grid.SetColumn(I_Image, 0);
            Grid.SetColumnSpan(I_Image, 2);
            var imageTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            imageTap.Tapped += Tapped_Img;
            I_Image.GestureRecognizers.Add(imageTap);

            var grid = new Grid();
            foreach (var height in new[] { 0.6, 1.5, 1, 1, 1.5, 1.5, 1.5, 1.5, 1.6 })
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(height, GridUnitType.Star) });

            var title = new Label
            {
                Text = "재고조사 - 확정 품목정보",
                TextColor = Color.White,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = (double)Resource("InputHeight"),
                MinimumHeightRequest = (double)Resource("InputHeight")
            };
            title.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "DynamicColor");
            Grid.SetRow(title, 0);
            Grid.SetRowSpan(title, 1);
            Grid.SetColumn(title, 0);
            Grid.SetColumnSpan(title, 4);

            grid.Children.Add(title);
            grid.Children.Add(Cell("TopColor1", 1, 0, 4, TopLine(), L_Brand, L_Maincategory));
            grid.Children.Add(I_Image);
            grid.Children.Add(Cell("TopColor1", 2, 2, 2, Caption("품목코드"), TopLine(), L_Prodcode));
            grid.Children.Add(Cell("TopColor1", 3, 2, 2, Caption("바코드"), TopLine(), L_Barcode));
            grid.Children.Add(Cell("TopColor1", 4, 2, 2, Caption("제조사코드"), TopLine(), L_Speccode));
            grid.Children.Add(Cell("TopColor1", 5, 0, 4, Caption("품목명"), TopLine(), L_Prodname));
            grid.Children.Add(Cell("TopColor1", 6, 0, 4, Caption("한글명"), TopLine(), L_Koreaname));
            grid.Children.Add(Cell("BotColor1", 7, 0, 1, Caption("전산재고"), DynamicLine(), L_ServerQ));
            grid.Children.Add(Cell("BotColor1", 7, 1, 2, Caption("실사수량"), DynamicLine(), L_WhQ));
            grid.Children.Add(Cell("BotColor1", 7, 3, 1, Caption("차이수량"), DynamicLine(), L_CQ));
            grid.Children.Add(Cell("BotColor1", 8, 0, 1, Caption("확정/작업자"), DynamicLine(), L_SaveQ, L_Worker));
            grid.Children.Add(Cell("BotColor1", 8, 1, 3, Caption("확정이유"), DynamicLine(), L_EU));

            var root = new StackLayout { Margin = (Thickness)Resource("PageMargin") };
            root.Children.Add(new StackLayout
            {
                VerticalOptions = LayoutOptions.Start,
                Children = { new CommonPage.HeaderNavigationBar() }
            });
            root.Children.Add(new StackLayout { Children = { grid } });

            Content = root;
        }
    }
}
