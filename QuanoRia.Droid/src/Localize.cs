/*
 * Reports and sets the app's culture. GetCurrentCultureInfo reads only the UI culture, while
 * SetLocale sets both the formatting culture and the resource culture of the calling thread.
 */
using System.Globalization;
using System.Threading;

[assembly: Xamarin.Forms.Dependency(typeof(QuanoRia.Droid.Localize))]
namespace QuanoRia.Droid
{
    public class Localize : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            return CultureInfo.CurrentUICulture;
        }

        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }
    }
}
