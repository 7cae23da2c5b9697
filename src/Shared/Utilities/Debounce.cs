using System;
using System.Threading;
using System.Threading.Tasks;

namespace Selvavan.Antenno.Mobile.Shared.Utilities
{
    /// <summary>
    /// Runs only the last action given to Execute, once no other call has come for the given number
    /// of seconds. The action runs on a thread-pool thread.
    /// </summary>
    public class Debounce
    {
        private readonly int _seconds;
        private int _lastCall;

        public Debounce(int seconds)
        {
            _seconds = seconds;
        }

        public void Execute(Action action)
        {
            var call = Interlocked.Increment(ref _lastCall);
            Task.Delay(TimeSpan.FromSeconds(_seconds)).ContinueWith(_ =>
            {
                if (call == _lastCall)
                    action();
            });
        }
    }
}
