// Stand-in for Android (Mono.Android): rectangles and insets in pixels.
namespace Android.Graphics
{
    public class Rect
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;
    }

    /// <summary>
    /// Only Bottom, settable; Android's Insets has four fixed sides.
    /// </summary>
    public class Insets
    {
        public int Bottom { get; set; }
    }
}
