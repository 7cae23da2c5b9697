using System;

namespace Selvavan.Antenno.Mobile.Shared.Utilities
{
    /// <summary>
    /// Runs the first action given to Execute at once and drops any other that comes within the
    /// window after it.
    /// </summary>
    public class FirstOnlyThrottle
    {
        private readonly TimeSpan _window;
        private DateTime _lastRun = DateTime.MinValue;

        public FirstOnlyThrottle(int milliseconds)
        {
            _window = TimeSpan.FromMilliseconds(milliseconds);
        }

        public void Execute(Action action)
        {
            var now = DateTime.UtcNow;
            if (now - _lastRun < _window)
                return;

            _lastRun = now;
            action();
        }
    }
}
