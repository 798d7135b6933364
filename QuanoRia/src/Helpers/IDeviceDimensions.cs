/*
 * Exposes screen, status-bar and navigation-bar measurements, and raises property-change
 * notifications so bound layouts can react when they change.
 */
using System.ComponentModel;

namespace QuanoRia.Helpers
{
    public interface IDeviceDimensions : INotifyPropertyChanged
    {
        double ScreenHeight { get; }

        double ScreenWidth { get; }

        double StatusBarHeight { get; }

        double NavigationBarHeight { get; }

        bool IsNavigationBarTransparent { get; }
    }
}
