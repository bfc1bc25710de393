/*
 * Drives the sales screens through the phone harness and checks every figure they show against SQL
 * run on e_salesstatus over the same date window. Each test logs in, taps the sales tile and opens
 * one of the searches: by day, by product, by brand or by store group. It then sets dates and a
 * store and reads labels and list rows back. Figures are compared as text formatted by N, or as
 * decimals parsed by Num when rows are summed or sorted. Drill-down tests pick rows, check the
 * next page's name and stack depth, and step back through the levels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MySqlConnector;
using SelmeZa.ModelCS;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    /// <summary>판매현황: the four searches of Search_SaleCondition and their drill-downs.</summary>
    public class SalesTests : PhoneTest
    {
        /// <summary>
        /// Evaluated once when the class is first used, so every test in a run shares one window.
        /// Both strings are in the yyyy-MM-dd form that the date picker commands and the SQL
        /// parameters take.
        /// </summary>
        static readonly string Today = Day(0);
        static readonly string NineDaysAgo = Day(9);

        /// <summary>
        /// Counts back from the local date: Day(0) is today and Day(9) is nine days earlier. With
        /// BETWEEN that gives a ten-day inclusive window.
        /// </summary>
        static string Day(int daysAgo) => DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd");

        /// <summary>
        /// Formats a database number the way the screen labels do, with comma thousands and no
        /// decimals: 1540000 becomes 1,540,000. The invariant culture keeps the separator a comma
        /// whatever the machine's locale.
        /// </summary>
        static string N(object value) => Convert.ToDecimal(value).ToString("#,0", CultureInfo.InvariantCulture);

        /// <summary>
        /// Inverse of N for list cells. It strips the commas, so 1,540,000 parses back to 1540000
        /// and tests can sum and sort the shown figures.
        /// </summary>
        static decimal Num(string text) => decimal.Parse(text.Replace(",", ""), CultureInfo.InvariantCulture);

        /// <summary>Logs in (hong: 일반, 본사_main) and opens the sales tile.</summary>
        string OpenSales(Action<string> prepare = null, string id = "hong")
        {
            // prepare runs against the database before the app starts, so rows it seeds are
            // visible from the first screen.
            Login(id, prepare: prepare);
            return Go("tap F_Sales");
        }


        /// <summary>
        /// A list with no ItemsSource yields an empty list instead of null, so count assertions
        /// read 0 rather than throwing.
        /// </summary>
        List<T> Rows<T>(string list) => ((IEnumerable)Phone.Find<ListView>(list).ItemsSource)?.Cast<T>().ToList() ?? new List<T>();

        string Text(string label) => Phone.Find<Label>(label).Text;

        void PickStore(string store)
        {
            // Pickers are driven by index, so the store name is first looked up among the shown
            // items. A missing store fails here with a readable message instead of picking index
            // -1.
            int index = Phone.Find<Picker>("P_SelectWH").Items.IndexOf(store);
            Assert.True(index >= 0, store + " is not in the store picker");
            Go("pick P_SelectWH " + index);
        }

        /// <summary>
        /// Totals over the same window the tests enter. where is appended as raw SQL and must begin
        /// with AND, or be empty for every store. The tests filter 본사_main by warehouse and the
        /// other stores by sname.
        /// </summary>
        static object Sales(string what, string where) =>
            Scalar($"SELECT {what} FROM e_salesstatus WHERE edate BETWEEN @s AND @e {where}",
                   new MySqlParameter("@s", NineDaysAgo), new MySqlParameter("@e", Today));

        /// <summary>
        /// hong sees every store and the store-group tile. kim is limited to one store and has no
        /// group search.
        /// </summary>
        [Theory]
        [InlineData("hong", true, "본사_main,가나상점_본점,강남점,홍대점")]
        [InlineData("kim", false, "강남점")]
        public void SalesTileShowsFourSearchesGroupSearchHiddenForManager(string id, bool groups, string stores)
        {
            string screen = OpenSales(id: id);
            Assert.Contains("== SelmeZa.Search_SaleCondition (stack 3) ==", screen);
            Assert.Contains("일별 검색", screen);
            Assert.Contains("제품별 검색", screen);
            Assert.Contains("브랜드별 검색", screen);
            // The group tile appears in the dump only when the user may search by store group.
            Assert.Equal(groups, screen.Contains("F_SaleCategory [Frame]"));

            // Only 일반 users may choose another store than the current one.
            Go("tap F_SaleDays");
            Assert.Equal(stores, string.Join(",", Phone.Find<Picker>("P_SelectWH").Items));
        }

        [Fact]
        public void DaySearchListsDaysNewestFirstWithTotalsAndSortsByNumber()
        {
            OpenSales();
            Go("tap F_SaleDays");
            // The server date label spans the whole table, not the search window: it reads the
            // earliest edate, then ~, then the latest edate.
            Assert.Equal(Scalar("SELECT DATE_FORMAT(MIN(edate), '%Y-%m-%d') FROM e_salesstatus") + " ~ " +
                         Scalar("SELECT DATE_FORMAT(MAX(edate), '%Y-%m-%d') FROM e_salesstatus"), Text("L_ServerSalesDate"));
            PickStore("강남점");
            Go("date DP_Sdate " + NineDaysAgo);
            Go("tap B_SearchDays");

            var days = Rows<Model_Sale>("LV_SearchDays");
            // One row per distinct sale date of the store within the window.
            Assert.Equal(Convert.ToInt32(Sales("COUNT(DISTINCT edate)", "AND sname = '강남점'")), days.Count);
            Assert.Equal(days.Select(d => d.Str1).OrderByDescending(d => d), days.Select(d => d.Str1));
            string[] week = { "일", "월", "화", "수", "목", "금", "토" };
            // Str2 must be the Korean weekday of Str1. DayOfWeek counts from Sunday as 0, which
            // matches the array order starting at 일.
            Assert.All(days, d => Assert.Equal(week[(int)DateTime.Parse(d.Str1).DayOfWeek], d.Str2));
            // L_Cnt counts sale lines (prodcode entries), not days.
            Assert.Equal(N(Sales("COUNT(prodcode)", "AND sname = '강남점'")), Text("L_Cnt"));
            Assert.Equal(N(Sales("SUM(quantity)", "AND sname = '강남점'")), Text("L_Q"));
            Assert.Equal(N(Sales("SUM(esum)", "AND sname = '강남점'")), Text("L_Sum"));

            // Tapping a column header re-sorts the rows. Quantity and amount sort descending.
            Go("tap 판매수량");
            var byQuantity = Rows<Model_Sale>("LV_SearchDays").Select(d => Num(d.Str3)).ToList();
            Assert.Equal(days.Count, byQuantity.Count);
            Assert.Equal(byQuantity.OrderByDescending(q => q), byQuantity);
            Go("tap 판매금액");
            var byAmount = Rows<Model_Sale>("LV_SearchDays").Select(d => Num(d.Str4)).ToList();
            Assert.Equal(byAmount.OrderByDescending(q => q), byAmount);
            Go("tap 날짜");
            // After the other sorts, tapping 날짜 lists the days oldest first, the reverse of the
            // initial newest-first order.
            Assert.Equal(days.Select(d => d.Str1).Reverse(), Rows<Model_Sale>("LV_SearchDays").Select(d => d.Str1));

            // A sort after choosing another store lists that store's days.
            PickStore("본사_main");
            Go("tap 판매수량");
            // The re-sorted rows must add up to 본사_main's total. That proves the sort reran the
            // search for the newly picked store instead of reordering the old rows.
            Assert.Equal(Convert.ToDecimal(Sales("SUM(quantity)", "AND warehouse = '본사_main'")), Rows<Model_Sale>("LV_SearchDays").Sum(d => Num(d.Str3)));
        }

        /// <summary>
        /// 전체 applies no store filter, 본사_main filters by warehouse, and 강남점 filters by sname.
        /// </summary>
        [Theory]
        [InlineData("전체", "")]
        [InlineData("본사_main", "AND warehouse = '본사_main'")]
        [InlineData("강남점", "AND sname = '강남점'")]
        public void DaySearchStoreFilter(string store, string where)
        {
            // The sample's store list has no 전체 (every store): the company's offers it.
            OpenSales(db => Execute("INSERT INTO c_store (sname, gb, sort) VALUES ('전체', 'YES', 9)"));
            Go("tap F_SaleDays");
            PickStore(store);
            Go("date DP_Sdate " + NineDaysAgo);
            Go("tap B_SearchDays");
            Assert.Equal(N(Sales("SUM(quantity)", where)), Text("L_Q"));
            Assert.Equal(N(Sales("SUM(esum)", where)), Text("L_Sum"));
            // The quantity label must equal the sum of the listed days, so no day is missing from
            // the list.
            Assert.Equal(N(Rows<Model_Sale>("LV_SearchDays").Sum(d => Num(d.Str3))), Text("L_Q"));
        }

        [Theory]
        [InlineData("F_SaleDays", "B_SearchDays", "LV_SearchDays")]
        [InlineData("F_SaleProdcode", "B_SearchProduct", "LV_SearchProdcode")]
        [InlineData("F_SaleBrand", "B_SearchBrandMainCategory", "LV_SalesData")]
        [InlineData("F_SaleCategory", "B_SearchCategory", "LV_SearchCategory")]
        public void StartAfterEndListsNothing(string tile, string search, string list)
        {
            OpenSales();
            Go("tap " + tile);
            // Only the end date moves, three days back, while the start stays as the screen opened
            // it. The range is therefore reversed, and every search must show zero rows and the
            // no-data toast.
            Go("date DP_Edate " + Day(3));
            string screen = Go("tap " + search);
            Assert.Contains(list + " [ListView] 0 rows", screen);
            Assert.Contains("TOAST 해당 조건의 데이터가 없습니다.", screen);
        }

        [Fact]
        public void DayRowOpensProductSalesOfThatDay()
        {
            OpenSales();
            Go("tap F_SaleDays");
            Go("date DP_Sdate " + NineDaysAgo);
            Go("tap B_SearchDays");
            // The second row is used so that the drill-down is checked on a day other than the
            // newest.
            var day = Rows<Model_Sale>("LV_SearchDays")[1];

            // Picking a day opens the product search narrowed to that single day, one level deeper
            // on the stack.
            string screen = Go("pick LV_SearchDays 1");
            Assert.Contains("== SelmeZa.Search_SaleProduct (stack 5) ==", screen);
            Assert.Contains("DP_Sdate [DatePicker] " + day.Str1, screen);
            Assert.Contains("DP_Edate [DatePicker] " + day.Str1, screen);
            // The store carries over from the day search, which started on the login's store.
            Assert.Equal("본사_main", Phone.Find<Picker>("P_SelectWH").SelectedItem);
            Assert.Equal(day.Str3, Text("L_Q"));
            Assert.Equal(day.Str4, Text("L_Sum"));
        }

        [Fact]
        public void ProductSearchMatchesKoreanNameWithoutSpaces()
        {
            OpenSales();
            Go("tap F_SaleProdcode");
            Go("date DP_Sdate " + NineDaysAgo);
            Go("type E_SearchStr 접시27");
            Go("enter E_SearchStr");
            // Exactly one product must match, and its quantity is 본사_main's total for it within
            // the window.
            var row = Assert.Single(Rows<Model_SaleProdcode>("LV_SearchProdcode"));
            Assert.Equal("SOLE-PL01", row.Prodcode);
            Assert.Equal(N(Sales("SUM(quantity)", "AND prodcode = 'SOLE-PL01' AND warehouse = '본사_main'")), row.Q);
            Assert.Equal("1", Text("L_Cnt"));
        }

        [Fact]
        public void ProductSearchListsTop50ByAmountWithTotalsOverAll()
        {
            // Seeds 55 products, TOP-01 to TOP-55, each sold once today for seq × 1000. Their
            // amounts are therefore distinct and rank in seq order.
            OpenSales(db =>
            {
                Execute("INSERT INTO c_product (prodcode, prodname, brand, maincategory) " +
                        "SELECT CONCAT('TOP-', LPAD(seq, 2, '0')), CONCAT('Top ', seq), 'TOPB', '기타' FROM seq_1_to_55");
                Execute("INSERT INTO e_salesstatus (edate, prodcode, quantity, esum, warehouse, sname, category, brand, maincategory) " +
                        "SELECT CURDATE(), CONCAT('TOP-', LPAD(seq, 2, '0')), 1, seq * 1000, '본사_main', '온라인몰', '온라인', 'TOPB', '기타' FROM seq_1_to_55");
            });
            Go("tap F_SaleProdcode");
            Go("type E_SearchStr TOP-");
            Go("tap B_SearchProduct");
            var rows = Rows<Model_SaleProdcode>("LV_SearchProdcode");
            // The list is capped at 50 rows ordered by amount. It runs from TOP-55 (55,000) down
            // to TOP-06, leaving out TOP-01 to TOP-05.
            Assert.Equal(50, rows.Count);
            Assert.Equal("TOP-55", rows[0].Prodcode);
            Assert.Equal("TOP-06", rows[49].Prodcode);
            // The totals still cover all 55 sales: count 55, quantity 55 × 1, and amount 1000 ×
            // (1+…+55) = 1000 × 1540 = 1,540,000.
            Assert.Equal("55", Text("L_Cnt"));
            Assert.Equal("55", Text("L_Q"));
            Assert.Equal("1,540,000", Text("L_Sum"));
        }

        [Fact]
        public void ScannedProductRowOpensDetailForThatStore()
        {
            OpenSales();
            Go("tap F_SaleProdcode");
            Go("date DP_Sdate " + NineDaysAgo);
            PickStore("강남점");
            Go("tap B_Scan");
            // The scanned code is written into the search entry and searched within the picked
            // store and window.
            string screen = Go("scan 8801234560504");
            Assert.Contains("E_SearchStr [Entry] 8801234560504", screen);
            Assert.Equal("MORI-TW01", Assert.Single(Rows<Model_SaleProdcode>("LV_SearchProdcode")).Prodcode);

            // The detail page opens for the store picked in the search and shows that store's
            // stock from c_stock.
            screen = Go("pick LV_SearchProdcode 0");
            Assert.Contains("== SelmeZa.Selected_Product (stack 5) ==", screen);
            Assert.Equal("MORI-TW01", Text("L_Prodcode"));
            Assert.Equal("강남점", Text("L_MyWH"));
            Assert.Equal(Scalar("SELECT quantity FROM c_stock WHERE warehouse = '강남점' AND prodcode = 'MORI-TW01'").ToString(), Text("L_MyQ"));
        }

        [Fact]
        public void BrandRowShowsItsCategoriesCategoryRowOpensProductsBackReturnsToBrands()
        {
            OpenSales();
            Go("tap F_SaleBrand");
            Go("date DP_Sdate " + NineDaysAgo);
            Go("tap B_SearchBrandMainCategory");
            var brands = Rows<Model_Sale>("LV_SalesData");
            Assert.Equal(new[] { "MORI", "SOLE", "TERRA" }, brands.Select(b => b.Str1).OrderBy(b => b));
            // Brands are ordered by amount, descending.
            Assert.Equal(brands.Select(b => Num(b.Str3)).OrderByDescending(a => a), brands.Select(b => Num(b.Str3)));

            // Picking a brand stays on the same page and swaps the list to that brand's main
            // categories, which B_Gb reflects.
            Go("pick LV_SalesData " + brands.FindIndex(b => b.Str1 == "SOLE"));
            Assert.Equal("대분류", Phone.Find<Button>("B_Gb").Text);
            var category = Assert.Single(Rows<Model_Sale>("LV_SalesData"));
            Assert.Equal("접시", category.Str1);
            Assert.Equal(N(Sales("SUM(quantity)", "AND warehouse = '본사_main' AND brand = 'SOLE'")), category.Str2);

            // A category row opens the product search for that brand and category, carrying the
            // same quantity total.
            string screen = Go("pick LV_SalesData 0");
            Assert.Contains("== SelmeZa.Search_SaleProduct (stack 5) ==", screen);
            var products = Rows<Model_SaleProdcode>("LV_SearchProdcode");
            Assert.Equal(new[] { "SOLE-PL01", "SOLE-PL02" }, products.Select(p => p.Prodcode).OrderBy(p => p));
            Assert.Equal(category.Str2, Text("L_Q"));

            // The first back returns to the category level of the brand page. The second back
            // returns to the brand level instead of leaving the page.
            screen = Go("back");
            Assert.Contains("B_Gb [Button] 대분류", screen);
            screen = Go("back");
            Assert.Contains("== SelmeZa.Search_SaleBrandMainCategory (stack 4) ==", screen);
            Assert.Contains("B_Gb [Button] 브랜드", screen);
            Assert.Equal(3, Rows<Model_Sale>("LV_SalesData").Count);

            // A sort after choosing another store lists that store's brands.
            PickStore("강남점");
            Go("tap 판매금액");
            Assert.Equal(Convert.ToDecimal(Sales("SUM(esum)", "AND sname = '강남점'")), Rows<Model_Sale>("LV_SalesData").Sum(b => Num(b.Str3)));
        }

        /// <summary>
        /// Both the hardware back and the on-screen back image must step up from the store level to
        /// the group level.
        /// </summary>
        [Theory]
        [InlineData("back")]
        [InlineData("tap I_BackImg")]
        public void GroupRowListsItsStoresStoreRowOpensItsProductsBackReturnsToGroups(string back)
        {
            OpenSales();
            Go("tap F_SaleCategory");
            Go("date DP_Sdate " + NineDaysAgo);
            Go("tap B_SearchCategory");
            var groups = Rows<Model_Sale>("LV_SearchCategory");
            Assert.Equal(new[] { "도매", "온라인", "직영점" }, groups.Select(g => g.Str1).OrderBy(g => g));

            // Picking a group swaps the list to that group's stores, and B_Gb then reads 거래처.
            Go("pick LV_SearchCategory " + groups.FindIndex(g => g.Str1 == "직영점"));
            Assert.Equal("거래처", Phone.Find<Button>("B_Gb").Text);
            var stores = Rows<Model_Sale>("LV_SearchCategory");
            Assert.Equal(new[] { "가나상점_본점", "강남점", "홍대점" }, stores.Select(s => s.Str1).OrderBy(s => s));

            string screen = Go("pick LV_SearchCategory " + stores.FindIndex(s => s.Str1 == "강남점"));
            Assert.Contains("== SelmeZa.Search_SaleProduct (stack 5) ==", screen);
            Assert.Equal("강남점", Phone.Find<Picker>("P_SelectWH").SelectedItem);
            // Every product row and the amount total are limited to the picked store.
            Assert.All(Rows<Model_SaleProdcode>("LV_SearchProdcode"), p => Assert.Equal("강남점", p.Sname));
            Assert.Equal(N(Sales("SUM(esum)", "AND sname = '강남점'")), Text("L_Sum"));

            // From the product page, back lands on the store level with its three stores still
            // listed.
            Go("back");
            Assert.Equal(3, Rows<Model_Sale>("LV_SearchCategory").Count);
            screen = Go(back);
            Assert.Contains("== SelmeZa.Search_SaleCategory (stack 4) ==", screen);
            Assert.Contains("B_Gb [Button] 거래처그룹", screen);
            Assert.Equal(3, Rows<Model_Sale>("LV_SearchCategory").Count);
        }

        /// <summary>
        /// Each search has a frame that asks to return to the menu. The product search uses F_Main,
        /// the others the server date label.
        /// </summary>
        [Theory]
        [InlineData("F_SaleDays", "L_ServerSalesDate")]
        [InlineData("F_SaleProdcode", "F_Main")]
        [InlineData("F_SaleBrand", "L_ServerSalesDate")]
        [InlineData("F_SaleCategory", "L_ServerSalesDate")]
        public void PeriodFrameReturnsToStoreMenu(string tile, string frame)
        {
            OpenSales();
            Go("tap " + tile);
            string screen = Go("tap " + frame);
            Assert.Contains("ALERT SelmeZa | Main 화면으로 이동 합니다 | [예] [아니요]", screen);
            screen = Go("answer 예");
            // Answering 예 pops back to the store menu at stack depth 2.
            Assert.Contains("== SelmeZa.Selected_WareHouse (stack 2) ==", screen);
        }
    }
}
