using System;
using Xamarin.Forms;

namespace QuanoRia
{
    /// <summary>
    /// Repeats an action on the main thread while started and listed in
    /// MainTabbedPage.ActiveTimers. Each Start begins a new tick chain; older chains end at
    /// their next tick.
    /// </summary>
    public class CustomTimer
    {
        readonly TimeSpan _interval;
        readonly Action _action;
        bool _started;
        int _generation;

        public CustomTimer(TimeSpan interval, Action action)
        {
            _interval = interval;
            _action = action;
        }

        public void Start()
        {
            if (_started)
                return;

            _started = true;
            var generation = ++_generation;
            Device.StartTimer(_interval, () =>
            {
                if (!_started || generation != _generation)
                    return false;

                // Leaving the list (MainTabbedPage.Exit clears it) ends the timer.
                if (!MainTabbedPage.ActiveTimers.Contains(this))
                {
                    _started = false;
                    return false;
                }

                _action();
                return true;
            });
        }

        public void Stop()
        {
            _started = false;
        }
    }
}
