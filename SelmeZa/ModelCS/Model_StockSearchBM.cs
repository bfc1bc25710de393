/*
 * Holds one list row as the layout selector StrGB plus nine generic text columns, all set by one
 * constructor and stored unchanged.
 */
namespace SelmeZa.ModelCS
{
    /// <summary>
    /// One row of the stock-taking and price-tag lists; StrGB picks the cell layout.
    /// </summary>
    public class Model_StockSearchBM
    {
        public string StrGB { get; set; }
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }
        public string Str5 { get; set; }
        public string Str6 { get; set; }
        public string Str7 { get; set; }
        public string Str8 { get; set; }
        public string Str9 { get; set; }

        /// <summary>
        /// Numbering starts at Str1, not Str0, so the first argument after strgb lands in Str1. All
        /// ten values are stored exactly as given.
        /// </summary>
        public Model_StockSearchBM(string strgb, string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9)
        {
            StrGB = strgb;
            Str1 = str1;
            Str2 = str2;
            Str3 = str3;
            Str4 = str4;
            Str5 = str5;
            Str6 = str6;
            Str7 = str7;
            Str8 = str8;
            Str9 = str9;
        }
    }
}
