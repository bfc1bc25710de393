namespace SelmeZa.ModelCS
{
    /// <summary>
    /// One row of a sales summary (name or date, quantity, amount, ...).
    /// </summary>
    public class Model_Sale
    {
        public string Str1 { get; set; }
        public string Str2 { get; set; }
        public string Str3 { get; set; }
        public string Str4 { get; set; }

        public Model_Sale(string str1, string str2, string str3, string str4)
        {
            Str1 = str1;
            Str2 = str2;
            Str3 = str3;
            Str4 = str4;
        }
    }
}
