// Stand-in for the Windows head's MAUI dispatcher: Dispatch, DispatchDelayed and timers all run on the head's UI thread.
using Microsoft.Maui.Dispatching;

namespace Head
{
    /// <summary>
    /// Unlike MAUI on Windows, GetForCurrentThread never returns null on a thread without a
    /// dispatcher queue, and a running timer keeps the period it started with even if Interval
    /// changes.
    /// </summary>
    public sealed class HeadDispatcher : IDispatcher, IDispatcherProvider
    {
        readonly UiLoop _loop;

        public HeadDispatcher(UiLoop loop) => _loop = loop;

        public bool IsDispatchRequired => !_loop.IsUiThread;

        public bool Dispatch(Action action) => _loop.Post(action);

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => _loop.Post(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new HeadTimer(_loop);

        // One UI thread serves the whole program, so every thread gets its dispatcher.
        public IDispatcher GetForCurrentThread() => this;

        sealed class HeadTimer : IDispatcherTimer
        {
            readonly UiLoop _loop;
            Timer _timer;

            public HeadTimer(UiLoop loop) => _loop = loop;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning { get; private set; }
            public event EventHandler Tick;

            public void Start()
            {
                if (IsRunning) return;
                IsRunning = true;
                var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
                _timer = new Timer(_ => _loop.Post(Fire), null, period, period);
            }

            public void Stop()
            {
                IsRunning = false;
                _timer?.Dispose();
                _timer = null;
            }

            void Fire()
            {
                if (!IsRunning) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
