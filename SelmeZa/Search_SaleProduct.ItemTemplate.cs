/*
 * Builds the row template for the product-code search list: each row is a Custom_SaleProdcode cell
 * whose bindable properties follow the same-named properties of its item.
 */
using Xamarin.Forms;
using SelmeZa.CustomCS;

namespace SelmeZa
{
    public partial class Search_SaleProduct : ContentPage
    {
        void SetSaleProdcodeTemplate()
        {
            // The list calls this factory whenever it needs a new cell, so rows never share one
            // cell object.
            LV_SearchProdcode.ItemTemplate = new DataTemplate(() =>
            {
                Custom_SaleProdcode cell = new Custom_SaleProdcode();
                // Each path is resolved against the row item set as the cell's BindingContext; a
                // renamed item property leaves its value unset without throwing.
                cell.SetBinding(Custom_SaleProdcode.ProdnameProperty, "Prodname");
                cell.SetBinding(Custom_SaleProdcode.QProperty, "Q");
                cell.SetBinding(Custom_SaleProdcode.Q_SumProperty, "Q_Sum");
                cell.SetBinding(Custom_SaleProdcode.BrandProperty, "Brand");
                cell.SetBinding(Custom_SaleProdcode.MaincategoryProperty, "Maincategory");
                cell.SetBinding(Custom_SaleProdcode.ProdcodeProperty, "Prodcode");
                cell.SetBinding(Custom_SaleProdcode.ShapeProperty, "Shape");
                cell.SetBinding(Custom_SaleProdcode.SnameProperty, "Sname");
                cell.SetBinding(Custom_SaleProdcode.CategoryProperty, "Category");
                return cell;
            });
        }
    }
}
