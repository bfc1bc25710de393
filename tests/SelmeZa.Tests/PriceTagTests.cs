/*
 * Exercises the price tag request screen as a store user: finding a product by search popup or by
 * scan, choosing between event and regular price, storing requests in b_ptag and managing them in
 * the list popup. Every test starts with OpenPriceTag, which logs in and opens the tile. Some
 * tests seed or clear b_ptag through the prepare callback before the screen loads, so the request
 * count on B_ShowList reflects that change. The assertions combine screen dumps, Phone.Popup and
 * Phone.Toasts with direct b_ptag queries.
 */
using System;
using System.Linq;
using MySqlConnector;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    /// <summary>가격표요청 (Request_Price_tag, Pop_GetBarcode, Pop_ShowTagList) as kim at 강남점, which holds one seeded request (TERRA-DF01).</summary>
    public class PriceTagTests : PhoneTest
    {
        const string Diffuser = "8801234560801"; // event running today: 봄맞이 특가 15,900; 소비자가 25,000, 상시가 19,900
        const string Towel = "8801234560504";    // no event: 소비자가 8,000, 상시가 6,900

        string OpenPriceTag(string id = "kim", Action<string> prepare = null)
        {
            Login(id, prepare: prepare);
            return Do("tap F_Request");
        }

        /// <summary>
        /// This is used as a prepare callback and ignores its argument. It adds a second
        /// regular-price request for the same store and gb, so the list holds two rows.
        /// </summary>
        static void AddTowelRequest(string db) =>
            Execute("INSERT INTO b_ptag (warehouse, gb, worker, barcode, price) VALUES ('강남점', 2, 'kim', @b, 6900)", new MySqlParameter("@b", Towel));

        /// <summary>
        /// Every scan needs B_Scan tapped first. The returned dump is the screen the scanner hands
        /// back to.
        /// </summary>
        string ScanInto(string barcode)
        {
            Do("tap B_Scan");
            return Do("scan " + barcode);
        }

        /// <summary>
        /// The (long) unbox depends on COUNT(*) arriving as a 64-bit integer from MySqlConnector.
        /// Only gb 2 requests of 강남점 are counted.
        /// </summary>
        static long Requests(string barcode) =>
            (long)Scalar("SELECT COUNT(*) FROM b_ptag WHERE warehouse = '강남점' AND gb = 2 AND barcode = @b", new MySqlParameter("@b", barcode));

        [Fact]
        public void SearchPopupPicksAProductAndFillsTheForm()
        {
            OpenPriceTag();
            Do("type E_Search 디퓨저");
            string screen = Do("enter E_Search");
            // A search text that matches opens the selection popup rather than filling the form
            // directly, even when only one product matches.
            Assert.IsType<Pop_GetBarcode>(Phone.Popup);
            Assert.Contains("L_ProdData [ListView] 1 rows", screen);

            // Select with no row picked leaves the popup open.
            Do("tap B_Select");
            Assert.IsType<Pop_GetBarcode>(Phone.Popup);

            Do("type E_SearchStr 머그");
            screen = Do("tap B_Search");
            Assert.Contains("L_ProdData [ListView] 2 rows", screen);
            // Each popup row reads as name | category | product code | barcode | code without
            // hyphen.
            Assert.Contains("0: Sole Mug Blue 350ml | 머그컵 | SOLE-MG02 | 8801234560207 | SOLEMG02", screen);

            Do("pick L_ProdData 0");
            // Selecting a product closes the popup and fills the form, with the barcode written
            // back into the search entry.
            screen = Do("tap B_Select");
            Assert.Null(Phone.Popup);
            Assert.Contains("E_Search [Entry] 8801234560207", screen);
            Assert.Contains("L_Koreaname [Label] 솔레 머그 블루 350ml", screen);
            Assert.Contains("L_Barcode [Label] 8801234560207", screen);
            Assert.Contains("L_Wh_q [Label] 6", screen);
            Assert.Contains("L_Price [Label] 12,000", screen);
            Assert.Contains("L_EPrice [Label] 9,900", screen);
            // 100 − 9,900 / 12,000 × 100 = 17.5, which rounds to 18%.
            Assert.Contains("L_PriceAPercent [Label] 18%", screen);
            Assert.Contains("I_Img [Image] (tap) uri:" + Common_Datas.ShapeURL + "SOLEMG02.jpg", screen);
        }

        [Fact]
        public void ScanFillsTheFormAndADiscontinuedBarcodeIsRejected()
        {
            OpenPriceTag();
            string screen = ScanInto(Towel);
            Assert.Contains("== SelmeZa.Request_Price_tag", screen);
            Assert.Contains("L_Koreaname [Label] 모리 세면타월 40x80", screen);

            screen = ScanInto("8801234561006"); // TERRA-CD02, gb 'NO'
            Assert.Contains("TOAST 올바른 바코드가 아닙니다.", screen);
            Assert.Contains("E_Search [Entry] [바코드 검색]", screen);
            // The rejected barcode leaves the form empty.
            Assert.Equal("", Phone.Find<Label>("L_Koreaname").Text);
        }

        // 행사 when an event runs today (its price, name and period, red), else 상시 (the regular price, blue);
        // the discount is 100 - shown price / 소비자가 × 100, rounded.
        [Theory]
        [InlineData(Diffuser, "행사", "15,900", "36%", "봄맞이 특가")]
        [InlineData(Towel, "상시", "6,900", "14%", "")]
        public void EventOrRegularPriceAndDiscount(string barcode, string kind, string price, string discount, string eventName)
        {
            // Worked discounts: 100 − 15,900 / 25,000 × 100 = 36.4 gives 36%, and 100 − 6,900 /
            // 8,000 × 100 = 13.75 gives 14%.
            OpenPriceTag();
            string screen = ScanInto(barcode);
            Assert.Contains("SW_Events [Switch] " + (kind == "행사" ? "on" : "off"), screen);
            Assert.Contains("L_Events [Label] " + kind, screen);
            // The label colour is checked as a value because the screen dump shows only its text.
            Assert.Equal(Color.FromHex(kind == "행사" ? "#FF0000" : "#0000FF"), Phone.Find<Label>("L_Events").TextColor);
            Assert.Contains("L_EPrice [Label] " + price, screen);
            Assert.Contains("L_PriceAPercent [Label] " + discount, screen);
            // L_Str1 holds the event name and stays empty for a regular price.
            Assert.Equal(eventName, Phone.Find<Label>("L_Str1").Text);
        }

        [Fact]
        public void SwitchTurnsAnEventToRegularAndBackButNotARegularOneToEvent()
        {
            OpenPriceTag();
            ScanInto(Diffuser);
            string screen = Do("toggle SW_Events");
            // With the event switched off, the regular price applies: 100 − 19,900 / 25,000 × 100
            // = 20.4 gives 20%. The event name is cleared.
            Assert.Contains("L_Events [Label] 상시", screen);
            Assert.Contains("L_EPrice [Label] 19,900", screen);
            Assert.Contains("L_PriceAPercent [Label] 20%", screen);
            Assert.Equal("", Phone.Find<Label>("L_Str1").Text);
            // Switching back on restores the event price and name.
            screen = Do("toggle SW_Events");
            Assert.Contains("L_Events [Label] 행사", screen);
            Assert.Contains("L_EPrice [Label] 15,900", screen);
            Assert.Contains("L_Str1 [Label] 봄맞이 특가", screen);

            ScanInto(Towel);
            Do("toggle SW_Events");
            screen = Do("toggle SW_Events"); // each flip runs the handler once
            // The refusal leaves the switch off and keeps the regular label and price.
            Assert.Equal("행사 이력이 없습니다. 영업팀에 문의하세요.", Assert.Single(Phone.Toasts));
            Assert.Contains("SW_Events [Switch] off", screen);
            Assert.Contains("L_Events [Label] 상시", screen);
            Assert.Contains("L_EPrice [Label] 6,900", screen);
        }

        [Fact]
        public void AddStoresTheRequestAndClearsTheForm()
        {
            string screen = OpenPriceTag();
            // The count starts at the one seeded request.
            Assert.Contains("B_ShowList [Button] 요청 리스트 확인 ( 1 건 )", screen);
            screen = Do("tap B_Add");
            // Adding with an empty form is refused, and the table still holds one row.
            Assert.Contains("TOAST 요청할 바코드를 입력해주세요.", screen);
            Assert.Equal(1L, (long)Scalar("SELECT COUNT(*) FROM b_ptag"));

            ScanInto(Towel);
            screen = Do("tap B_Add");
            Assert.Contains("TOAST 요청 리스트 2건 입니다.", screen);
            Assert.Contains("B_ShowList [Button] 요청 리스트 확인 ( 2 건 )", screen);
            // A successful add clears the form so the next product can be scanned.
            Assert.Contains("E_Search [Entry] [바코드 검색]", screen);
            Assert.Equal("", Phone.Find<Label>("L_Barcode").Text);
            // CONCAT returns NULL if any argument is NULL, so this expected text also proves str1
            // and str2 are stored as empty strings. The price is stored without separators.
            Assert.Equal("kim|6900||", Scalar("SELECT CONCAT(worker, '|', price, '|', str1, '|', str2) FROM b_ptag WHERE warehouse = '강남점' AND gb = 2 AND barcode = @b",
                new MySqlParameter("@b", Towel)));

            ScanInto("8801234560108");
            // B_Add_Scan stores the request and then opens the scanner again.
            screen = Do("tap B_Add_Scan");
            Assert.Contains("== SelmeZa.CommonPage.ScanPage", screen);
            Assert.Contains("TOAST 요청 리스트 3건 입니다.", screen);
            Assert.Equal(1L, Requests("8801234560108"));
        }

        [Fact]
        public void RequestFollowsTheSwitch()
        {
            // The table is emptied first, so the only request is the one this test adds.
            OpenPriceTag(prepare: db => Execute("DELETE FROM b_ptag"));
            ScanInto(Diffuser);
            Do("toggle SW_Events");
            Do("tap B_Add");
            // The request follows the switch: the regular price is stored and no event name is
            // kept.
            Assert.Equal("19900||", Scalar("SELECT CONCAT(price, '|', str1, '|', str2) FROM b_ptag WHERE barcode = @b", new MySqlParameter("@b", Diffuser)));

            string screen = Do("tap B_ShowList");
            Assert.Contains("0: 상시 | Terra Diffuser 200ml | 19,900 | 20% | " + Diffuser, screen);
        }

        [Fact]
        public void RequestListShowsSortsAndCloses()
        {
            OpenPriceTag(prepare: AddTowelRequest);
            string screen = Do("tap B_ShowList");
            Assert.IsType<Pop_ShowTagList>(Phone.Popup);
            // The popup title and row count both include the seeded request.
            Assert.Contains("L_Title [Label] 가격표 출력 요청 리스트 (2)건", screen);
            Assert.Contains("LV_SearchList [ListView] 2 rows", screen);
            Assert.Contains("행사 | Terra Diffuser 200ml | 15,900 | 36% | " + Diffuser, screen);
            Assert.Contains("상시 | Mori Face Towel 40x80 | 6,900 | 14% | " + Towel, screen);

            // The first tap on the amount header puts the cheaper request first, and a second tap
            // reverses it. The name header then sorts by name.
            Assert.Contains("0: 상시 | Mori Face Towel", Do("tap 금액"));
            Assert.Contains("0: 행사 | Terra Diffuser", Do("tap 금액"));
            Assert.Contains("0: 상시 | Mori Face Towel", Do("tap 품목명"));

            // Closing the list leaves the request count on the button unchanged.
            screen = Do("tap 닫기");
            Assert.Null(Phone.Popup);
            Assert.Contains("B_ShowList [Button] 요청 리스트 확인 ( 2 건 )", screen);
        }

        [Fact]
        public void NoRequestsSaysSo()
        {
            string screen = OpenPriceTag("hong"); // 본사_main
            Assert.Contains("B_ShowList [Button] 요청 리스트 확인 ( 0 건 )", screen);
            screen = Do("tap B_ShowList");
            // With no requests, the list popup is not opened and a toast appears instead.
            Assert.Contains("TOAST 리스트가 없습니다.", screen);
            Assert.Null(Phone.Popup);
        }

        [Fact]
        public void DeleteRemovesARequestAndEditLoadsOneBack()
        {
            OpenPriceTag(prepare: AddTowelRequest);
            Do("tap B_ShowList");

            // A delete the database refuses keeps the request listed.
            Execute("CREATE TRIGGER keep_ptag BEFORE DELETE ON b_ptag FOR EACH ROW SIGNAL SQLSTATE '45000'");
            // Picking a row raises a choice dialog. Answering 삭제 runs the delete, which the
            // trigger makes fail, so an error dialog appears.
            Do("pick LV_SearchList 0");
            Do("answer 삭제");
            Assert.Contains("삭제에 실패했습니다. 다시 시도해주세요.", Phone.Dialogs.Single());
            // After the error is acknowledged, both rows are still listed.
            Assert.Contains("LV_SearchList [ListView] 2 rows", Do("answer 확인"));
            // The trigger must be dropped before the next delete, or that delete fails too.
            Execute("DROP TRIGGER keep_ptag");

            Do("pick LV_SearchList 0"); // newest first: the towel
            Assert.Contains("수정 또는 삭제 합니다.", Phone.Dialogs.Single());
            string screen = Do("answer 삭제");
            Assert.Contains("L_Title [Label] 가격표 출력 요청 리스트 (1)건", screen);
            Assert.Contains("LV_SearchList [ListView] 1 rows", screen);
            // Only the picked request is removed, and the other request remains.
            Assert.Equal(0L, Requests(Towel));
            Assert.Equal(1L, Requests(Diffuser));

            Do("pick LV_SearchList 0");
            // Edit closes the popup and loads the request back into the form with its event price.
            screen = Do("answer 수정");
            Assert.Null(Phone.Popup);
            Assert.Contains("E_Search [Entry] " + Diffuser, screen);
            Assert.Contains("L_Koreaname [Label] 테라 디퓨저 200ml", screen);
            Assert.Contains("L_EPrice [Label] 15,900", screen);
            // Loading a request for editing does not delete it.
            Assert.Equal(1L, Requests(Diffuser));
        }

        [Fact]
        public void PhotoOpensOnlyWhenThereIsOne()
        {
            OpenPriceTag();
            string screen = Do("tap I_Img");
            // With no product loaded, the image tap only shows a toast and opens no photo popup.
            Assert.Contains("TOAST 이미지가 없습니다.", screen);
            Assert.Null(Phone.Popup);

            ScanInto(Diffuser);
            Do("tap I_Img");
            Assert.IsType<Pop_ShowPhoto>(Phone.Popup);
            // The image source comes from the product code without its hyphen plus .jpg.
            Assert.Equal("Uri: " + Common_Datas.ShapeURL + "TERRADF01.jpg", Phone.Find<Image>("I_Img").Source.ToString());
        }
    }
}
