/*
 * Checks DeviceDimensions, which is built from an activity, its window insets and a multi-window
 * flag, and is later updated in place through SetValues. The tests cover screen size, status and
 * navigation bar heights, and whether the navigation bar counts as transparent. Cases include the
 * default SDK level, Q and P, absent insets, multi-window mode, a missing status bar resource and
 * absent resources, along with the PropertyChanged events raised along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using QuanoRia.Droid;
using Xunit;

namespace QuanoRia.Tests
{
    public class DeviceRuleTests
    {
        [Fact]
        public void DeviceDimensionsFromTheActivityAndInsets()
        {
            var activity = new Activity();
            // A 132-pixel bottom bar inset over a density of 2.75 gives the navigation bar height
            // of 48 expected below.
            var d = new DeviceDimensions(activity, new WindowInsets { SystemBarsInsets = new Insets { Bottom = 132 } }, activity.IsInMultiWindowMode);
            Assert.Equal(1080 / 2.75, d.ScreenWidth, 6);
            Assert.Equal(2340 / 2.75, d.ScreenHeight, 6);
            Assert.Equal(24, d.StatusBarHeight, 6);
            Assert.Equal(48, d.NavigationBarHeight, 6);
            Assert.False(d.IsNavigationBarTransparent);
        }

        [Fact]
        public void DeviceDimensionsBelowRReadTheRealMetricsAndTheLargerBottomInset()
        {
            var activity = new Activity();
            activity.Display.RealMetrics = new DisplayMetrics { Density = 3, WidthPixels = 1080, HeightPixels = 1920 };
            // The window bounds are shrunk to 10 by 10, so the expected 360 by 640 (1080 and 1920
            // over density 3) can only come from the display's real metrics.
            activity.WindowManager.CurrentWindowMetrics.Bounds = new Rect(0, 0, 10, 10);
            try
            {
                // Build.VERSION.SdkInt is static, so the finally block sets it back to R for the
                // other tests, which run one at a time under the assembly's collection setting.
                Build.VERSION.SdkInt = BuildVersionCodes.Q;
                var insets = new WindowInsets { SystemWindowInsetBottom = 60, SystemGestureInsets = new Insets { Bottom = 96 }, StableInsetBottom = 300 };
                var d = new DeviceDimensions(activity, insets, false);
                // The navigation bar height of 32 is the gesture inset of 96 over density 3, the
                // larger of that inset and the 60-pixel window inset; the stable inset of 300
                // would give 100.
                Assert.Equal((360d, 640d, 22d, 32d), (d.ScreenWidth, d.ScreenHeight, d.StatusBarHeight, d.NavigationBarHeight));
                Assert.False(d.IsNavigationBarTransparent);

                Build.VERSION.SdkInt = BuildVersionCodes.P;
                // At P the same object is reset through SetValues, and the expected height is the
                // 30-pixel window inset itself, with the bar counted as transparent.
                d.SetValues(activity, new WindowInsets { SystemWindowInsetBottom = 30, StableInsetBottom = 90, SystemGestureInsets = new Insets { Bottom = 300 } }, false);
                Assert.Equal(30, d.NavigationBarHeight, 6);
                Assert.True(d.IsNavigationBarTransparent);
            }
            finally
            {
                Build.VERSION.SdkInt = BuildVersionCodes.R;
            }
        }

        [Fact]
        public void DeviceDimensionsWithoutMultiWindowInsetsStatusBarOrResources()
        {
            var activity = new Activity();
            var d = new DeviceDimensions(activity, new WindowInsets { SystemBarsInsets = new Insets { Bottom = 132 } }, false);
            var changed = new List<string>();
            // Collects the changed property names so the number of NavigationBarHeight
            // notifications can be checked below.
            d.PropertyChanged += (o, e) => changed.Add(e.PropertyName);

            // With no insets at all, the navigation bar height is 0 and the bar counts as
            // transparent, while the status bar stays at 24.
            d.SetValues(activity, null, false);
            Assert.Equal((24d, 0d), (d.StatusBarHeight, d.NavigationBarHeight));
            Assert.True(d.IsNavigationBarTransparent);

            // Even with the status bar height resource gone, 24 is still expected for the status
            // bar.
            activity.Resources.HasStatusBarHeight = false;
            d.SetValues(activity, new WindowInsets { SystemBarsInsets = new Insets { Bottom = 132 } }, false);
            Assert.Equal((24d, 48d), (d.StatusBarHeight, d.NavigationBarHeight));

            d.SetValues(activity, new WindowInsets { SystemBarsInsets = new Insets { Bottom = 132 } }, true);
            Assert.Equal((0d, 0d), (d.StatusBarHeight, d.NavigationBarHeight));
            // There are three changes: 48 to 0, 0 back to 48, then 48 to 0 in multi-window mode.
            Assert.Equal(3, changed.Count(n => n == nameof(d.NavigationBarHeight)));

            // With no resources and 10-pixel window bounds, the width is still expected to be 1080
            // over 2.75.
            activity.Resources = null;
            activity.WindowManager.CurrentWindowMetrics.Bounds = new Rect(0, 0, 10, 10);
            d.SetValues(activity, null, false);
            Assert.Equal(1080 / 2.75, d.ScreenWidth, 6);
        }
    }
}
