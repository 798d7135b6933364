// Stand-in for Android (Mono.Android): resources with a settable density and status_bar_height dimen.
namespace Android.Content.Res
{
    public class Resources
    {
        public const int StatusBarHeightId = 0x01050000;

        public Configuration Configuration { get; set; } = new Configuration();

        public bool HasStatusBarHeight { get; set; } = true;

        public int StatusBarHeightPixels { get; set; } = 66;

        public int GetIdentifier(string name, string defType, string defPackage) =>
            HasStatusBarHeight && name == "status_bar_height" && defType == "dimen" && defPackage == "android" ? StatusBarHeightId : 0;

        /// <summary>
        /// Unknown ids give 0 here, where Android throws Resources.NotFoundException.
        /// </summary>
        public int GetDimensionPixelSize(int id) => id == StatusBarHeightId ? StatusBarHeightPixels : 0;
    }

    public class Configuration
    {
        public int DensityDpi { get; set; } = 440;
    }
}
