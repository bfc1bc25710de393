/*
 * Builds the sales search row template: a Custom_Sale cell with its three text properties bound to
 * Str1, Str2 and Str3 of the row's item.
 */
using Xamarin.Forms;
using SelmeZa.CustomCS;

namespace SelmeZa
{
    public partial class Search_SaleBrandMainCategory : ContentPage
    {
        private sealed class SalesDataItemTemplate
        {
            internal Search_SaleBrandMainCategory root;

            /// <summary>
            /// Builds a fresh template and cell per call; root must be set first.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateSalesDataTemplate().CreateContent();
        }

        private DataTemplate CreateSalesDataTemplate()
        {
            return new DataTemplate(() =>
            {
                Custom_Sale cell = new Custom_Sale();
                cell.SetBinding(Custom_Sale.Str1Property, new Binding("Str1"));
                cell.SetBinding(Custom_Sale.Str2Property, new Binding("Str2"));
                cell.SetBinding(Custom_Sale.Str3Property, new Binding("Str3"));
                return cell;
            });
        }
    }
}
