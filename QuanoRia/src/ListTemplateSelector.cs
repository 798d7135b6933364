/*
 * Chooses the list cell per item: favorite lists get the FavoriteCell template and all others the
 * GroupCell template, each built once per selector.
 */
using Xamarin.Forms;

namespace QuanoRia
{
    public class ListTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate FavoriteTemplate = new DataTemplate(typeof(FavoriteCell));
        readonly DataTemplate GroupTemplate = new DataTemplate(typeof(GroupCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Expects every item to be a ListContainer; the cast throws for any other type.
            ListContainer listContainer = (ListContainer)item;
            if (listContainer.IsFavoriteList)
            {
                return FavoriteTemplate;
            }
            else
            {
                return GroupTemplate;
            }
        }
    }
}
