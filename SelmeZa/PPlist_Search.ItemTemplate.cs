/*
 * Builds the visual layout for one row of a search result list: a single-row grid of six
 * proportional columns, each holding a label bound to one of the properties Str1 to Str6 of
 * whatever object becomes the row's binding context. Labels in columns 3 and 4 format their values
 * as whole numbers with group separators.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Net.Http;
using MySqlConnector;

namespace SelmeZa
{
    public partial class PPlist_Search : ContentPage
    {
        /// <summary>
        /// Each call creates a new grid and labels, so every row gets its own controls; the bound
        /// item must expose Str1 through Str6 or those labels stay empty.
        /// </summary>
        public object LoadDataTemplate()
        {
            // The resource must exist and hold a boxed Double: a missing key throws
            // KeyNotFoundException and another type throws InvalidCastException. The value sets
            // every label's height.
            var headerNaviSize = (Double)Application.Current.Resources["HeaderNaviSize"];

            // Star weights 2, 3, 2, 1, 1, 3 sum to 12, so column 1 gets 3/12, a quarter of the
            // width, and columns 3 and 4 get one twelfth each.
            var grid =
                new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star)} ,
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) } ,
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) } ,
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } ,
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } ,
                        new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) } ,
                    },
                };

            var str1Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            str1Label.SetBinding(Label.TextProperty, "Str1");
            // Arguments are column then row; all labels sit in row 0 of the only row.
            grid.Children.Add(str1Label, 0, 0);

            var str2Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            str2Label.SetBinding(Label.TextProperty, "Str2");
            grid.Children.Add(str2Label, 1, 0);

            var str3Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            str3Label.SetBinding(Label.TextProperty, "Str3");
            grid.Children.Add(str3Label, 2, 0);

            var str4Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            // N0 gives no decimals with group separators, e.g. 12345 shows as "12,345" under an
            // English culture; a string value passes through unformatted.
            str4Label.SetBinding(Label.TextProperty, "Str4", stringFormat: "{0:N0}");
            grid.Children.Add(str4Label, 3, 0);

            var str5Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            str5Label.SetBinding(Label.TextProperty, "Str5", stringFormat: "{0:N0}");
            grid.Children.Add(str5Label, 4, 0);

            var str6Label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = headerNaviSize,
            };
            str6Label.SetBinding(Label.TextProperty, "Str6");
            grid.Children.Add(str6Label, 5, 0);

            // The bindings resolve once a binding context is assigned to the grid or inherited
            // from its parent.
            return grid;
        }
    }
}
