/*
 * Exercises stock-taking end to end against the test database. Each test seeds sessions
 * (b_maincategorylist), counts (b_warehouse_q) and comparison rows (b_fix_q) through small insert
 * helpers, then logs in and drives the screens by commands. It checks both the screen dump and the
 * tables. A session shows 미완료 while counting, 재고확정중 once comparison rows exist, and 완료 once
 * finished. Run gathers toasts from every command into a per-test list, and Asks reads the single
 * open dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MySqlConnector;
using Xamarin.Forms;
using Xunit;

namespace SelmeZa.Tests
{
    /// <summary>
    /// Stock-taking (재고조사): today's list, adding targets, counting, the computer comparison,
    /// confirming, finishing and the history. kim is the 매니저 of 강남점; hong works at 본사_main.
    /// </summary>
    public class StockTakingTests : PhoneTest
    {
        // ---- helpers ----

        /// <summary>Starts the app on the test database after <paramref name="setup"/> wrote its rows, and logs in.</summary>
        string LoginWith(string id, Action setup = null)
        {
            // setup is wrapped as the prepare callback and ignores its database argument, since
            // the helpers write through Execute.
            return Login(id, prepare: db => setup?.Invoke());
        }


        /// <summary>
        /// xUnit builds a new instance for every test, so this list starts empty per test and
        /// collects toasts across all Run calls.
        /// </summary>
        List<string> toasts = new List<string>();

        /// <summary>Runs the commands, collecting every toast shown on the way.</summary>
        string Run(params string[] commands)
        {
            // Stays null when no command is given.
            string screen = null;
            foreach (var command in commands)
            {
                screen = Go(command);
                // Read after each command, so a toast raised anywhere in the chain can still be
                // asserted afterwards.
                toasts.AddRange(Phone.Toasts);
            }
            return screen;
        }

        /// <summary>The one open alert says <paramref name="text"/>.</summary>
        void Asks(string text) => Assert.Contains(" | " + text.Replace("\r\n", "\n") + " | ", Assert.Single(Phone.Dialogs).Replace("\r\n", "\n"));

        static MySqlParameter P(string name, object value) => new MySqlParameter(name, value);

        /// <summary>
        /// Adds one counting session for a brand and main category, dated daysAgo days back; end_gb
        /// 0 is open and 1 is finished. The worker is always kim.
        /// </summary>
        static void Session(string brand, string maincategory, int end_gb = 0, int daysAgo = 0, string warehouse = "강남점")
        {
            Execute("INSERT INTO b_maincategorylist (wdate, warehouse, brand, maincategory, worker, end_gb) VALUES (NOW() - INTERVAL @d DAY, @wh, @b, @m, 'kim', @e)",
                P("@d", daysAgo), P("@wh", warehouse), P("@b", brand), P("@m", maincategory), P("@e", end_gb));
        }

        /// <summary>
        /// Adds one open count line at 강南점 under the given brand, SOLE by default.
        /// </summary>
        static void Count(string prodcode, int quantity, string worker = "park", string brand = "SOLE")
        {
            Execute("INSERT INTO b_warehouse_q (warehouse, brand, prodcode, quantity, worker, end_gb) VALUES ('강남점', @b, @p, @q, @w, 0)",
                P("@b", brand), P("@p", prodcode), P("@q", quantity), P("@w", worker));
        }

        /// <summary>
        /// Adds one open comparison row for 강남점/SOLE: server_q is the system stock, wh_q the
        /// counted total and quantity the confirmed figure. In these tests worker X marks a row
        /// still awaiting confirmation, and Server marks one that matched.
        /// </summary>
        static void Fix(string prodcode, int server_q, int wh_q, int quantity, string worker, string reason = "")
        {
            Execute("INSERT INTO b_fix_q (warehouse, brand, prodcode, server_q, wh_q, reason, quantity, worker, end_gb) VALUES ('강남점', 'SOLE', @p, @s, @w, @r, @q, @k, 0)",
                P("@p", prodcode), P("@s", server_q), P("@w", wh_q), P("@r", reason), P("@q", quantity), P("@k", worker));
        }

        /// <summary>The text of row <paramref name="n"/> of the list on the screen.</summary>
        static string Row(string screen, int n) =>
            screen.Split('\n').Select(l => l.TrimEnd('\r')).FirstOrDefault(l => l.StartsWith("  " + n + ": ")) ?? "";

        /// <summary>
        /// Returns the index of the first list row containing text. The dump indents rows by two
        /// spaces and prefixes them with n and a colon. First throws when no row matches.
        /// </summary>
        static int RowOf(string screen, string text)
        {
            string line = screen.Split('\n').First(l => l.StartsWith("  ") && l.Contains(text));
            return int.Parse(line.Trim().Split(':')[0]);
        }

        /// <summary>
        /// Scalars come back as assorted numeric types. Converting them to long lets tests compare
        /// against 0L or 1L.
        /// </summary>
        static long Number(string sql, params MySqlParameter[] parameters) => Convert.ToInt64(Scalar(sql, parameters));

        /// <summary>Types into an entry that keeps the focus, as when a button is tapped next (no Unfocused).</summary>
        void TypeKeepingFocus(string entry, string text)
        {
            var input = Phone.Find<Entry>(entry);
            // IsFocused is read-only, so the renderer key is needed to set it. Setting it before
            // Text makes the text arrive while the entry counts as focused.
            input.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            input.Text = text;
        }

        // ---- one test per job ----

        [Fact]
        public void TodayListShowsSessionsWithStatusAndOpensHistory()
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                Session("MORI", "수건");
                // A comparison row for MORI puts that session into 재고확정중.
                Execute("INSERT INTO b_fix_q (warehouse, brand, prodcode, server_q, wh_q, quantity, worker) VALUES ('강남점', 'MORI', 'MORI-TW01', 12, 10, 10, 'X')");
                Session("TERRA", "캔들", end_gb: 1);
            });
            string screen = Go("tap F_Stock");
            Assert.Contains("== SelmeZa.Selected_StockList", screen);
            Assert.Contains("LV_StockList [ListView] 3 rows", screen);
            Assert.Contains(": 미완료 | SOLE | 머그컵 | kim", screen);
            Assert.Contains(": 재고확정중 | MORI | 수건 | kim", screen);
            Assert.Contains(": 완료 | TERRA | 캔들 | kim", screen);

            Assert.Contains("== SelmeZa.Search_LastStockList", Go("tap F_StockList"));
        }

        [Fact]
        public void AddTargetsPicksBrandThenCategories()
        {
            LoginWith("kim");
            Go("tap F_Stock");
            string screen = Go("tap F_Add");
            Assert.Contains("== SelmeZa.Search_StockBrandMainCategory", screen);
            // B_Allq offers the whole store. Each brand row shows two figures and the date of the
            // brand's last finished count.
            Assert.Contains("B_Allq [Button] 53 개 품목", screen);
            Assert.Contains("0: MORI | 15 | 2 | ", screen);
            Assert.Contains("1: SOLE | 27 | 4 | " + DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"), screen);
            // Nothing can be selected until a brand is picked.
            Assert.Contains("B_Select [Button] (disabled) 선택", screen);

            Go("type E_SearchBM SO");
            // B_Check applies the typed filter, and SO leaves only SOLE.
            screen = Go("tap B_Check");
            Assert.Contains("LV_SearchBM [CollectionView] 1 rows", screen);
            Go("pick LV_SearchBM 0");
            // B_Select on a brand turns the list into that brand's categories.
            screen = Go("tap B_Select");
            Assert.Contains("0: 머그컵 | 16 | 2 | ", screen);
            Assert.Contains("1: 접시 | 11 | 2 | ", screen);

            Go("pick LV_SearchBM 0");
            Go("tap B_Select");
            // Adding categories warns that today's work on the same category is deleted first,
            // which leaves exactly one open row.
            Asks("당일 중복된 대분류 작업은 삭제됩니다.");
            screen = Go("answer 확인");
            Assert.Contains("== SelmeZa.Selected_StockList", screen);
            Assert.Contains("미완료 | SOLE | 머그컵 | kim", screen);
            // Exactly one open row for today, with worker kim.
            Assert.Equal(1L, Number("SELECT COUNT(*) FROM b_maincategorylist WHERE warehouse = '강남점' AND brand = 'SOLE' AND maincategory = '머그컵' AND worker = 'kim' AND end_gb = 0 AND DATE(wdate) = CURDATE()"));
        }

        [Fact]
        public void SelectAllAddsEveryCategoryOfTheBrand()
        {
            LoginWith("kim");
            Go("tap F_Stock");
            // Row 1 is SOLE; B_AllSelect then takes every one of its categories.
            Run("tap F_Add", "pick LV_SearchBM 1", "tap B_Select", "tap B_AllSelect");
            Asks("전체 선택 시 당일 작업한 해당 브랜드의 대분류 내용은 전부 삭제됩니다.");
            string screen = Go("answer 확인");
            // The categories may be joined in either order, so the reverse order is normalised
            // before matching.
            Assert.Contains("미완료 | SOLE | 머그컵,접시 | kim", screen.Replace("접시,머그컵", "머그컵,접시"));
        }

        [Fact]
        public void WholeStoreCountReplacesTodaysWork()
        {
            // A SOLE session and a count exist today before the whole-store count is chosen.
            LoginWith("kim", () => { Session("SOLE", "머그컵"); Count("SOLE-MG01", 3); });
            Go("tap F_Stock");
            Run("tap F_Add", "tap B_Allq");
            Asks("전체 선택 시 당일 작업한 내용은 전부 삭제됩니다.");
            string screen = Go("answer 확인");
            Assert.Contains("LV_StockList [ListView] 1 rows", screen);
            // The whole-store session shows brand 전체 with no category, and the store's counts are
            // wiped.
            Assert.Contains("미완료 | 전체 |  | kim", screen);
            Assert.Equal(0L, Number("SELECT COUNT(*) FROM b_warehouse_q WHERE warehouse = '강남점'"));
        }

        [Fact]
        public void CountStoresBoxesTimesPerBoxPlusSingles()
        {
            LoginWith("kim", () => Session("SOLE", "머그컵"));
            Run("tap F_Stock", "pick LV_StockList 0");
            string screen = Go("tap B_pAdd");
            Assert.Contains("== SelmeZa.Insert_WHQ", screen);

            // A product of another category is not offered.
            Run("type E_Search PL01", "enter E_Search");
            Assert.Contains("선택한 대분류에 없는 품목입니다.", toasts);

            Go("type E_Search MG01");
            // A single match is selected at once.
            screen = Go("tap B_Check");
            Assert.Contains("0: 8801234560108 | Sole Mug White 350ml | SOLE-MG01 | SOLEMG01 | 머그컵 [selected]", screen);
            Run("type E_Box 2", "type E_BoxBulk 3", "type E_Bulk 1");
            // 2 boxes × 3 per box + 1 single = 7.
            Assert.Equal("7", Phone.Find<Label>("L_Checkq").Text);
            screen = Run("tap B_Add");
            Assert.Contains("완료했습니다.", toasts);
            // Storing a count clears the result list, ready for the next product.
            Assert.Contains("LV_SearchList [ListView] 0 rows", screen);

            // 완료후 스캔 stores the count and opens the camera; the scanned product is chosen.
            Run("type E_Search 8801234560207", "enter E_Search");
            // The focus stays on E_Bulk, as when B_Complete is tapped straight after typing, and
            // the 4 must still be stored.
            TypeKeepingFocus("E_Bulk", "4");
            screen = Go("tap B_Complete");
            Assert.Contains("== SelmeZa.CommonPage.ScanPage", screen);
            // After the scan the page comes back with the scanned product already selected.
            screen = Go("scan 8801234560207");
            Assert.Contains("== SelmeZa.Insert_WHQ", screen);
            Assert.Contains("0: 8801234560207 | Sole Mug Blue 350ml | SOLE-MG02 | SOLEMG02 | 머그컵 [selected]", screen);

            screen = Go("back");
            Assert.Contains("LV_WhqList [ListView] 2 rows", screen);
            Assert.Contains(": 7 | Sole Mug White 350ml | 8801234560108 | kim", screen);
            Assert.Contains(": 4 | Sole Mug Blue 350ml | 8801234560207 | kim", screen);
            // Both counts are stored under the session's brand, with the user who counted them.
            Assert.Equal("SOLE-MG01:7:kim,SOLE-MG02:4:kim", Scalar("SELECT GROUP_CONCAT(prodcode, ':', quantity, ':', worker ORDER BY prodcode) FROM b_warehouse_q WHERE warehouse = '강남점' AND brand = 'SOLE' AND end_gb = 0"));
        }

        [Fact]
        public void CorrectCountReplacesQuantity()
        {
            LoginWith("kim", () => { Session("SOLE", "머그컵"); Count("SOLE-MG01", 5); });
            Run("tap F_Stock", "pick LV_StockList 0");
            string screen = Go("pick LV_WhqList 0");
            Assert.Contains("== SelmeZa.Update_WHQ", screen);
            Assert.Contains("L_Prodcode [Label] SOLE-MG01", screen);
            Assert.Contains("L_SaveQ [Label] 5", screen);
            // The original counter is shown here, but saving records the corrector, as the kim on
            // the saved row shows.
            Assert.Contains("L_Worker [Label] park", screen);

            // B_Complete replaces the stored quantity (5 → 9) rather than adding to it.
            screen = Run("type E_Bulk 9", "tap B_Complete");
            Assert.Contains("수정했습니다.", toasts);
            Assert.Contains("== SelmeZa.Selected_WHQList", screen);
            Assert.Contains("0: 9 | Sole Mug White 350ml | 8801234560108 | kim", screen);
        }

        [Fact]
        public void ComparisonSumsCountsMarksRowsAndClosesCounting()
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                // Two counts of the same product by different workers are summed to 10.
                Count("SOLE-MG01", 4, "park");
                Count("SOLE-MG01", 6, "hong");
                Count("SOLE-MG02", 5, "park");
            });
            Run("tap F_Stock", "pick LV_StockList 0", "tap B_Fixq");
            // The question warns that counts cannot be edited after comparing.
            Asks("전산 비교를 합니다.(전산 비교 후 실사 수량 수정 불가)");
            string screen = Go("answer 확인");
            Asks("전산 비교가 완료되었습니다.");
            // Said once the comparison is built: its differing row is listed (MG01 matches).
            Assert.Contains("LV_FixqList [ListView] 1 rows", screen);
            screen = Go("answer 확인");
            Assert.Contains("== SelmeZa.Selected_StockList", screen);
            Assert.Contains("재고확정중 | SOLE | 머그컵", screen);

            // 강남점 holds 10 × MG01 (counted 4 + 6) and 6 × MG02 (counted 5).
            Assert.Equal("SOLE-MG01:10:10:10:Server,SOLE-MG02:6:5:5:X",
                Scalar("SELECT GROUP_CONCAT(prodcode, ':', server_q, ':', wh_q, ':', quantity, ':', worker ORDER BY prodcode) FROM b_fix_q WHERE warehouse = '강남점' AND brand = 'SOLE' AND end_gb = 0"));
            // The comparison empties the store's open counts.
            Assert.Equal(0L, Number("SELECT COUNT(*) FROM b_warehouse_q WHERE warehouse = '강남점' AND end_gb = 0"));
        }

        [Fact]
        public void CountingIsRefusedOnceCompared()
        {
            LoginWith("kim", () => Session("SOLE", "머그컵"));
            Run("tap F_Stock", "pick LV_StockList 0");
            // Meanwhile another phone runs the comparison of the brand.
            Fix("SOLE-MG01", 10, 0, 0, "X");
            // The check runs when B_pAdd is tapped. A comparison made after the list opened
            // therefore still refuses counting, and the page stays on the count list.
            string screen = Run("tap B_pAdd");
            Assert.Contains("전산 비교 후 추가할 수 없습니다.", toasts);
            Assert.Contains("== SelmeZa.Selected_WHQList", screen);
        }

        [Fact]
        public void ReviewListsDifferencesSortsAndHidesFinishWhileUnconfirmed()
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                Fix("SOLE-MG01", 10, 10, 10, "Server");
                Fix("SOLE-MG02", 6, 4, 4, "X");
                Fix("SOLE-PL02", 7, 8, 8, "kim");
            });
            Go("tap F_Stock");
            string screen = Go("pick LV_StockList 0");
            Assert.Contains("== SelmeZa.Selected_FixList", screen);
            Assert.Contains("LV_FixqList [ListView] 2 rows", screen);
            // MG01, whose figures are all equal, is left out. The columns after the first are
            // name, barcode, server, counted, difference, confirmed and worker. The first column
            // fits (server − confirmed) × unit: MG02 gives (6 − 4) × 12000 = 24000, and PL02 gives
            // (7 − 8) × 9000 = -9000.
            Assert.Contains("24000 | Sole Mug Blue 350ml | 8801234560207 | 6 | 4 | 2 | 4 | X", screen);
            Assert.Contains("-9000 | Sole Bowl 15cm | 8801234560405 | 7 | 8 | -1 | 8 | kim", screen);
            // Finishing stays hidden while any row still has worker X.
            Assert.DoesNotContain("B_End", screen);

            // 차이수량 sorts by difference: descending on the first tap (2 before -1), ascending on
            // the second.
            Assert.Contains("Sole Mug Blue", Row(Go("tap 차이수량"), 0));
            Assert.Contains("Sole Bowl", Row(Go("tap 차이수량"), 0));
        }

        [Fact]
        public void ConfirmDifferenceSavesQuantityAndReason()
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                Fix("SOLE-MG01", 10, 10, 10, "Server");
                Fix("SOLE-MG02", 6, 4, 4, "X");
            });
            Run("tap F_Stock", "pick LV_StockList 0");
            // Row 0 is MG02, the only row listed.
            string screen = Go("pick LV_FixqList 0");
            Assert.Contains("== SelmeZa.Update_Fix", screen);
            Assert.Contains("L_ServerQ [Label] 6", screen);
            Assert.Contains("L_WhQ [Label] 4", screen);
            Assert.Contains("L_CQ [Label] 2", screen);
            Assert.Contains("L_Worker [Label] X", screen);

            // Confirming 5 against a server figure of 6 makes the first column (6 − 5) × 12000 =
            // 12000 and records kim as the worker. With no X rows left, B_End then appears.
            screen = Run("type E_Bulk 5", "type E_EU 파손 1개", "tap B_Complete");
            Assert.Contains("수정했습니다.", toasts);
            Assert.Contains("0: 12000 | Sole Mug Blue 350ml | 8801234560207 | 6 | 4 | 2 | 5 | kim", screen);
            Assert.Contains("B_End [Button] 최종완료", screen);
            Assert.Equal("5:kim:파손 1개", Scalar("SELECT CONCAT(quantity, ':', worker, ':', reason) FROM b_fix_q WHERE prodcode = 'SOLE-MG02' AND end_gb = 0"));
        }

        /// <summary>
        /// Three ways of adding a product on the comparison list. A product that already matched,
        /// or one already listed, asks before its confirmed quantity is overwritten. A product not
        /// yet listed is inserted with server_q and wh_q 0 plus the typed reason.
        /// </summary>
        [Theory]
        [InlineData("SOLE-MG01", "전산과 실사 수량이 맞는 품목입니다.\r\n확정하시겠습니까?", "수정했습니다.", "10:10:5:kim:")]
        [InlineData("SOLE-MG02", "리스트에 있는 품목입니다.\r\n확정하시겠습니까?", "수정했습니다.", "6:4:5:kim:")]
        [InlineData("SOLE-PL01", null, "완료했습니다.", "0:0:5:kim:진열 누락")]
        public void AddProductToConfirmedList(string prodcode, string question, string toast, string stored)
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                // The 접시 session is what lets SOLE-PL01 be added to the SOLE list.
                Session("SOLE", "접시");
                Fix("SOLE-MG01", 10, 10, 10, "Server");
                Fix("SOLE-MG02", 6, 4, 4, "X");
                // The same product counted under another brand's open session.
                Execute("INSERT INTO b_fix_q (warehouse, brand, prodcode, server_q, wh_q, quantity, worker, end_gb) VALUES ('강남점', 'MORI', @p, 3, 3, 3, 'park', 0)", P("@p", prodcode));
            });
            Run("tap F_Stock", "pick LV_StockList 0", "tap B_PAdd");
            Run("type E_Search " + prodcode, "tap 검색", "type E_EU 진열 누락");
            // Typed with the focus kept, as when B_Complete is tapped straight after typing.
            TypeKeepingFocus("E_Bulk", "5");
            string screen = Run("tap B_Complete");
            if (question != null)
            {
                Asks(question);
                screen = Run("answer 확정");
            }
            Assert.Contains(toast, toasts);
            Assert.Contains("== SelmeZa.Selected_FixList", screen);
            Assert.Equal(stored, Scalar("SELECT CONCAT(server_q, ':', wh_q, ':', quantity, ':', worker, ':', reason) FROM b_fix_q WHERE brand = 'SOLE' AND prodcode = @p AND end_gb = 0", P("@p", prodcode)));
            // The row for the same product under MORI is untouched, so the change is limited to
            // the session's brand.
            Assert.Equal("3:park", Scalar("SELECT CONCAT(quantity, ':', worker) FROM b_fix_q WHERE brand = 'MORI' AND prodcode = @p", P("@p", prodcode)));
        }

        [Fact]
        public void FinishCompletesSessionAndShowsItsProducts()
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                Fix("SOLE-MG01", 10, 10, 10, "Server");
                Fix("SOLE-MG02", 6, 4, 5, "kim", "파손");
            });
            // B_End is shown because no row has worker X.
            Run("tap F_Stock", "pick LV_StockList 0", "tap B_End");
            Asks("최종 완료를 합니다.(최종 완료 후 수정 불가)");
            string screen = Go("answer 확인");
            Assert.Contains("== SelmeZa.Selected_StockList", screen);
            Assert.Contains("완료 | SOLE | 머그컵", screen);
            // Finishing closes every open comparison row and every open session of the store.
            Assert.Equal(0L, Number("SELECT (SELECT COUNT(*) FROM b_fix_q WHERE end_gb = 0) + (SELECT COUNT(*) FROM b_maincategorylist WHERE warehouse = '강남점' AND end_gb = 0)"));

            screen = Go("pick LV_StockList 0");
            Assert.Contains("== SelmeZa.Complete_FixList", screen);
            Assert.Contains("LV_FixqList [ListView] 2 rows", screen);
            // Completed rows read server, counted, difference, confirmed, barcode, name and
            // worker. Unlike the open review, the matched MG01 row is listed too.
            Assert.Contains(": 10 | 10 | 0 | 10 | 8801234560108 | Sole Mug White 350ml | Server", screen);

            // The row is located by name rather than by a fixed index.
            screen = Go("pick LV_FixqList " + RowOf(screen, "Sole Mug Blue"));
            Assert.Contains("== SelmeZa.Complete_FixProduct", screen);
            foreach (var shown in new[] { "L_Brand [Label] SOLE", "L_Maincategory [Label] 머그컵", "L_Prodcode [Label] SOLE-MG02", "L_Barcode [Label] 8801234560207",
                                          "L_ServerQ [Label] 6", "L_WhQ [Label] 4", "L_CQ [Label] 2", "L_SaveQ [Label] 5", "L_Worker [Label] kim", "L_EU [Label] 파손" })
                Assert.Contains(shown, screen);
            // Tapping the image opens the photo popup.
            Assert.Contains("== POPUP SelmeZa.Pop_ShowPhoto", Go("tap I_Image"));
        }

        [Fact]
        public void HistoryOpensFinishedSessionsButNotWholeStoreOnes()
        {
            // A finished whole-store session three days back is listed beside a finished SOLE
            // session seven days back.
            LoginWith("kim", () => Session("전체", "", end_gb: 1, daysAgo: 3));
            Go("tap F_Stock");
            string screen = Go("tap F_StockList");
            // Sessions are listed newest first.
            Assert.Contains("LV_LastStockList [ListView] 2 rows", screen);
            Assert.Contains("0: " + DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd") + " | 전체 | kim", screen);
            Assert.Contains("1: " + DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd") + " | SOLE | 머그컵,접시 | kim", screen);

            // A whole-store session can only be viewed as Excel, so picking it just shows a toast
            // and stays on the list.
            screen = Run("pick LV_LastStockList 0");
            Assert.Contains("전체리스트는 엑셀로만 확인 가능합니다.", toasts);
            Assert.Contains("== SelmeZa.Search_LastStockList", screen);

            screen = Go("pick LV_LastStockList 1");
            Assert.Contains("== SelmeZa.Complete_FixList", screen);
            Assert.Contains("LV_FixqList [ListView] 4 rows", screen);
            Assert.Contains(": 6 | 5 | 1 | 5 | 8801234560207 | Sole Mug Blue 350ml | kim", screen);
        }

        [Fact]
        public void AddOnLaterDayRemovesEarlierUnfinishedSessions()
        {
            LoginWith("kim", () =>
            {
                // Yesterday has an open SOLE session with a count and a comparison row, plus a
                // finished MORI session. Today has an open TERRA session.
                Session("SOLE", "머그컵", daysAgo: 1);
                Session("MORI", "수건", end_gb: 1, daysAgo: 1);
                Session("TERRA", "캔들");
                Execute("INSERT INTO b_warehouse_q (wdate, warehouse, brand, prodcode, quantity, worker, end_gb) VALUES (NOW() - INTERVAL 1 DAY, '강남점', 'SOLE', 'SOLE-MG01', 3, 'kim', 0)");
                Execute("INSERT INTO b_fix_q (wdate, warehouse, brand, prodcode, server_q, wh_q, quantity, worker, end_gb) VALUES (NOW() - INTERVAL 1 DAY, '강남점', 'SOLE', 'SOLE-MG02', 6, 0, 0, 'X', 0)");
            });
            Go("tap F_Stock");
            // Opening the add screen on a new day closes the store's earlier open sessions (SOLE
            // becomes 1) and keeps today's TERRA open. It also deletes the store's earlier counts
            // and open comparison rows.
            Assert.Contains("== SelmeZa.Search_StockBrandMainCategory", Go("tap F_Add"));
            Assert.Equal("MORI:1,SOLE:1,SOLE:1,TERRA:0", Scalar("SELECT GROUP_CONCAT(brand, ':', end_gb ORDER BY brand) FROM b_maincategorylist WHERE warehouse = '강남점'"));
            Assert.Equal(0L, Number("SELECT (SELECT COUNT(*) FROM b_warehouse_q WHERE warehouse = '강남점') + (SELECT COUNT(*) FROM b_fix_q WHERE warehouse = '강남점' AND end_gb = 0)"));
            // Other stores keep theirs.
            Assert.Equal(3L, Number("SELECT COUNT(*) FROM b_warehouse_q WHERE warehouse = '홍대점'"));
        }

        // ---- the rules the jobs rest on ----

        [Theory]
        [InlineData("kim", "강남점", "전체", "",
            "MORI-CU01:0:2:X,MORI-TW01:12:0:X,MORI-TW02:3:0:X,SOLE-MG01:10:0:X,SOLE-MG02:6:0:X,SOLE-PL01:4:0:X,SOLE-PL02:7:0:X,TERRA-CD01:2:0:X,TERRA-DF01:9:0:X")]
        [InlineData("hong", "본사_main", "TERRA", "캔들", "TERRA-CD01:30:0:X,TERRA-CD02:2:0:X")]
        public void ComparisonCoversTheStockedProductsOfTheSessionAndEveryCount(string user, string warehouse, string brand, string maincategory, string expected)
        {
            // The comparison lists every product stocked within the session's scope, with server_q
            // from stock and wh_q 0 and worker X when nothing was counted. It also lists any
            // counted product with no stock, such as MORI-CU01 with server_q 0 and wh_q 2. A
            // whole-store session spans all brands, while a brand session covers only its
            // category.
            LoginWith(user, () =>
            {
                Session(brand, maincategory, warehouse: warehouse);
                if (brand == "전체")
                    Count("MORI-CU01", 2, brand: "전체");   // none of it in stock at 강남점
            });
            string screen = Go("tap F_Stock");
            Assert.Contains("미완료 | " + brand, screen);
            // The first 확인 runs the comparison, and the second closes its completion notice.
            Run("pick LV_StockList 0", "tap B_Fixq", "answer 확인", "answer 확인");
            Assert.Equal(expected, Scalar("SELECT GROUP_CONCAT(prodcode, ':', server_q, ':', wh_q, ':', worker ORDER BY prodcode) FROM b_fix_q WHERE warehouse = @wh AND brand = @b AND end_gb = 0",
                P("@wh", warehouse), P("@b", brand)));
        }

        /// <summary>
        /// The first count refuses zero, negative, non-numeric and missing quantities, a box count
        /// without a per-box figure and the reverse, and a missing product. A null box skips the
        /// search, so no product is selected.
        /// </summary>
        [Theory]
        [InlineData("", "", "0", "수량이 0입니다. (수량 0 입력불가)")]
        [InlineData("", "", "-3", "마이너스 수량입니다. (수량 0 이하 입력불가)")]
        [InlineData("", "", "x", "x 은 숫자가 아닙니다. 올바른 숫자를 입력해주세요.")]
        [InlineData("", "", "", "수량을 입력해주세요.")]
        [InlineData("2", "", "", "박스 입수량을 입력해주세요.")]
        [InlineData("", "12", "", "박스 수량을 입력해주세요.")]
        [InlineData(null, "", "3", "품목을 선택해주세요.")]
        public void CountRefusesBadQuantities(string box, string perBox, string singles, string message)
        {
            LoginWith("kim", () => Session("SOLE", "머그컵"));
            Run("tap F_Stock", "pick LV_StockList 0", "tap B_pAdd");
            if (box != null)
                Run("type E_Search MG01", "tap B_Check");
            // Empty fields are left untouched rather than typed.
            foreach (var (entry, text) in new[] { ("E_Box", box), ("E_BoxBulk", perBox), ("E_Bulk", singles) })
                if (!string.IsNullOrEmpty(text))
                    Run("type " + entry + " " + text);
            string screen = Run("tap B_Add");
            Assert.Contains(message, toasts);
            Assert.DoesNotContain("완료했습니다.", toasts);
            Assert.Contains("== SelmeZa.Insert_WHQ", screen);
            // No refusal writes anything to the table.
            Assert.Equal(0L, Number("SELECT COUNT(*) FROM b_warehouse_q WHERE warehouse = '강남점'"));
        }

        /// <summary>
        /// Corrections accept 0, unlike the first count, but refuse negatives and keep the stored
        /// 5.
        /// </summary>
        [Theory]
        [InlineData("b_warehouse_q", "0", "수정했습니다.", 0)]
        [InlineData("b_warehouse_q", "-1", "마이너스 수량입니다. (수량 0 이하 입력불가)", 5)]
        [InlineData("b_fix_q", "0", "수정했습니다.", 0)]
        [InlineData("b_fix_q", "-1", "마이너스 수량입니다. (수량 0 이하 입력불가)", 5)]
        public void CorrectionsTakeZeroButNotNegative(string table, string quantity, string message, int stored)
        {
            LoginWith("kim", () =>
            {
                Session("SOLE", "머그컵");
                if (table == "b_warehouse_q")
                    Count("SOLE-MG02", 5);
                else
                    Fix("SOLE-MG02", 6, 5, 5, "X");
            });
            Run("tap F_Stock", "pick LV_StockList 0", table == "b_warehouse_q" ? "pick LV_WhqList 0" : "pick LV_FixqList 0");
            // The focus is kept so the value is read when B_Complete is tapped.
            TypeKeepingFocus("E_Bulk", quantity);
            Run("tap B_Complete");
            Assert.Contains(message, toasts);
            Assert.Equal((long)stored, Number("SELECT quantity FROM " + table + " WHERE prodcode = 'SOLE-MG02' AND end_gb = 0"));
        }

        [Fact]
        public void BrandAlreadyOpenTodayIsNotAddedAgain()
        {
            LoginWith("kim", () => Session("SOLE", "머그컵"));
            Go("tap F_Stock");
            // Row 1 is SOLE, which already has an open session today.
            string screen = Run("tap F_Add", "pick LV_SearchBM 1", "tap B_Select");
            Assert.Contains("이미 리스트에 있는 브랜드입니다.", toasts);
            // The page stays at the brand step with 선택 disabled, and no second session is written.
            Assert.Contains("B_Target [Button] 브랜드", screen);
            Assert.Contains("B_Select [Button] (disabled) 선택", screen);
            Assert.Equal(1L, Number("SELECT COUNT(*) FROM b_maincategorylist WHERE warehouse = '강남점' AND end_gb = 0"));
        }

        [Fact]
        public void CategoryAddedMeanwhileIsNotAddedAgain()
        {
            LoginWith("kim");
            Go("tap F_Stock");
            // Picks SOLE, then both of its categories, and taps 선택 so that the question is left
            // open.
            Run("tap F_Add", "pick LV_SearchBM 1", "tap B_Select", "pick LV_SearchBM 0", "pick LV_SearchBM 1", "tap B_Select");
            // While the question is open, another phone adds SOLE / 머그컵.
            Session("SOLE", "머그컵");
            string screen = Run("answer 확인");
            // On answering, the category already added is skipped with a toast naming it, and the
            // other one is added. Each category ends with exactly one open row.
            Assert.Contains("이미 리스트에 있는 대분류(머그컵)입니다.", toasts);
            Assert.Contains("미완료 | SOLE | ", screen);
            Assert.Equal("머그컵:1,접시:1", Scalar("SELECT GROUP_CONCAT(maincategory, ':', n ORDER BY maincategory) FROM (SELECT maincategory, COUNT(*) n FROM b_maincategorylist WHERE warehouse = '강남점' AND end_gb = 0 GROUP BY maincategory) t"));
        }

        [Fact]
        public void OpenWholeStoreCountBlocksAdding()
        {
            LoginWith("kim", () => Session("전체", ""));
            Go("tap F_Stock");
            // An open whole-store session today blocks the add screen with a toast and stays on
            // today's list.
            string screen = Run("tap F_Add");
            Assert.Contains("당일리스트에 진행 중인 전체 재고조사가 있습니다.", toasts);
            Assert.Contains("== SelmeZa.Selected_StockList", screen);
        }

        [Fact]
        public void FinishedWholeStoreCountTodayOnlyByExcelAndTargetsStillListed()
        {
            LoginWith("kim", () => Session("전체", "", end_gb: 1));
            Go("tap F_Stock");
            // A finished whole-store session opens only as Excel, so picking it shows a toast and
            // stays on the list.
            string screen = Run("pick LV_StockList 0");
            Assert.Contains("전체리스트는 엑셀로만 확인 가능합니다.", toasts);
            Assert.Contains("== SelmeZa.Selected_StockList", screen);

            // The target list then comes from the whole-store figures (it used to crash here).
            screen = Go("tap F_Add");
            // The brand list still loads, and SOLE's date is now today, so the finished
            // whole-store session counts for every brand.
            Assert.Contains("LV_SearchBM [CollectionView] 3 rows", screen);
            Assert.Contains("1: SOLE | 27 | 4 | " + DateTime.Now.ToString("yyyy-MM-dd"), screen);
        }
    }
}
