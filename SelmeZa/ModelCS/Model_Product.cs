/*
 * Carries one product's descriptive fields, its prices and its stock quantities, all as strings
 * set together by one constructor. No field is parsed or checked, so every price and count stays
 * in the text form it was given.
 */
namespace SelmeZa.ModelCS
{
    /// <summary>
    /// A product with its prices and its stock in all warehouses, the head office and the store.
    /// </summary>
    public class Model_Product
    {
        public string Prodname { get; set; }
        public string Prodcode { get; set; }
        public string Brand { get; set; }
        public string Maincategory { get; set; }
        public string Shape { get; set; }
        public string Barcode { get; set; }
        public string Koreaname { get; set; }
        public string Searchstr { get; set; }
        /// <summary>
        /// Prices are kept as text, so any arithmetic needs parsing first. Ordinal string sorting
        /// would also place "100" before "9".
        /// </summary>
        public string Purchaseprice { get; set; }
        public string Price { get; set; }
        public string Mainprice { get; set; }
        public string Outletprice { get; set; }
        public string Companyname { get; set; }
        public string Incomecost { get; set; }
        /// <summary>
        /// The quantity columns are strings too, so totals across All_Q, Main_Q, Wh_Q and My_Q have
        /// to be parsed before they are added.
        /// </summary>
        public string All_Q { get; set; }
        public string Main_Q { get; set; }
        public string Wh_Q { get; set; }
        public string My_Q { get; set; }
        public string D_day { get; set; }
        public string Quantity { get; set; }
        public string Rackniq { get; set; }

        /// <summary>
        /// Assigns its 21 arguments to the properties in parameter order, from prodname through
        /// rackniq, unchanged. Since all of them are strings, arguments passed out of order compile
        /// without error and land in the wrong fields.
        /// </summary>
        public Model_Product(string prodname, string prodcode, string brand, string maincategory, string shape, string barcode, string koreaname, string searchstr, string purchaseprice, string price, string mainprice, string outletprice, string companyname, string incomecost, string all_q, string main_q, string wh_q, string my_q, string d_day, string quantity, string rackniq)
        {
            Prodname = prodname;
            Prodcode = prodcode;
            Brand = brand;
            Maincategory = maincategory;
            Shape = shape;
            Barcode = barcode;
            Koreaname = koreaname;
            Searchstr = searchstr;
            Purchaseprice = purchaseprice;
            Price = price;
            Mainprice = mainprice;
            Outletprice = outletprice;
            Companyname = companyname;
            Incomecost = incomecost;
            All_Q = all_q;
            Main_Q = main_q;
            Wh_Q = wh_q;
            My_Q = my_q;
            D_day = d_day;
            Quantity = quantity;
            Rackniq = rackniq;
        }
    }
}
