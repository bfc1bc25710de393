/*
 * Builds in code the visual tree for one row of an order list: a two-column grid with a tappable
 * edit icon on the left and a nine-column grid of bound labels on the right. LoadDataTemplate
 * creates the row, AddFieldLabel adds each bound label, and FindResource resolves sizes and
 * margins from the page's resources and then the application's. The root page must be set before
 * LoadDataTemplate runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SelmeZa {
    public partial class PPList_Counter : global::Xamarin.Forms.ContentPage {
        private sealed partial class OrderRowTemplate {
            /// <summary>
            /// Supplies the tap handler and the first resource dictionary; if it is null, the
            /// handler subscription in LoadDataTemplate throws.
            /// </summary>
            internal PPList_Counter root;

            internal object LoadDataTemplate() {
                var rowGrid = new Grid {
                    Padding = new Thickness(5),
                    ColumnSpacing = 10.0
                };
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });
                rowGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var editImage = new Image {
                    Source = (ImageSource)((IMarkupExtension)new ImageResourceExtension { Source = "SelmeZa.CommonImages.edit_icon.png" }).ProvideValue(null),
                    Aspect = Aspect.AspectFit,
                    Margin = (Thickness)FindResource("PageMargin"),
                    HeightRequest = (double)FindResource("TitleHeight"),
                    BackgroundColor = Color.Transparent
                };
                Grid.SetColumn(editImage, 0);
                var editTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                editTap.Tapped += root.F_ListProduct_Clicked;
                editImage.GestureRecognizers.Add(editTap);
                rowGrid.Children.Add(editImage);

                var fieldStack = new StackLayout();
                Grid.SetColumn(fieldStack, 1);

                var fieldGrid = new Grid();
                // Star weights sum to 14, so column 0 gets 1/14 of the width and column 3 gets
                // 3/14; the AddFieldLabel calls below index into these nine columns.
                foreach (var stars in new double[] { 1, 1, 2, 3, 1, 1, 1, 1, 3 }) {
                    fieldGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(stars, GridUnitType.Star) });
                }

                AddFieldLabel(fieldGrid, "Str1", 0, TextAlignment.Start, null);
                // N0 drops decimals with rounding, so 1234.6 shows as 1,235 under an English
                // culture.
                AddFieldLabel(fieldGrid, "Str2", 1, TextAlignment.Center, "{0:N0}");
                AddFieldLabel(fieldGrid, "Str11", 2, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str3", 3, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str4", 4, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str5", 5, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str6", 6, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str8", 7, TextAlignment.Start, null);
                AddFieldLabel(fieldGrid, "Str9", 8, TextAlignment.Start, null);

                fieldStack.Children.Add(fieldGrid);
                rowGrid.Children.Add(fieldStack);
                return rowGrid;
            }

            private void AddFieldLabel(Grid grid, string path, int column, TextAlignment horizontalAlignment, string stringFormat) {
                var label = new Label {
                    HorizontalTextAlignment = horizontalAlignment,
                    VerticalTextAlignment = TextAlignment.Center,
                    HeightRequest = (double)FindResource("HeaderNaviSize")
                };
                // The path resolves against the row's binding context; a null format leaves the
                // value's plain text.
                label.SetBinding(Label.TextProperty, path, stringFormat: stringFormat);
                Grid.SetColumn(label, column);
                grid.Children.Add(label);
            }

            /// <summary>
            /// A key found in the page's resources wins over the application-level one.
            /// </summary>
            private object FindResource(string key) {
                object value;
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out value)) {
                    return value;
                }
                // On a miss, value is left null, and the callers' casts to double or Thickness
                // then throw.
                Application.Current.Resources.TryGetValue(key, out value);
                return value;
            }
        }
    }
}
