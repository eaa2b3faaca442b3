// Stand-in for the Windows head's UI thread (WinUI DispatcherQueue): one thread runs queued work; awaits come back to it.
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;

namespace Head
{
    public sealed class UiLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> _queue = new();
        Thread _thread;
        volatile bool _busy;
        volatile bool _stopped;

        public bool IsUiThread => Thread.CurrentThread == _thread;

        public bool Post(Action action)
        {
            try { _queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            using var done = new ManualResetEventSlim();
            Exception error = null;
            if (!Post(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } }))
                throw new InvalidOperationException("The UI thread has ended.");
            done.Wait();
            if (error != null) ExceptionDispatchInfo.Throw(error);
        }

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs queued work on the calling thread until Stop; calls idle whenever the queue runs empty.</summary>
        public void Run(Action idle)
        {
            _thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                _busy = true;
                try { action(); }
                catch (Exception e)
                {
                    // On Windows such an exception ends the app; here the app's unhandled-exception hook sees it and the loop goes on.
                    Console.WriteLine("[head] unhandled exception on the UI thread: " + e);
                    ExceptionHandling.RaiseAppDomainUnhandledExceptionEvent(e);
                }
                if (_stopped) break;
                if (_queue.Count == 0)
                {
                    try { idle(); }
                    catch (Exception e) { Console.WriteLine("[head] screen failed: " + e); }
                }
                _busy = false;
            }
        }

        public void Stop()
        {
            _stopped = true;
            _queue.CompleteAdding();
        }

        /// <summary>Blocks the caller until the UI thread has had nothing to do for a moment.</summary>
        public void WaitIdle()
        {
            for (var quiet = 0; quiet < 3 && !_stopped; )
            {
                Thread.Sleep(20);
                quiet = _queue.Count == 0 && !_busy ? quiet + 1 : 0;
            }
        }
    }
}
