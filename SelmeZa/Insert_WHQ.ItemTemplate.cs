/*
 * Builds the row template for a search list. Each row is a Custom_StockSearchBW whose StrGB and
 * Str1–Str5 bindable properties are bound to the same-named properties of the item in its binding
 * context. LoadSearchListItem makes a fresh template and creates one row from it.
 */
using SelmeZa.CustomCS; 
using Xamarin.Essentials; 
using Xamarin.Forms; 
using Xamarin.Forms.Internals; 
using Xamarin.Forms.Xaml; 
 
namespace SelmeZa{ 
    public partial class Insert_WHQ : ContentPage 
    { 
        /// <summary>
        /// A new template is built on every call, so each call returns a separate cell with no
        /// binding context until one is assigned.
        /// </summary>
        private object LoadSearchListItem() => Create_SearchListTemplate().CreateContent();

        private static DataTemplate Create_SearchListTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new Custom_StockSearchBW();

                // The path strings must match the item's property names exactly, or that property
                // stays at its default.
                cell.SetBinding(Custom_StockSearchBW.StrGBProperty, "StrGB");
                cell.SetBinding(Custom_StockSearchBW.Str1Property, "Str1");
                cell.SetBinding(Custom_StockSearchBW.Str2Property, "Str2");
                cell.SetBinding(Custom_StockSearchBW.Str3Property, "Str3");
                cell.SetBinding(Custom_StockSearchBW.Str4Property, "Str4");
                cell.SetBinding(Custom_StockSearchBW.Str5Property, "Str5");

                return cell;
            });
        }
    }
}
