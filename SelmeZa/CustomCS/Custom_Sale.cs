/*
 * Defines a list cell for one sales summary row with four generic string columns, Str1 to Str4.
 * Each column is a bindable property that defaults to an empty string. Columns hands them to the
 * base class in that order, and FirstWidth returns 2 where the product cells return 3.
 */
using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A row of a sales summary: the name (or date) first, then its figures.
    /// </summary>
    public class Custom_Sale : Custom_Columns
    {
        /// <summary>
        /// These are registered with Custom_Sale as owner, so they are separate from the other
        /// cells' properties.
        /// </summary>
        public static readonly BindableProperty Str1Property = BindableProperty.Create(nameof(Str1), typeof(string), typeof(Custom_Sale), "");
        public static readonly BindableProperty Str2Property = BindableProperty.Create(nameof(Str2), typeof(string), typeof(Custom_Sale), "");
        public static readonly BindableProperty Str3Property = BindableProperty.Create(nameof(Str3), typeof(string), typeof(Custom_Sale), "");
        public static readonly BindableProperty Str4Property = BindableProperty.Create(nameof(Str4), typeof(string), typeof(Custom_Sale), "");

        public string Str1
        {
            get { return (string)GetValue(Str1Property); }
            set { SetValue(Str1Property, value); }
        }

        public string Str2
        {
            get { return (string)GetValue(Str2Property); }
            set { SetValue(Str2Property, value); }
        }

        public string Str3
        {
            get { return (string)GetValue(Str3Property); }
            set { SetValue(Str3Property, value); }
        }

        public string Str4
        {
            get { return (string)GetValue(Str4Property); }
            set { SetValue(Str4Property, value); }
        }

        protected override double FirstWidth => 2;

        /// <summary>
        /// Every read builds a fresh array with Str1 first.
        /// </summary>
        protected override BindableProperty[] Columns => new[] { Str1Property, Str2Property, Str3Property, Str4Property };
    }
}
