/*
 * Covers the product search screen: text search, brand and category filters chosen in a picker
 * popup, header sorting, barcode scanning through ScanPage into the detail page, and the detail
 * page's popups. Each test logs in and opens the search tile. Search types text and presses enter,
 * and Rows reads the bound Model_Product items so assertions compare field values rather than
 * rendered text. The navigation checks make sure every path returns to the right page, and that
 * "show", which renders the current page again, does not move elsewhere.
 */
using System.Collections;
using System.Linq;
using BarcodeScanner.Mobile;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    public class ProductSearchTests : PhoneTest
    {
        const string MugBarcode = "8801234560108";   // SOLE-MG01

        /// <summary>Logs in and opens 상품검색 from the store menu.</summary>
        string OpenSearch(string id = "kim")
        {
            Login(id);
            return Do("tap F_SearchProduct");
        }

        string Search(string text)
        {
            Do("type E_Search " + text);
            return Do("enter E_Search");
        }

        /// <summary>
        /// When the list has no ItemsSource, the ?. and ?? yield an empty array, so a list never
        /// filled reads as zero rows. Cast throws if any item is not a Model_Product.
        /// </summary>
        Model_Product[] Rows(string list = "LV_Product") =>
            (Phone.Find<ListView>(list).ItemsSource as IEnumerable)?.Cast<Model_Product>().ToArray() ?? new Model_Product[0];

        [Fact]
        public void SearchListsMatchesWithStockOfTheStore()
        {
            OpenSearch("kim");   // 매니저 of 강남점
            string screen = Search("mug");
            Assert.Contains("LV_Product [ListView] 2 rows", screen);
            var mug = Rows().Single(r => r.Prodcode == "SOLE-MG01");
            // Stock figures are strings: the main stock, this store's stock and the total. The
            // tuple compares all five fields at once.
            Assert.Equal(("Sole Mug White 350ml", "120", "10", "152", "머그컵"), (mug.Prodname, mug.Main_Q, mug.My_Q, mug.All_Q, mug.Maincategory));

            // Korean name, then a text that matches nothing: the list is just empty.
            Assert.Contains("LV_Product [ListView] 1 rows", Search("세면타월"));
            Do("type E_Search 없는상품");
            // B_Check runs the same search as pressing enter. A text with no match gives an empty
            // list and no toast.
            Do("tap B_Check");
            screen = Phone.Screen();
            Assert.Contains("LV_Product [ListView] 0 rows", screen);
            Assert.DoesNotContain("TOAST", screen);
        }

        [Fact]
        public void BrandAndCategoryFilterTheSearch()
        {
            OpenSearch();
            Search("mug");
            string screen = Do("tap L_Brand");
            Assert.Contains("== POPUP SelmeZa.Pop_SearchBM ==", screen);
            Assert.Contains("0: 브랜드", screen);
            Do("pick LV_BMList 2");   // SOLE
            Assert.Equal("SOLE", Phone.Find<Label>("L_Brand").Text);
            // Choosing a brand also clears the search text.
            Assert.True(string.IsNullOrEmpty(Phone.Find<Entry>("E_Search").Text));

            screen = Do("tap L_Maincategory");   // SOLE's categories only
            Assert.Contains("LV_BMList [ListView] 3 rows", screen);
            Do("pick LV_BMList " + Row("접시"));
            Do("tap B_Check");
            // Because the text was cleared, the brand and category alone pick the products. The
            // codes are sorted here so the list's own order does not matter.
            Assert.Equal(new[] { "SOLE-PL01", "SOLE-PL02" }, Rows().Select(r => r.Prodcode).OrderBy(c => c));

            // Picking a brand clears the category.
            Do("tap L_Brand");
            Do("pick LV_BMList 1");   // MORI
            Assert.Equal("", Phone.Find<Label>("L_Maincategory").Text);
            Do("tap B_Check");
            // The new brand filter applies with no category.
            Assert.All(Rows(), r => Assert.Equal("MORI", r.Brand));
        }

        [Fact]
        public void HeaderRowClearsFilterAndTapOutsideKeepsIt()
        {
            OpenSearch();
            Do("tap L_Brand");
            Do("pick LV_BMList 3");   // TERRA
            Do("tap L_Maincategory");
            Do("pick LV_BMList " + Row("캔들"));
            Do("tap L_Maincategory");
            // Dismissing the picker without a choice keeps the previous category, so the filter
            // still applies.
            Do("dismiss");
            Assert.Null(Phone.Popup);
            Assert.Equal("캔들", Phone.Find<Label>("L_Maincategory").Text);
            Do("tap B_Check");
            Assert.Equal(2, Rows().Length);

            Do("tap L_Maincategory");
            Do("pick LV_BMList 0");   // 대분류: no category filter
            Do("tap L_Brand");
            Do("pick LV_BMList 0");   // 브랜드: no brand filter
            Assert.Equal("", Phone.Find<Label>("L_Brand").Text);
            Do("tap B_Check");
            // With both filters cleared and the text empty, all 10 products are listed.
            Assert.Equal(10, Rows().Length);
        }

        [Fact]
        public void HeadersSortAndSecondTapReverses()
        {
            OpenSearch();
            Do("tap B_Check");   // empty text: every product
            Do("tap 전체");
            var all = Rows().Select(r => int.Parse(r.All_Q)).ToArray();
            Assert.Equal(all.OrderByDescending(q => q), all);   // numeric: 240 before 97
            Assert.Equal(240, all[0]);
            // The second tap reverses the order, so the smallest total, 2, comes first.
            Do("tap 전체▼");
            Assert.Equal(2, int.Parse(Rows()[0].All_Q));

            // Names also sort descending on the first tap, and the ▼ tap reverses that order.
            Do("tap 품목명");
            Assert.Equal("Terra Diffuser 200ml", Rows()[0].Prodname);
            Do("tap 품목명▼");
            Assert.Equal("Mori Bath Towel 70x140", Rows()[0].Prodname);
        }

        [Fact]
        public void ScanOfKnownBarcodeOpensDetailOnceAndBackStays()
        {
            OpenSearch();
            string screen = Do("tap B_Scan");
            Assert.Contains("== SelmeZa.CommonPage.ScanPage", screen);
            Assert.Contains("Camera [CameraView] scanning", screen);

            // A barcode with exactly one match opens the detail page directly.
            screen = Do("scan " + MugBarcode);
            Assert.Contains("== SelmeZa.Selected_Product", screen);
            Assert.Contains("L_Prodcode [Label] SOLE-MG01", screen);

            // Back returns to the search with the barcode as its text and the single match listed.
            // The "show" below confirms the detail page does not open a second time.
            screen = Do("back");
            Assert.Contains("== SelmeZa.Search_Product", screen);
            Assert.Contains("E_Search [Entry] " + MugBarcode, screen);
            Assert.Contains("LV_Product [ListView] 1 rows", screen);
            Assert.Contains("== SelmeZa.Search_Product", Do("show"));
        }

        [Theory]
        [InlineData("0000000000000", 0)]   // unknown: toast
        [InlineData("880123456", 10)]      // part of every barcode: the list, no detail
        public void ScanWithoutOneHitStaysOnTheList(string code, int rows)
        {
            OpenSearch();
            Do("tap B_Scan");
            string screen = Do("scan " + code);
            Assert.Contains("== SelmeZa.Search_Product", screen);
            Assert.Contains($"LV_Product [ListView] {rows} rows", screen);
            // The toast appears only when nothing matches. A partial match just lists the results.
            Assert.Equal(rows == 0, Phone.Toasts.Contains("검색어에 해당하는 데이터가 없습니다."));
        }

        [Fact]
        public void ScanPageCameraControlsAndBackReadsNothing()
        {
            OpenSearch();
            Search("towel");
            Do("tap B_Scan");
            var camera = Phone.Find<CameraView>("Camera");
            // The camera starts at zoom 0.7.
            Assert.Equal(0.7f, camera.Zoom);
            Do("tap 후레시");
            Assert.True(camera.TorchOn);
            Do("tap 카메라 전환");
            Assert.Equal(CameraFacing.Front, camera.CameraFacing);
            // The slider is set directly and the page is shown again. The zoom then follows it and
            // is compared to 3 decimals, because the value passes from double to float.
            Phone.Find<Slider>("ZoomSlider").Value = 0.3;
            Do("show");
            Assert.Equal(0.3f, camera.Zoom, 3);

            // Back from the scanner reads no barcode. The text stays cleared, the earlier results
            // stay listed and no toast appears.
            string screen = Do("back");
            Assert.Contains("== SelmeZa.Search_Product", screen);
            Assert.Contains("E_Search [Entry] [", screen);   // the scan button cleared the text
            Assert.Contains("LV_Product [ListView] 2 rows", screen);
            Assert.Empty(Phone.Toasts);
        }

        [Fact]
        public void DetailShowsProductAndItsPopups()
        {
            OpenSearch("kim");
            Search("MG01");
            string screen = Do("pick LV_Product 0");
            Assert.Contains("== SelmeZa.Selected_Product", screen);
            // The detail page shows the price without a thousands separator, unlike the price tag
            // screen.
            foreach (var line in new[] { "L_Brand [Label] SOLE", "L_Barcode [Label] " + MugBarcode, "L_Koreaname [Label] 솔레 머그 화이트 350ml",
                                         "L_Price [Label] 12000", "L_AllQ [Label] 152", "L_MainQ [Label] 120", "L_MyWH [Label] 강남점", "L_MyQ [Label] 10" })
                Assert.Contains(line, screen);

            Assert.Contains("I_Img [Image] uri:" + Common_Datas.ShapeURL + "SOLEMG01.jpg", Do("tap I_Image"));
            Do("dismiss");

            Do("tap B_WonGa");   // by date, newest first, zero costs left out
            string newest = (string)Scalar("SELECT DATE_FORMAT(MAX(edate), '%Y-%m-%d') FROM e_purchasecost WHERE prodcode = 'SOLE-MG01'");
            var costs = ((IEnumerable)Phone.Find<ListView>("LV_IncomeCost").ItemsSource).Cast<Model_Sale>().ToArray();
            // The three nonzero costs appear with separators, and the first one carries the newest
            // date in e_purchasecost.
            Assert.Equal(new[] { "5,000", "4,800", "4,700" }, costs.Select(c => c.Str2));
            Assert.Equal(newest, costs[0].Str1);
            Do("dismiss");

            screen = Do("tap B_Location");
            Assert.Contains("L_Title [Label] 본사_Main Location", screen);
            Assert.Contains("L_Location [Label] A-01-02", screen);   // the latest location
            Do("dismiss");
            // A rack row may have no date.
            Execute("INSERT INTO c_rackni (barcode, location, quantity, worker, wdate) VALUES ('" + MugBarcode + "', 'R1-03', 5, 'kim', NULL)");
            screen = Do("tap B_RackNi");
            Assert.Contains("L_Title [Label] RackNi Location", screen);
            // Each rack row reads as location / quantity / worker / date, with rows separated by a
            // literal backslash-n in the label text. The row with a NULL date ends in an empty
            // date followed by a space.
            Assert.Matches(@"R1-01 / 60 / park / \d{4}-\d\d-\d\d \\nR1-02 / 40 / park / \d{4}-\d\d-\d\d \\nR1-03 / 5 / kim /  ", screen);
            Do("dismiss");

            // Back from a detail opened from the list returns to the list.
            screen = Do("back");
            Assert.Contains("== SelmeZa.Search_Product", screen);
            Assert.Contains("== SelmeZa.Search_Product", Do("show"));
        }

        [Fact]
        public void HardwareBackOnSearchClearsTheList()
        {
            OpenSearch();
            Search("mug");
            // The page is captured before going back so its list can still be checked once it is
            // left.
            var page = (Search_Product)Phone.Page;
            string screen = Do("back");
            Assert.Contains("== SelmeZa.Selected_WareHouse", screen);
            // Hardware back leaves for the store menu and empties the search results.
            Assert.Empty(page.M_ProductList);
        }
    }
}
