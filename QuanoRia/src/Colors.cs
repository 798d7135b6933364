/*
 * The app's shared palette, read as static fields by cells and pages such as AllListsCategoryCell
 * and App's navigation bar.
 */
using Xamarin.Forms;

namespace QuanoRia
{
    public static class Colors
    {
        public static readonly Color BaseOrange = Color.FromHex("#F7941D");
        public static readonly Color BaseOrangeLight = Color.FromHex("#FDE3C4");
        public static readonly Color BaseOrangeDark = Color.FromHex("#D9780B");
        public static readonly Color TextColor = Color.FromHex("#333333");
        public static readonly Color TextColorDisabled = Color.FromHex("#9B9B9B");
        public static readonly Color Background = Color.FromHex("#EFEFF4");
        /// <summary>
        /// Each value is parsed once, when the class is first used.
        /// </summary>
        public static readonly Color ListviewSeperatorMenu = Color.FromHex("#4A4A4A");
    }
}
