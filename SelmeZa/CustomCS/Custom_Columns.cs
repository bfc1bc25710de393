using Xamarin.Forms;

namespace SelmeZa.CustomCS
{
    /// <summary>
    /// A list row of labels, one column for each property the list binds: the first (the name)
    /// wider and to the left, the figures after it to the right.
    /// </summary>
    public abstract class Custom_Columns : ViewCell
    {
        protected abstract double FirstWidth { get; }

        protected abstract BindableProperty[] Columns { get; }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            Grid grid = new Grid();
            int column = 0;
            foreach (var property in Columns)
            {
                // Only the columns that the list binds are shown.
                if (!IsSet(property))
                    continue;
                string text = (string)GetValue(property);
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(column == 0 ? FirstWidth : 1, GridUnitType.Star) });
                grid.Children.Add(new Label() { Text = text, TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = column == 0 ? TextAlignment.Start : TextAlignment.End }, column++, 0);
            }
            View = grid;
        }
    }
}
