using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Button without border, corners or padding, for icons in list rows.
    /// </summary>
    public class FlatButton : Button
    {
        public FlatButton()
        {
            BorderWidth = 0;
            CornerRadius = 0;
            Padding = 0;
        }
    }
}
