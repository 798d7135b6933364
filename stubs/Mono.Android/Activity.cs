// Stand-in for Android (Mono.Android): the activity's resources, display and window manager.
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    public class Activity
    {
        public Resources Resources { get; set; } = new Resources();

        public Display Display { get; set; } = new Display();

        public WindowManager WindowManager { get; set; } = new WindowManager();

        public bool IsInMultiWindowMode { get; set; }
    }
}
