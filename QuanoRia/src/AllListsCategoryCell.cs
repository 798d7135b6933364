/*
 * Builds a fixed three-column list row: a folder icon, the bound Name text and a small right
 * arrow. The icon sits in a square column as wide as the row is tall, the text fills the middle,
 * and the arrow sits in a half-width column. The row's only data link is the Name binding, so any
 * BindingContext with a Name property fills it.
 */
using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// List row for a main group on the All lists page: folder icon, name and arrow, laid out
    /// like GroupCell.
    /// </summary>
    public class AllListsCategoryCell : ViewCell
    {
        public AllListsCategoryCell()
        {
            Image image_icon = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIcon,
                HeightRequest = Constants.ListviewIcon,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewFolder
            };

            Label label_title = new Label
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = 16,
                TextColor = Colors.TextColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            // Binds to Name on the row's BindingContext; without that property the label stays
            // empty.
            label_title.SetBinding(Label.TextProperty, "Name");

            Image image_right = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = Constants.ListviewIconSmall,
                HeightRequest = Constants.ListviewIconSmall,
                Aspect = Aspect.AspectFit,
                Source = Images.ListviewArrowRight
            };

            Grid grid = new Grid
            {
                HeightRequest = Constants.ListviewDoubleRowHeight,
                BackgroundColor = Color.White,
                Padding = new Thickness(0, 0, 16, 0)
            };

            // With no spacing, the column widths alone decide where the icon, text and arrow sit.
            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;

            // ListviewDoubleRowHeight is 70, so this column is 70 wide, matching the row height,
            // and the 32-unit icon sits centred in a square.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            // Integer division: 70 / 2 gives a 35-unit arrow column, inside the grid's 16-unit
            // right padding.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(Constants.ListviewDoubleRowHeight / 2, GridUnitType.Absolute) });

            grid.Children.Add(image_icon, 0, 0);
            grid.Children.Add(label_title, 1, 0);
            grid.Children.Add(image_right, 2, 0);

            View = grid;
        }
    }
}
