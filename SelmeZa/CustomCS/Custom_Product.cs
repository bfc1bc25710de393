/*
 * Defines a list cell holding one product search result as five bindable string properties. Each
 * property is backed by a BindableProperty that defaults to an empty string. The Columns override
 * gives the base class the properties in the order Prodname, Main_Q, My_Q, All_Q, Maincategory.
 * FirstWidth supplies 3, the same as the sales-by-product cell and more than the 2 of the sales
 * summary cell.
 */
using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A product found by the product search: its name, the stock of the head office, the store and all, and its category.
    /// </summary>
    public class Custom_Product : Custom_Columns
    {
        /// <summary>
        /// The empty-string default makes an unset property read as "" rather than null. nameof
        /// keeps each registered name equal to its wrapper property.
        /// </summary>
        public static readonly BindableProperty ProdnameProperty = BindableProperty.Create(nameof(Prodname), typeof(string), typeof(Custom_Product), "");
        public static readonly BindableProperty Main_QProperty = BindableProperty.Create(nameof(Main_Q), typeof(string), typeof(Custom_Product), "");
        public static readonly BindableProperty My_QProperty = BindableProperty.Create(nameof(My_Q), typeof(string), typeof(Custom_Product), "");
        public static readonly BindableProperty All_QProperty = BindableProperty.Create(nameof(All_Q), typeof(string), typeof(Custom_Product), "");
        public static readonly BindableProperty MaincategoryProperty = BindableProperty.Create(nameof(Maincategory), typeof(string), typeof(Custom_Product), "");

        public string Prodname
        {
            get { return (string)GetValue(ProdnameProperty); }
            set { SetValue(ProdnameProperty, value); }
        }

        public string Main_Q
        {
            get { return (string)GetValue(Main_QProperty); }
            set { SetValue(Main_QProperty, value); }
        }

        public string My_Q
        {
            get { return (string)GetValue(My_QProperty); }
            set { SetValue(My_QProperty, value); }
        }

        public string All_Q
        {
            get { return (string)GetValue(All_QProperty); }
            set { SetValue(All_QProperty, value); }
        }

        public string Maincategory
        {
            get { return (string)GetValue(MaincategoryProperty); }
            set { SetValue(MaincategoryProperty, value); }
        }

        protected override double FirstWidth => 3;

        /// <summary>
        /// A new array is built on every read, and any property left out of it is never passed to
        /// the base class.
        /// </summary>
        protected override BindableProperty[] Columns => new[] { ProdnameProperty, Main_QProperty, My_QProperty, All_QProperty, MaincategoryProperty };
    }
}
