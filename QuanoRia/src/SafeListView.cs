using Xamarin.Forms;

namespace QuanoRia
{
    public class SafeListView : ListView
    {
        public SafeListView()
        {
            SeparatorColor = Colors.Background;
        }

        /// <summary>
        /// The XAML pages set CachingStrategy as an attribute, but ListView's own setter is
        /// private, so the value is kept here.
        /// </summary>
        public new ListViewCachingStrategy CachingStrategy { get; set; }
    }
}
