// Stand-in for Android (Mono.Android): display, display metrics, window metrics and window insets with settable values.
using Android.Graphics;

namespace Android.Util
{
    public class DisplayMetrics
    {
        public float Density { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }
    }
}

namespace Android.Views
{
    using Android.Util;

    public class Display
    {
        public DisplayMetrics RealMetrics { get; set; } = new DisplayMetrics { Density = 2.75f, WidthPixels = 1080, HeightPixels = 2340 };

        public void GetRealMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.Density = RealMetrics.Density;
            outMetrics.WidthPixels = RealMetrics.WidthPixels;
            outMetrics.HeightPixels = RealMetrics.HeightPixels;
        }
    }

    public class WindowManager
    {
        public Display DefaultDisplay { get; } = new Display();

        public WindowMetrics CurrentWindowMetrics { get; set; } = new WindowMetrics();
    }

    public class WindowMetrics
    {
        public Rect Bounds { get; set; } = new Rect(0, 0, 1080, 2340);
    }

    public class WindowInsets
    {
        public Insets SystemBarsInsets { get; set; } = new Insets();

        public Insets SystemGestureInsets { get; set; } = new Insets();

        public int SystemWindowInsetBottom { get; set; }

        public int StableInsetBottom { get; set; }

        /// <summary>
        /// Any mask except SystemBars gives empty insets here; Android combines the insets of every
        /// type in the mask.
        /// </summary>
        public Insets GetInsets(int typeMask) => typeMask == Type.SystemBars() ? SystemBarsInsets : new Insets();

        public static class Type
        {
            public static int SystemBars() => 7;
        }
    }
}
