/*
 * Builds the row template for the sale-days list, where each row is a Custom_Sale view whose four
 * string properties bind to the item's Str1 to Str4. DayItemTemplate reaches this through root, so
 * root must be set first.
 */
using System.Net.Http;
using BarcodeScanner.Mobile;
using SelmeZa.CustomCS;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static System.Net.Mime.MediaTypeNames;
namespace SelmeZa;

public partial class Search_SaleDays : ContentPage
{
    private sealed class DayItemTemplate
    {
        /// <summary>
        /// Must be assigned before LoadDataTemplate runs, because it is dereferenced there.
        /// </summary>
        internal Search_SaleDays root;

        /// <summary>
        /// Builds a new template on each call and returns one view made from it.
        /// </summary>
        internal object LoadDataTemplate() => root.CreateSaleDaysTemplate().CreateContent();
    }

    private DataTemplate CreateSaleDaysTemplate()
    {
        return new DataTemplate(() =>
        {
            var sale = new Custom_Sale();
            // No source is given, so each path resolves against the row's BindingContext.
            sale.SetBinding(Custom_Sale.Str1Property, "Str1");
            sale.SetBinding(Custom_Sale.Str4Property, "Str4");
            sale.SetBinding(Custom_Sale.Str2Property, "Str2");
            sale.SetBinding(Custom_Sale.Str3Property, "Str3");
            return sale;
        });
    }
}
