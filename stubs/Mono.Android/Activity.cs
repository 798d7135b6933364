// Stand-in for Android (Mono.Android): the activity's resources, display (from R on) and window manager.
using System;
using Android.Content.Res;
using Android.Views;

namespace Android.App
{
    public class Activity
    {
        public Resources Resources { get; set; } = new Resources();

        // Below R (API 30) the device has no such method.
        public Display Display => Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.R ? WindowManager.DefaultDisplay : throw new MissingMethodException("Activity.getDisplay");

        public WindowManager WindowManager { get; set; } = new WindowManager();

        public bool IsInMultiWindowMode { get; set; }
    }
}
