/*
 * Drives the counter list, the quantity entry screen and the product search screen through the
 * PhoneTest harness's text commands, then checks both the rendered screen and the b_counter table.
 * Each test logs in, optionally seeding the database through the prepare callback first, and opens
 * a counter tile. It then issues tap, pick, type and scan commands through Do and asserts on the
 * screen dump each command returns. Items reads the bound list items directly, while RowSeen
 * renders a row through its item template so the assertions see the label texts a user would see.
 * Count queries b_counter after each action to confirm that inserts, updates and deletes reached
 * the database.
 */
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    /// <summary>
    /// Counter lists (수량 세기 gb 3, 주니 주문서 gb 1, 선출고 gb 2): PPList_Counter, Act_Product, PPlist_Search.
    /// The sample holds, per store but 본사_main and per gb, SOLE-MG01 (5 × gb, park, "진열대 앞") and the
    /// newer MORI-TW01 (2 + gb, kim).
    /// </summary>
    public class CounterTests : PhoneTest
    {
        const string Plate = "8801234560306";   // SOLE-PL01
        const string Bowl = "8801234560405";    // SOLE-PL02

        /// <summary>Logs in, picks store row N when N >= 0, and opens a counter tile of the store menu.</summary>
        string Open(string id, string tile, System.Action<string> prepare = null, int store = -1)
        {
            Login(id, prepare: prepare);
            // A negative store keeps the logged-in user's own store. Otherwise the warehouse image
            // is tapped, its confirmation dialog is answered and picker row N is chosen, so the
            // tile opens for that store.
            if (store >= 0)
            {
                Do("tap I_WhImg");
                Do("answer 확인");
                Do("pick LV_WareHouse " + store);
            }
            // The screen dump returned after the tile tap is what the tests assert on.
            return Do("tap " + tile);
        }

        static long Count(string where, params MySqlParameter[] parameters) =>
            System.Convert.ToInt64(Scalar("SELECT COUNT(*) FROM b_counter WHERE " + where, parameters));

        /// <summary>Row N of a list as its item template shows it: the texts of its labels.</summary>
        string RowSeen(string list, int index)
        {
            // A fresh copy of the item template is built on each call and bound to the item at the
            // index. Labels then collects its labels in layout order, and their texts are joined
            // with " | ". An empty label still adds a segment, which is why a row without a memo
            // ends in " | ".
            var view = Phone.Find<ItemsView>(list);
            var row = (View)view.ItemTemplate.CreateContent();
            row.BindingContext = view.ItemsSource.Cast<object>().ElementAt(index);
            return string.Join(" | ", Labels(row).Select(l => l.Text));
        }

        /// <summary>
        /// The search descends depth first and only through Layout&lt;View&gt; children. Any
        /// element that is neither a Label nor such a layout contributes nothing, so labels inside
        /// other kinds of containers are not reached.
        /// </summary>
        static IEnumerable<Label> Labels(Element e) =>
            e is Label l ? new[] { l } : e is Layout<View> layout ? layout.Children.SelectMany(Labels) : Enumerable.Empty<Label>();

        /// <summary>
        /// The cast throws if the list is bound to anything other than Model_Common items.
        /// </summary>
        List<Model_Common> Items(string list) =>
            Phone.Find<ItemsView>(list).ItemsSource.Cast<Model_Common>().ToList();

        /// <summary>
        /// Each case opens one tile and expects its two seeded rows. MORI-TW01 has quantity 2 + gb
        /// and SOLE-MG01 has 5 × gb. With gb 3 that gives 5 and 15, with gb 1 it gives 3 and 5, and
        /// with gb 2 it gives 4 and 10. A storeRow of 3 chooses the fourth store row instead of the
        /// user's own store.
        /// </summary>
        [Theory]
        [InlineData("kim", "F_Counter", -1, "카운트 APP", "강남점", 3)]
        [InlineData("jung", "F_Jumon", -1, "본점 주문서", "가나상점_본점", 1)]
        [InlineData("park", "F_Forward", 3, "본점 선출고용", "홍대점", 2)]
        public void ListShowsThisStoresEntriesOfItsMode(string id, string tile, int storeRow, string head, string store, int gb)
        {
            string screen = Open(id, tile, store: storeRow);

            Assert.Contains("== SelmeZa.PPList_Counter", screen);
            Assert.Contains("L_Head [Label] " + head, screen);
            // The footer reads as total rows, then selected rows, and the list opens with nothing
            // selected.
            Assert.Contains("L_Bot2 [Label] 2 중 0건 선택", screen);
            var items = Items("CV_OrderList");
            Assert.Equal(2, items.Count);
            // Every row carries the store in Str7 and the tile's heading in Str0.
            Assert.All(items, m => { Assert.Equal(store, m.Str7); Assert.Equal(head, m.Str0); });
            // The timestamp is read from the row itself, to the minute, so the expected text
            // matches whatever wdate the seed left.
            var date = Scalar("SELECT DATE_FORMAT(wdate, '%Y-%m-%d %H:%i') FROM b_counter WHERE warehouse = @w AND gb = @g AND prodcode = 'MORI-TW01'",
                new MySqlParameter("@w", store), new MySqlParameter("@g", gb));
            // Row 0 is the newer entry, so the list is newest first. The trailing " | " is its
            // empty memo label.
            Assert.Equal($"{date} | {2 + gb} | 수건 | Mori Face Towel 40x80 | MORI-TW01 | MORITW01 | 8801234560504 | kim | ", RowSeen("CV_OrderList", 0));
            // EndsWith skips the older row's timestamp and checks only the quantity and the fields
            // after it.
            Assert.EndsWith($" | {5 * gb} | 머그컵 | Sole Mug White 350ml | SOLE-MG01 | SOLEMG01 | 8801234560108 | park | 진열대 앞", RowSeen("CV_OrderList", 1));
        }

        [Fact]
        public void EntriesOfAnotherModeOrStoreDontShow()
        {
            // The seeded entry lies in the user's own store but carries gb 1. The counter tile
            // lists gb 3, and the sample has no entries for this store, so the list must stay
            // empty.
            string screen = Open("park", "F_Counter", db =>
                Execute("INSERT INTO b_counter (gb, warehouse, prodcode, quantity, worker) VALUES (1, '본사_main', 'SOLE-PL01', 4, 'park')"));
            Assert.Contains("L_Wh [Label] 본사_main", screen);
            Assert.Contains("CV_OrderList [CollectionView] 0 rows (데이터 없음)", screen);
            Assert.Contains("L_Bot2 [Label] 0 중 0건 선택", screen);
        }

        [Fact]
        public void SelectAllAndDeleteChosenEntries()
        {
            Open("kim", "F_Counter");
            // Deleting with no row picked is refused with a toast and removes nothing.
            Assert.Contains("TOAST 선택된 데이터가 없습니다.", Do("tap B_Bot3"));
            // Pick toggles a row's selection, and the footer counts it at once.
            Assert.Contains("L_Bot2 [Label] 2 중 1건 선택", Do("pick CV_OrderList 0"));
            // B_Bot1 toggles between selecting every row and clearing every row, and its caption
            // switches with it. After two taps nothing is selected.
            string screen = Do("tap B_Bot1");
            Assert.Contains("B_Bot1 [Button] 전체 해제", screen);
            Assert.Contains("L_Bot2 [Label] 2 중 2건 선택", screen);
            screen = Do("tap B_Bot1");
            Assert.Contains("B_Bot1 [Button] 전체 선택", screen);
            Assert.Contains("L_Bot2 [Label] 2 중 0건 선택", screen);

            // Str13 holds the row's idx key. It is read before the delete so the database check
            // can look for that exact row afterwards.
            string idx = Items("CV_OrderList")[1].Str13;
            Do("pick CV_OrderList 1");
            screen = Do("tap B_Bot3");
            Assert.Contains("CV_OrderList [CollectionView] 1 rows", screen);
            Assert.Contains("L_Bot2 [Label] 1 중 0건 선택", screen);
            // The chosen row is gone. Its store's gb 3 count falls from 2 to 1, and the gb 1 rows
            // of the same store stay at 2.
            Assert.Equal(0, Count("idx = @i", new MySqlParameter("@i", idx)));
            Assert.Equal(1, Count("warehouse = '강남점' AND gb = 3"));
            Assert.Equal(2, Count("warehouse = '강남점' AND gb = 1"));
        }

        [Fact]
        public void HeadersSortAndSecondTapReverses()
        {
            // With the two seeded counts, the store's gb 3 quantities become 5, 15, 9 and 100.
            Open("kim", "F_Counter", db => Execute(
                "INSERT INTO b_counter (gb, warehouse, prodcode, quantity, worker) VALUES (3, '강남점', 'SOLE-PL01', 9, 'lee'), (3, '강남점', 'SOLE-PL02', 100, 'hong')"));
            // The first tap on a header sorts descending and adds ▼ to the caption, which is why
            // the second tap targets "수량▼". The sort is numeric: a text sort would put "9" and "5"
            // ahead of "15" and "100".
            Do("tap 수량");
            Assert.Equal(new[] { "100", "15", "9", "5" }, Items("CV_OrderList").Select(m => m.Str2));
            Do("tap 수량▼");
            Assert.Equal(new[] { "5", "9", "15", "100" }, Items("CV_OrderList").Select(m => m.Str2));
            string screen = Do("tap 작업자");
            Assert.Contains("[Button] 작업자▼", screen);
            // Removing \r makes the check hold for either line ending. The \n proves the quantity
            // caption lost its ▼ once another header was chosen.
            Assert.Contains("[Button] 수량\n", screen.Replace("\r", ""));
            // A first tap on the worker header orders the rows in reverse alphabetical order of
            // worker.
            Assert.Equal(new[] { "park", "lee", "kim", "hong" }, Items("CV_OrderList").Select(m => m.Str8));
        }

        [Fact]
        public void ScanOpensTheProductOrRefusesAnUnknownBarcode()
        {
            Open("kim", "F_Counter");
            Do("tap F_ScanS");
            string screen = Do("scan 1111");
            Assert.Contains("== SelmeZa.PPList_Counter", screen);
            // An unknown barcode closes the scanner and returns to the list with a toast instead
            // of opening the entry screen.
            Assert.Contains("TOAST 1111 -> 알수 없는 바코드 입니다.", screen);

            // Each scan needs F_ScanS tapped again, because the previous scan closed the camera.
            Do("tap F_ScanS");
            screen = Do("scan " + Plate);
            Assert.Contains("== SelmeZa.Act_Product", screen);
            Assert.Contains("L_Title1 [Label] 수량입력(카운트 APP)", screen);
            Assert.Contains("L_Prodname [Label] Sole Plate 27cm", screen);
            Assert.Contains("L_Prodcode [Label] SOLE-PL01", screen);
            // The expected stock figures are read from v_stock and c_stock while the test runs, so
            // the test follows whatever the seed holds.
            Assert.Contains("L_AllQ [Label] " + Scalar("SELECT all_q FROM v_stock WHERE prodcode = 'SOLE-PL01'"), screen);
            Assert.Contains("L_MainQ [Label] " + Scalar("SELECT main_q FROM v_stock WHERE prodcode = 'SOLE-PL01'"), screen);
            Assert.Contains("L_MYQ [Label] " + Scalar("SELECT quantity FROM c_stock WHERE prodcode = 'SOLE-PL01' AND warehouse = '강남점'"), screen);
            // The image name is the product code without its hyphen plus .jpg, so SOLE-PL01 maps
            // to SOLEPL01.jpg.
            Assert.Contains("I_Img [Image] (tap) uri:" + Common_Datas.ShapeURL + "SOLEPL01.jpg", screen);
        }

        [Fact]
        public void BoxesTimesPerBoxPlusSinglesIsSavedAsANewEntry()
        {
            // This user's own store and the F_Forward tile give gb 2 entries in 가나상점_본점, as the
            // database check below confirms.
            Open("jung", "F_Forward");
            Do("tap F_ScanS");
            Do("scan " + Plate);
            Do("type E_Box 2");
            Do("type E_BoxBulk 12");
            // The total is boxes × per box + singles, recomputed as each field is typed: 2 × 12 +
            // 3 = 27.
            Assert.Contains("L_Q [Label] 27", Do("type E_Bulk 3"));
            Do("type E_Memo 창고 안쪽");
            string screen = Do("tap B_OKThan");
            Assert.Contains("== SelmeZa.PPList_Counter", screen);
            Assert.Contains("TOAST 27 입력", screen);
            // The two seeded rows plus the new one make 3 rows, with the new entry first.
            Assert.Contains("CV_OrderList [CollectionView] 3 rows", screen);
            Assert.EndsWith(" | 27 | 접시 | Sole Plate 27cm | SOLE-PL01 | SOLEPL01 | " + Plate + " | jung | 창고 안쪽", RowSeen("CV_OrderList", 0));
            Assert.Equal(1, Count("gb = 2 AND warehouse = '가나상점_본점' AND prodcode = 'SOLE-PL01' AND quantity = 27 AND worker = 'jung' AND memo = '창고 안쪽'"));
            // The save wrote no entry for SOLE-PL01 in any other mode.
            Assert.Equal(0, Count("gb <> 2 AND prodcode = 'SOLE-PL01'"));
        }

        /// <summary>
        /// Each case leaves a field empty or non-numeric. A box count without a per-box count, a
        /// per-box count without a box count, all fields empty and a singles value of "3개" each
        /// raise their own message.
        /// </summary>
        [Theory]
        [InlineData("", "", "", "수량을 입력해주세요.")]
        [InlineData("2", "", "", "박스 입수량을 입력해주세요.")]
        [InlineData("", "12", "", "박스 수량을 입력해주세요.")]
        [InlineData("", "", "3개", "올바른 숫자를 입력해주세요.")]
        public void QuantityMistakesAreRefused(string box, string perBox, string singles, string toast)
        {
            Open("kim", "F_Counter");
            Do("tap F_ScanS");
            Do("scan " + Plate);
            // Toasts are gathered after every typed field and again after the tap, so the test
            // passes whether the message appears while typing or on save.
            var toasts = new List<string>();
            // Empty values are not typed, so those fields keep their placeholders.
            foreach (var (name, text) in new[] { ("E_Box", box), ("E_BoxBulk", perBox), ("E_Bulk", singles) })
                if (text != "")
                {
                    Do($"type {name} {text}");
                    toasts.AddRange(Phone.Toasts);
                }
            string screen = Do("tap B_OKThan");
            toasts.AddRange(Phone.Toasts);
            Assert.Contains(toast, toasts);
            Assert.Contains("== SelmeZa.Act_Product", screen);
            // The screen stays open and the singles field shows its placeholder. In the "3개" case
            // this means the rejected text was cleared.
            Assert.Contains("E_Bulk [Entry] [단품 수량]", screen);
            Assert.Equal(0, Count("prodcode = 'SOLE-PL01'"));
        }

        [Fact]
        public void SaveAndScanStoresAndReopensTheCamera()
        {
            Open("kim", "F_Counter");
            Do("tap F_ScanS");
            Do("scan " + Plate);
            Do("type E_Bulk 4");
            // This button saves and then opens the scanner again instead of returning to the list.
            string screen = Do("tap 저장 후 스캔");
            Assert.Contains("== SelmeZa.CommonPage.ScanPage", screen);
            Assert.Contains("TOAST 4 입력", screen);
            Assert.Equal(1, Count("gb = 3 AND warehouse = '강남점' AND prodcode = 'SOLE-PL01' AND quantity = 4"));
            // The next scan goes straight to the entry screen for the new product.
            Assert.Contains("L_Prodcode [Label] SOLE-PL02", Do("scan " + Bowl));
        }

        [Fact]
        public void EditIconUpdatesTheEntry()
        {
            Open("kim", "F_Counter");
            // Row 0 is MORI-TW01, whose gb 3 quantity is 2 + 3 = 5, the value the entry screen is
            // expected to load.
            string idx = Items("CV_OrderList")[0].Str13;
            // Tapping a row, unlike picking it, opens that entry for editing.
            string screen = Do("tap CV_OrderList 0");
            Assert.Contains("== SelmeZa.Act_Product", screen);
            Assert.Contains("L_Prodcode [Label] MORI-TW01", screen);
            Assert.Contains("E_Bulk [Entry] 5", screen);
            Do("type E_Bulk 7");
            screen = Do("tap B_OKThan");
            Assert.Contains("TOAST 7 입력", screen);
            // The update rewrites the same idx, and the store's gb 3 count stays at 2, so no new
            // entry is added.
            Assert.Equal(7, System.Convert.ToInt32(Scalar("SELECT quantity FROM b_counter WHERE idx = @i", new MySqlParameter("@i", idx))));
            Assert.Equal(2, Count("warehouse = '강남점' AND gb = 3"));
            Assert.Equal("7", Items("CV_OrderList")[0].Str2);
        }

        [Fact]
        public void EditingOnlyTheMemoKeepsTheQuantity()
        {
            Open("kim", "F_Counter");
            // Row 1 is SOLE-MG01 with 5 × 3 = 15. Saving with only the memo typed must keep the
            // preloaded quantity.
            string idx = Items("CV_OrderList")[1].Str13;
            Do("tap CV_OrderList 1");
            Do("type E_Memo 창고");
            Do("tap B_OKThan");
            Assert.Equal(1, Count("idx = @i AND quantity = 15 AND memo = '창고'", new MySqlParameter("@i", idx)));
        }

        [Fact]
        public void SearchAddsChosenProductsWithQuantityZero()
        {
            Open("kim", "F_Counter");
            string screen = Do("tap F_TextS");
            Assert.Contains("L_Head [Label] 카운트 APP 상품 검색 추가", screen);
            // Adding with nothing picked is refused, as on the counter list.
            Assert.Contains("TOAST 선택된 데이터가 없습니다.", Do("tap B_Bot3"));

            Do("tap L_Brand");
            Assert.Contains("L_Brand [Label] (tap) SOLE", Do("pick LV_BMList 2"));
            Do("tap L_Maincategory");
            Assert.Contains("L_Maincategory [Label] (tap) 머그컵", Do("pick LV_BMList " + Row("머그컵")));
            Do("type E_Search 블루");
            // Brand, category and search text together narrow the results to a single product.
            screen = Do("enter E_Search");
            Assert.Contains("CV_ProductList [CollectionView] 1 rows", screen);
            // Typing with no text clears the search, so B_Check lists every product of the chosen
            // brand and category.
            Do("type E_Search");
            screen = Do("tap B_Check");
            Assert.Contains("L_Bot2 [Label] 2 중 0건 선택", screen);
            Assert.Equal("머그컵 | Sole Mug Blue 350ml | 8801234560207 | 6 | 80 | 솔레 머그 블루 350ml", RowSeen("CV_ProductList", 0));

            Do("pick CV_ProductList 0");
            Do("pick CV_ProductList 1");
            // Adding returns to the counter list. The two picked products join the two existing
            // rows with quantity 0 and the user as worker.
            screen = Do("tap B_Bot3");
            Assert.Contains("== SelmeZa.PPList_Counter", screen);
            Assert.Contains("CV_OrderList [CollectionView] 4 rows", screen);
            Assert.Equal(2, Count("gb = 3 AND warehouse = '강남점' AND prodcode IN ('SOLE-MG01', 'SOLE-MG02') AND quantity = 0 AND worker = 'kim'"));
        }
    }
}
