using System;
using System.Collections.ObjectModel;
using System.Linq;
using SelmeZa.ModelCS;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa
{
    // 상품 상세
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Selected_Product : ContentPage
    {
        private Model_Product Product;

        public Selected_Product(ObservableCollection<Model_Product> products)
        {
            InitializeComponent();

            Resources["DynamicColor"] = (Color)Application.Current.Resources["ButColor1"];

            // The callers hand over a list holding one product; the first one is shown.
            Product = products[0];

            L_Brand.Text = Product.Brand;
            L_Maincategory.Text = Product.Maincategory;
            L_Prodcode.Text = Product.Prodcode;
            L_Barcode.Text = Product.Barcode;
            L_Shape.Text = Product.Shape;
            L_Prodname.Text = Product.Prodname;
            L_Koreaname.Text = Product.Koreaname;
            L_Companyname.Text = Product.Companyname;

            L_Price.Text = Product.Price;
            L_Mainprice.Text = Product.Mainprice;
            L_Outletprice.Text = Product.Outletprice;
            L_Purchaseprice.Text = Product.Purchaseprice;

            L_AllQ.Text = Product.All_Q;
            L_MainQ.Text = Product.Main_Q;
            // my_q is the stock of the store the caller searched: the sales product list asks for
            // Search_WH (its picker), the product search for Selected_WH. The caller is still on top.
            L_MyWH.Text = Application.Current.MainPage.Navigation.NavigationStack.LastOrDefault() is Search_SaleProduct ? Common_Datas.Search_WH : Common_Datas.Selected_WH;
            L_MyQ.Text = Product.My_Q;

            Set_Img(Common_Datas.ShapeURL + Product.Shape + ".jpg");
        }

        public async void Set_Img(string l_str)
        {
            await Common_Datas.SetImageSource(I_Image, l_str);
        }

        // ▣ 사진보기
        private async void Tapped_Img(object sender, EventArgs e)
        {
            await Navigation.ShowPopupAsync(new Pop_ShowPhoto(I_Image.Source.ToString()));
        }

        // 원가 이력
        private async void B_WonGa_Clicked(object sender, EventArgs e)
        {
            await Navigation.ShowPopupAsync(new Pop_WonGaHistory(Product.Prodcode));
        }

        // 본사_Main Location (product code)
        private async void B_Location_Clicked(object sender, EventArgs e)
        {
            await Navigation.ShowPopupAsync(new Pop_LocationData(Product.Prodcode));
        }

        // RackNi Location (barcode)
        private async void B_RackNi_Clicked(object sender, EventArgs e)
        {
            await Navigation.ShowPopupAsync(new Pop_LocationData(Product.Prodcode, Product.Barcode));
        }
    }
}
