/*
 * Shows one list row as a grid of up to nine text labels, laid out according to a key string. Ten
 * bindable string properties carry the row: StrGB picks the layout, and Str1 to Str9 hold the
 * column texts. The constructor builds the nine labels once. On each binding-context change,
 * OnBindingContextChanged copies the current Str values into those labels, builds a new Grid whose
 * star-weighted columns and label order depend on StrGB, and makes that grid the cell's View. A
 * null or unlisted key falls through to a layout that packs the non-empty values from left to
 * right.
 */
using System;

using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A ViewCell that builds its content in code rather than through a data template, so each
    /// row's look is decided per binding context by the StrGB key.
    /// </summary>
    public class Custom_StockSearchBW : ViewCell
    {
        /// <summary>
        /// Each property defaults to the empty string and binds two-way. None registers a change
        /// callback, so a value set after the context change reaches its label only at the next
        /// context change, when OnBindingContextChanged copies it again.
        /// </summary>
        public static readonly BindableProperty StrGBProperty = BindableProperty.Create(nameof(StrGB), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str1Property = BindableProperty.Create(nameof(Str1), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str2Property = BindableProperty.Create(nameof(Str2), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str3Property = BindableProperty.Create(nameof(Str3), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str4Property = BindableProperty.Create(nameof(Str4), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str5Property = BindableProperty.Create(nameof(Str5), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str6Property = BindableProperty.Create(nameof(Str6), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str7Property = BindableProperty.Create(nameof(Str7), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str8Property = BindableProperty.Create(nameof(Str8), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);
        public static readonly BindableProperty Str9Property = BindableProperty.Create(nameof(Str9), typeof(string), typeof(Custom_StockSearchBW), "", BindingMode.TwoWay);


        /// <summary>
        /// Layout key read by the switch in OnBindingContextChanged. The match is exact and
        /// case-sensitive, and a null key goes to the default layout without an exception, because
        /// a string switch on null selects default.
        /// </summary>
        public string StrGB
        {
            get { return (string)GetValue(StrGBProperty); }
            set { SetValue(StrGBProperty, value); }
        }

        /// <summary>
        /// Str1 to Str9 are copied into str1L to str9L, in the same order, on every context change.
        /// Each layout below shows a different subset of them.
        /// </summary>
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

        public string Str5
        {
            get { return (string)GetValue(Str5Property); }
            set { SetValue(Str5Property, value); }
        }

        public string Str6
        {
            get { return (string)GetValue(Str6Property); }
            set { SetValue(Str6Property, value); }
        }

        public string Str7
        {
            get { return (string)GetValue(Str7Property); }
            set { SetValue(Str7Property, value); }
        }

        public string Str8
        {
            get { return (string)GetValue(Str8Property); }
            set { SetValue(Str8Property, value); }
        }

        public string Str9
        {
            get { return (string)GetValue(Str9Property); }
            set { SetValue(Str9Property, value); }
        }

        /// <summary>
        /// One label per Str property. They are created once and reused by every grid this cell
        /// builds, so properties set on them in one layout stay until another layout sets them
        /// again.
        /// </summary>
        public Label str1L, str2L, str3L, str4L, str5L, str6L, str7L, str8L, str9L;

        public Custom_StockSearchBW()
        {
            // Every label starts black and centred. The layouts below left-align the one label
            // whose column is widest.
            str1L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str2L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str3L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str4L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str5L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str6L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str7L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str8L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
            str9L = new Label() { TextColor = Color.Black, HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, VerticalTextAlignment = TextAlignment.Center };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // With a null context nothing is rebuilt, and the cell keeps whatever View it had
            // before, which is none before the first non-null context.
            if (this.BindingContext != null)
            {
                // Used only by the default layout, which gives each non-empty value the next free
                // column.
                int nextColumn = 0;

                // The copy must come before the switch, because the "가격표" layout reads str1L.Text
                // rather than Str1 to choose its colour and replacement text.
                this.str1L.Text = this.Str1;
                this.str2L.Text = this.Str2;
                this.str3L.Text = this.Str3;
                this.str4L.Text = this.Str4;
                this.str5L.Text = this.Str5;
                this.str6L.Text = this.Str6;
                this.str7L.Text = this.Str7;
                this.str8L.Text = this.Str8;
                this.str9L.Text = this.Str9;

                // A new Grid is built each time, so column definitions from a previous key never
                // pile up on the ones added here.
                Grid grid = new Grid();

                switch (this.StrGB)
                {
                    // Both keys place str2L to str8L in columns 0 to 6 below and differ only in
                    // column widths, the extra str9L column and which label is left-aligned.
                    case "전산비교후":
                    case "완료확정":
                        if (this.StrGB.Equals("전산비교후"))
                        {
                            this.str2L.HorizontalOptions = LayoutOptions.Start;
                            this.str2L.HorizontalTextAlignment = TextAlignment.Start;
                            // Eight columns weighted 5,2,1,1,1,1,1,1, which is 13 stars in all.
                            // Column 0, holding the left-aligned str2L, gets 5/13 of the row
                            // width, about 38 percent.
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            // str9L appears only in this layout, in the eighth column. str1L is
                            // not shown by either of these two keys.
                            grid.Children.Add(this.str9L, 7, 0);
                        }
                        else
                        {
                            this.str7L.HorizontalOptions = LayoutOptions.Start;
                            this.str7L.HorizontalTextAlignment = TextAlignment.Start;
                            // Seven columns weighted 1,1,1,1,2,5,1, which is 12 stars. Column 5
                            // gets 5/12 of the width and holds str7L, which is therefore the label
                            // made left-aligned just above.
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) });
                            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        }

                        // Any Str8 value other than "X" turns the whole row blue; any other row is
                        // black again, since the labels are created only once, in the constructor,
                        // and a recycled cell keeps the colour of its last row. Str8 must be
                        // non-null for this layout, because Equals is called on it.
                        foreach (Label label in new[] { str1L, str2L, str3L, str4L, str5L, str6L, str7L, str8L, str9L })
                            label.TextColor = Color.Black;
                        if (this.StrGB.Equals("전산비교후") && !this.Str8.Equals("X"))
                        {
                            this.str1L.TextColor = Color.Blue;
                            this.str2L.TextColor = Color.Blue;
                            this.str3L.TextColor = Color.Blue;
                            this.str4L.TextColor = Color.Blue;
                            this.str5L.TextColor = Color.Blue;
                            this.str6L.TextColor = Color.Blue;
                            this.str7L.TextColor = Color.Blue;
                            this.str8L.TextColor = Color.Blue;
                            this.str9L.TextColor = Color.Blue;
                        }

                        // The shared placement: str2L in column 0 through str8L in column 6, all
                        // in the single row 0.
                        grid.Children.Add(this.str2L, 0, 0);
                        grid.Children.Add(this.str3L, 1, 0);
                        grid.Children.Add(this.str4L, 2, 0);
                        grid.Children.Add(this.str5L, 3, 0);
                        grid.Children.Add(this.str6L, 4, 0);
                        grid.Children.Add(this.str7L, 5, 0);
                        grid.Children.Add(this.str8L, 6, 0);
                        break;

                    // The two keys share one layout: str1L to str5L in five columns weighted
                    // 1.5,4,1.5,1,1.5. That is 9.5 stars, so the left-aligned str2L in column 1
                    // gets 4/9.5 of the width, about 42 percent.
                    case "확정입력":
                    case "실사재고추가":
                        this.str2L.HorizontalOptions = LayoutOptions.Start;
                        this.str2L.HorizontalTextAlignment = TextAlignment.Start;
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1.5, GridUnitType.Star) });
                        grid.Children.Add(this.str1L, 0, 0);
                        grid.Children.Add(this.str2L, 1, 0);
                        grid.Children.Add(this.str3L, 2, 0);
                        grid.Children.Add(this.str4L, 3, 0);
                        grid.Children.Add(this.str5L, 4, 0);
                        break;

                    // str1L is left out. str2L to str5L fill four columns weighted 1,4,2,1, so the
                    // left-aligned str3L in column 1 takes half of the row (4 of 8 stars).
                    case "실사제품리스트":
                        this.str3L.HorizontalOptions = LayoutOptions.Start;
                        this.str3L.HorizontalTextAlignment = TextAlignment.Start;
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.Children.Add(this.str2L, 0, 0);
                        grid.Children.Add(this.str3L, 1, 0);
                        grid.Children.Add(this.str4L, 2, 0);
                        grid.Children.Add(this.str5L, 3, 0);
                        break;

                    // Same four labels as the previous key but with weights 1,2,4,1. Here str4L in
                    // column 2 takes half of the row and is the left-aligned one.
                    case "당일리스트":
                        this.str4L.HorizontalOptions = LayoutOptions.Start;
                        this.str4L.HorizontalTextAlignment = TextAlignment.Start;
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.Children.Add(this.str2L, 0, 0);
                        grid.Children.Add(this.str3L, 1, 0);
                        grid.Children.Add(this.str4L, 2, 0);
                        grid.Children.Add(this.str5L, 3, 0);
                        break;

                    // The displayed text of str1L is replaced, not the Str1 property. For example,
                    // Str1 "1" shows "상시" in blue, and any other value, including the empty
                    // default, shows "행사" in red. Str1 must be non-null here because Equals is
                    // called on the copied text.
                    case "가격표":
                        if (this.str1L.Text.Equals("1")) { this.str1L.TextColor = Color.FromHex("#0000FF"); this.str1L.Text = "상시"; }
                        else { this.str1L.TextColor = Color.FromHex("#FF0000"); this.str1L.Text = "행사"; }
                        // Centre alignment is set back explicitly, since another key may have left
                        // str1L start-aligned on this reused label.
                        this.str1L.HorizontalOptions = LayoutOptions.Center;
                        this.str1L.HorizontalTextAlignment = TextAlignment.Center;
                        this.str2L.HorizontalOptions = LayoutOptions.Start;
                        this.str2L.HorizontalTextAlignment = TextAlignment.Start;
                        // Five columns weighted 1,7,1,1,2, which is 12 stars. The left-aligned
                        // str2L in column 1 gets 7/12 of the width.
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(7, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        grid.Children.Add(this.str1L, 0, 0);
                        grid.Children.Add(this.str2L, 1, 0);
                        grid.Children.Add(this.str3L, 2, 0);
                        grid.Children.Add(this.str4L, 3, 0);
                        grid.Children.Add(this.str5L, 4, 0);
                        break;

                    // str1L to str5L fill five columns weighted 4,2,1,2,1, which is 10 stars. The
                    // left-aligned str1L in column 0 gets 40 percent of the width.
                    case "바코드검색":
                        this.str1L.HorizontalOptions = LayoutOptions.Start;
                        this.str1L.HorizontalTextAlignment = TextAlignment.Start;
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
                        grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                        grid.Children.Add(this.str1L, 0, 0);
                        grid.Children.Add(this.str2L, 1, 0);
                        grid.Children.Add(this.str3L, 2, 0);
                        grid.Children.Add(this.str4L, 3, 0);
                        grid.Children.Add(this.str5L, 4, 0);
                        break;

                    // No column definitions are added here. Each non-empty value, checked in order
                    // Str1 to Str8, takes the next free column, so empty values leave no gap. For
                    // example, Str1 "a", Str2 "" and Str3 "b" put str1L in column 0 and str3L in
                    // column 1. Str9 is not shown in this layout.
                    default:
                        if (!string.IsNullOrEmpty(this.Str1))
                        {
                            grid.Children.Add(this.str1L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str2))
                        {
                            grid.Children.Add(this.str2L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str3))
                        {
                            grid.Children.Add(this.str3L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str4))
                        {
                            grid.Children.Add(this.str4L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str5))
                        {
                            grid.Children.Add(this.str5L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str6))
                        {
                            grid.Children.Add(this.str6L, nextColumn, 0);
                            nextColumn++;
                        }

                        if (!string.IsNullOrEmpty(this.Str7))
                        {
                            grid.Children.Add(this.str7L, nextColumn, 0);
                            nextColumn++;
                        }

                        // As the last value placed, Str8 takes the current nextColumn without
                        // advancing it.
                        if (!string.IsNullOrEmpty(this.Str8))
                        {
                            grid.Children.Add(this.str8L, nextColumn, 0);
                        }
                        break;
                }

                // Assigning View replaces the whole previous grid, so the row shows only the
                // layout just built for the current key.
                this.View = grid;
            }
        }
    }
}
