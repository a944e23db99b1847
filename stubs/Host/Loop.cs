// Stand-in for Android and MAUI's platform layer: the UI thread (a one-thread message loop) and its dispatcher.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace Host;

/// <summary>The UI thread: runs posted work one item at a time on the thread that called Run.</summary>
sealed class MainLoop : SynchronizationContext
{
    readonly BlockingCollection<(SendOrPostCallback cb, object st)> _q = new();
    int _thread = -1;
    bool _done;

    /// <summary>How many work items have run; the host watches it to tell when the app is idle.</summary>
    public long Executed { get; private set; }
    public bool IsOnLoop => Environment.CurrentManagedThreadId == _thread;

    public override void Post(SendOrPostCallback d, object state) => _q.Add((d, state));
    public void Post(Action a) => Post(_ => a(), null);

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsOnLoop) { d(state); return; }
        using var done = new ManualResetEventSlim();
        Exception ex = null;
        Post(_ => { try { d(state); } catch (Exception e) { ex = e; } finally { done.Set(); } }, null);
        done.Wait();
        if (ex != null) throw ex;
    }

    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Pumps on the calling thread until body's task ends; exceptions in work items are printed.</summary>
    public void Run(Func<Task> body)
    {
        _thread = Environment.CurrentManagedThreadId;
        SetSynchronizationContext(this);
        Task task = null;
        Post(() => { task = body(); task.ContinueWith(_ => { _done = true; Post(() => { }); }, TaskScheduler.Default); });
        foreach (var (cb, st) in _q.GetConsumingEnumerable())
        {
            Executed++;
            try { cb(st); }
            catch (Exception e) { Console.WriteLine("UNHANDLED: " + e); }
            if (_done) break;
        }
        task.GetAwaiter().GetResult();
    }
}

sealed class LoopDispatcher : IDispatcher
{
    readonly MainLoop _loop;
    public LoopDispatcher(MainLoop loop) => _loop = loop;
    public bool IsDispatchRequired => !_loop.IsOnLoop;
    public bool Dispatch(Action action) { _loop.Post(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => _loop.Post(action), TaskScheduler.Default);
        return true;
    }
    public IDispatcherTimer CreateTimer() => new LoopTimer(this);
}

sealed class LoopTimer : IDispatcherTimer
{
    readonly LoopDispatcher _d;
    Timer _t;
    public LoopTimer(LoopDispatcher d) => _d = d;
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => _t != null;
    public event EventHandler Tick;

    public void Start()
    {
        if (_t != null) return;
        Timer t = null;
        t = _t = new Timer(_ => _d.Dispatch(() =>
        {
            if (_t != t) return;
            if (!IsRepeating) Stop();
            Tick?.Invoke(this, EventArgs.Empty);
        }));
        t.Change(Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }

    public void Stop() { _t?.Dispose(); _t = null; }
}

sealed class LoopDispatcherProvider : IDispatcherProvider
{
    readonly LoopDispatcher _d;
    public LoopDispatcherProvider(MainLoop loop) => _d = new LoopDispatcher(loop);
    // The same dispatcher for every thread: the app's background callbacks dispatch to the UI thread.
    public IDispatcher GetForCurrentThread() => _d;
}
