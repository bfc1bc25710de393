/*
 * Holds one row of tabular text as twenty-five string columns, Str0 through Str24, all filled by a
 * single constructor call. Nothing here converts, validates or computes, so every value stays
 * exactly as the caller gave it, including numbers, which remain text.
 */
namespace SelmeZa.ModelCS
{
    /// <summary>
    /// One row of a counter list or product search, column by column (Str0..Str24).
    /// </summary>
    public class Model_Common
    {
        /// <summary>
        /// Every column is a public settable string, so a row can still be edited after
        /// construction, and any view bound to it sees plain text.
        /// </summary>
        public string Str0 { get; set; }
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }
        public string Str5 { get; set; }
        public string Str6 { get; set; }
        public string Str7 { get; set; }
        public string Str8 { get; set; }
        public string Str9 { get; set; }
        public string Str10 { get; set; }
        public string Str11 { get; set; }
        public string Str12 { get; set; }
        public string Str13 { get; set; }
        public string Str14 { get; set; }
        public string Str15 { get; set; }
        public string Str16 { get; set; }
        public string Str17 { get; set; }
        public string Str18 { get; set; }
        public string Str19 { get; set; }
        public string Str20 { get; set; }
        public string Str21 { get; set; }
        public string Str22 { get; set; }
        public string Str23 { get; set; }
        public string Str24 { get; set; }

        /// <summary>
        /// Takes the 25 values by position and stores each in the property with the same index, so
        /// str0 goes to Str0 and str24 to Str24. Because every parameter is a string, passing two
        /// values in swapped order still compiles and silently fills the wrong columns. A null
        /// argument is stored as null.
        /// </summary>
        public Model_Common(string str0, string str1, string str2, string str3, string str4, string str5, string str6, string str7, string str8, string str9, string str10, string str11, string str12, string str13, string str14, string str15, string str16, string str17, string str18, string str19, string str20, string str21, string str22, string str23, string str24)
        {
            Str0 = str0;
            Str1 = str1;
            Str2 = str2;
            Str3 = str3;
            Str4 = str4;
            Str5 = str5;
            Str6 = str6;
            Str7 = str7;
            Str8 = str8;
            Str9 = str9;
            Str10 = str10;
            Str11 = str11;
            Str12 = str12;
            Str13 = str13;
            Str14 = str14;
            Str15 = str15;
            Str16 = str16;
            Str17 = str17;
            Str18 = str18;
            Str19 = str19;
            Str20 = str20;
            Str21 = str21;
            Str22 = str22;
            Str23 = str23;
            Str24 = str24;
        }
    }
}
