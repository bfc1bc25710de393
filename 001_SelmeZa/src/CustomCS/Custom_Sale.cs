using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A row of a sales summary: the name (or date) first, then its figures.
    /// </summary>
    public class Custom_Sale : ViewCell
    {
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

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Grid grid = new Grid();
            int column = 0;
            foreach (var property in new[] { Str1Property, Str2Property, Str3Property, Str4Property })
            {
                // Only the columns that the list binds are shown.
                if (!IsSet(property))
                    continue;
                string text = (string)GetValue(property);
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(column == 0 ? 2 : 1, GridUnitType.Star) });
                grid.Children.Add(new Label() { Text = text, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = column == 0 ? TextAlignment.Start : TextAlignment.End }, column++, 0);
            }
            View = grid;
        }
    }
}
