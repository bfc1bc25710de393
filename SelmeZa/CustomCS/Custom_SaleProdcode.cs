/*
 * Defines a list cell for one product in the sales-by-product list, with nine bindable string
 * properties that all default to an empty string. Columns returns them in the order Prodname, Q,
 * Q_Sum, Brand, Maincategory, Prodcode, Shape, Sname, Category. That matches the class summary:
 * name, quantity and amount first, then the codes. FirstWidth returns 3, as in the product search
 * cell.
 */
using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A product of the sales by product: its name, quantity and amount, then its codes.
    /// </summary>
    public class Custom_SaleProdcode : Custom_Columns
    {
        /// <summary>
        /// ProdnameProperty and MaincategoryProperty share their names with Custom_Product's, but
        /// they are registered with this class as owner. They are therefore distinct properties,
        /// and setting one never changes the other.
        /// </summary>
        public static readonly BindableProperty ProdnameProperty = BindableProperty.Create(nameof(Prodname), typeof(string), typeof(Custom_SaleProdcode), "");
        /// <summary>
        /// Quantities are held as strings, so values arrive already formatted and nothing here
        /// parses them.
        /// </summary>
        public static readonly BindableProperty QProperty = BindableProperty.Create(nameof(Q), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty Q_SumProperty = BindableProperty.Create(nameof(Q_Sum), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty BrandProperty = BindableProperty.Create(nameof(Brand), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty MaincategoryProperty = BindableProperty.Create(nameof(Maincategory), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty ProdcodeProperty = BindableProperty.Create(nameof(Prodcode), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty ShapeProperty = BindableProperty.Create(nameof(Shape), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty SnameProperty = BindableProperty.Create(nameof(Sname), typeof(string), typeof(Custom_SaleProdcode), "");
        public static readonly BindableProperty CategoryProperty = BindableProperty.Create(nameof(Category), typeof(string), typeof(Custom_SaleProdcode), "");

        public string Prodname
        {
            get { return (string)GetValue(ProdnameProperty); }
            set { SetValue(ProdnameProperty, value); }
        }

        public string Q
        {
            get { return (string)GetValue(QProperty); }
            set { SetValue(QProperty, value); }
        }

        public string Q_Sum
        {
            get { return (string)GetValue(Q_SumProperty); }
            set { SetValue(Q_SumProperty, value); }
        }

        public string Brand
        {
            get { return (string)GetValue(BrandProperty); }
            set { SetValue(BrandProperty, value); }
        }

        public string Maincategory
        {
            get { return (string)GetValue(MaincategoryProperty); }
            set { SetValue(MaincategoryProperty, value); }
        }

        public string Prodcode
        {
            get { return (string)GetValue(ProdcodeProperty); }
            set { SetValue(ProdcodeProperty, value); }
        }

        public string Shape
        {
            get { return (string)GetValue(ShapeProperty); }
            set { SetValue(ShapeProperty, value); }
        }

        public string Sname
        {
            get { return (string)GetValue(SnameProperty); }
            set { SetValue(SnameProperty, value); }
        }

        public string Category
        {
            get { return (string)GetValue(CategoryProperty); }
            set { SetValue(CategoryProperty, value); }
        }

        protected override double FirstWidth => 3;

        /// <summary>
        /// The array must be kept in step with the nine properties: one added above but left out
        /// here is never passed to the base class.
        /// </summary>
        protected override BindableProperty[] Columns => new[] { ProdnameProperty, QProperty, Q_SumProperty, BrandProperty, MaincategoryProperty, ProdcodeProperty, ShapeProperty, SnameProperty, CategoryProperty };
    }
}
