/*
 * Plain icon and title pair for one menu list row.
 */
namespace QuanoRia
{
    public class MenuListviewItem
    {
        public string Icon { get; set; }
        public string Title { get; set; }
    }
}
