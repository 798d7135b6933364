/*
 * Measures the screen, status bar and navigation bar in density-independent units (pixels divided
 * by the display's scale factor) for the shared layout code. The constructor and any later
 * SetValues call go through one path: read the display size, derive the scale factor, then convert
 * the bar sizes with that same factor. Only NavigationBarHeight raises PropertyChanged, so
 * listeners only hear about changes to that value.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Android.Views;

using static Android.Views.Display;
using QuanoRia.Helpers;

namespace QuanoRia.Droid
{
    /// <summary>
    /// Android implementation of the device dimensions
    /// </summary>
    public class DeviceDimensions : IDeviceDimensions, INotifyPropertyChanged
    {
        #region Fields

        private double _navigationBarHeight;
        /// <summary>
        /// Pixels per dp, set on each successful SetValues call before any bar height is divided by
        /// it.
        /// </summary>
        private double _screenDensity;

        #endregion Fields

        #region Properties

        public double ScreenHeight { get; private set; }

        public double ScreenWidth { get; private set; }

        public double StatusBarHeight { get; private set; }

        public double NavigationBarHeight
        {
            get { return _navigationBarHeight; }
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            private set
            {
                _navigationBarHeight = value;
                OnPropertyChanged(nameof(NavigationBarHeight));
            }
        }

        /// <summary>
        /// True when the bottom inset is under 32 dp, which includes the zero set in multi-window
        /// mode or when no insets were supplied.
        /// </summary>
        public bool IsNavigationBarTransparent => NavigationBarHeight < 32;

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Constructors

        public DeviceDimensions(Activity activity, WindowInsets windowInsets, bool isInMultiWindowMode)
        {
            // Every property is filled here, so the object is usable right after construction
            // unless resources or the display are missing.
            SetValues(activity, windowInsets, isInMultiWindowMode);
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Can be called again on the same instance, for example after new insets arrive.
        /// </summary>
        public void SetValues(Activity activity, WindowInsets windowInsets, bool isInMultiWindowMode)
        {
            Android.Content.Res.Resources resources = activity.Resources;
            // The activity's own display accessor exists from Android 11 (R) on.
            Display display = Build.VERSION.SdkInt >= BuildVersionCodes.R ? activity.Display : activity.WindowManager.DefaultDisplay;

            // Returning early keeps whatever values were set before, or zeros on first use.
            if (resources == null || display == null)
                return;

            // Calc ScreenHeight and ScreenWidth
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                Android.Graphics.Rect bounds = activity.WindowManager.CurrentWindowMetrics.Bounds;
                // Android's baseline is 160 dpi, so 480 dpi gives 3.0, and bounds of 1080×2400
                // pixels become 360×800 dp.
                _screenDensity = resources.Configuration.DensityDpi / 160d;
                ScreenHeight = bounds.Height() / _screenDensity;
                ScreenWidth = bounds.Width() / _screenDensity;
            }
            else
            {
                DisplayMetrics metrics = new DisplayMetrics();
                // Real metrics cover the full display, including areas taken by system bars.
                display.GetRealMetrics(metrics);
                _screenDensity = metrics.Density;
                ScreenHeight = metrics.HeightPixels / _screenDensity;
                ScreenWidth = metrics.WidthPixels / _screenDensity;
            }

            if (isInMultiWindowMode)
            {
                // Bars are treated as absent in multi-window mode, and the zero navigation height
                // still raises PropertyChanged.
                StatusBarHeight = 0;
                NavigationBarHeight = 0;
                return;
            }

            // Calc StatusBarHeight
            int statusBarResourceId = resources.GetIdentifier("status_bar_height", "dimen", "android");
            // An identifier of 0 means the resource was not found, so StatusBarHeight keeps its
            // previous value.
            if (statusBarResourceId > 0)
            {
                StatusBarHeight = resources.GetDimensionPixelSize(statusBarResourceId) / _screenDensity;
            }

            // Calc NavigationBarHeight
            int navigationBottomInset = 0;
            // With no insets the navigation height stays 0 pixels.
            if (windowInsets != null)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    Android.Graphics.Insets bottomInsets = windowInsets.GetInsets(WindowInsets.Type.SystemBars());
                    navigationBottomInset = bottomInsets.Bottom;
                }
                else if (Build.VERSION.SdkInt >= BuildVersionCodes.Q)
                {
                    // Taking the larger inset means gesture navigation areas count even when the
                    // classic bottom inset is smaller.
                    navigationBottomInset = System.Math.Max(windowInsets.SystemWindowInsetBottom, windowInsets.SystemGestureInsets.Bottom);
                }
                else
                {
                    navigationBottomInset = System.Math.Max(windowInsets.SystemWindowInsetBottom, windowInsets.StableInsetBottom);
                }
            }
            // Uses the scale factor derived above, so 144 pixels at 3.0 gives 48 dp.
            NavigationBarHeight = navigationBottomInset / _screenDensity;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Methods
    }
}
