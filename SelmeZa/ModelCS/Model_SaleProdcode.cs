/*
 * Holds one sales-by-product row as nine strings set by the constructor, with no parsing or
 * checks.
 */
namespace SelmeZa.ModelCS
{
    /// <summary>
    /// One product of the sales by product.
    /// </summary>
    public class Model_SaleProdcode
    {
        public string Prodname { get; set; }
        public string Q { get; set; }
        public string Q_Sum { get; set; }
        public string Brand { get; set; }
        public string Maincategory { get; set; }
        public string Prodcode { get; set; }
        public string Shape { get; set; }
        public string Sname { get; set; }
        public string Category { get; set; }

        /// <summary>
        /// The arguments map one-to-one onto the properties in declaration order. Q and Q_Sum stay
        /// text and must be parsed before any summing.
        /// </summary>
        public Model_SaleProdcode(string prodname, string q, string q_sum, string brand, string maincategory, string prodcode, string shape, string sname, string category)
        {
            Prodname = prodname;
            Q = q;
            Q_Sum = q_sum;
            Brand = brand;
            Maincategory = maincategory;
            Prodcode = prodcode;
            Shape = shape;
            Sname = sname;
            Category = category;
        }
    }
}
