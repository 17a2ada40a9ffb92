// The phone stand-in: the UI thread, as Android's main looper. One thread runs every UI action in order;
// MAUI's dispatcher, MainThread and `await` continuations started on it all post back to it.
using System.Collections.Concurrent;
using System.Diagnostics;
using Microsoft.Maui.Dispatching;

namespace Phone;

public sealed class Looper : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int busy, delayed, http;
    long lastWork = Stopwatch.GetTimestamp();

    // Uncaught exceptions of UI work (an Android app would crash): written to stderr and kept here.
    public List<Exception> Errors { get; } = new();

    public Looper()
    {
        thread = new Thread(Loop) { Name = "main", IsBackground = true };
        thread.Start();
        // Outgoing HTTP requests in flight count as work, so "idle" waits for the server's answers (listening adds
        // no tracing headers to the requests).
        DistributedContextPropagator.Current = DistributedContextPropagator.CreateNoOutputPropagator();
        ActivitySource.AddActivityListener(new ActivityListener
        {
            ShouldListenTo = s => s.Name == "System.Net.Http",
            Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
            ActivityStarted = _ => Interlocked.Increment(ref http),
            ActivityStopped = _ => { Interlocked.Decrement(ref http); Touch(); }
        });
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in queue.GetConsumingEnumerable())
        {
            Interlocked.Increment(ref busy);
            try { action(); }
            catch (Exception e)
            {
                lock (Errors) Errors.Add(e);
                Console.Error.WriteLine("[phone] uncaught: " + e);
            }
            finally { Interlocked.Decrement(ref busy); Touch(); }
        }
    }

    void Touch() => Interlocked.Exchange(ref lastWork, Stopwatch.GetTimestamp());

    public bool IsMainThread => Thread.CurrentThread == thread;

    // Runs the function on the UI thread and returns its result (inline when already there).
    public T Invoke<T>(Func<T> f)
    {
        if (IsMainThread) return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        queue.Add(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action a) => Invoke(() => { a(); return 0; });

    // Idle: nothing queued or running, no HTTP request out (on a slow line the user does not wait for answers), no
    // delayed work due soon, and quiet for `settle`.
    public bool IsIdle(TimeSpan settle) => queue.Count == 0 && busy == 0 && (http == 0 || Platform.Network?.Slow == true) && delayed == 0
        && Stopwatch.GetElapsedTime(Interlocked.Read(ref lastWork)) >= settle;

    public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    public IDispatcher GetForCurrentThread() => this;
    public bool IsDispatchRequired => !IsMainThread;
    public bool Dispatch(Action action) { queue.Add(action); return true; }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // Short delays (animations, UI settling) are part of the current work; long ones are timers.
        bool counts = delay < TimeSpan.FromSeconds(3);
        if (counts) Interlocked.Increment(ref delayed);
        Task.Delay(delay).ContinueWith(_ => queue.Add(() => { if (counts) Interlocked.Decrement(ref delayed); action(); }));
        return true;
    }

    // Work running outside the queue (an animation) keeps the phone busy while held.
    public void Hold(int n) => Interlocked.Add(ref delayed, n);

    public void Stop() => queue.CompleteAdding();

    public IDispatcherTimer CreateTimer() => new Timer(this);

    sealed class Timer(Looper looper) : IDispatcherTimer
    {
        System.Threading.Timer timer;
        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            Stop();
            var period = IsRepeating ? Interval : Timeout.InfiniteTimeSpan;
            timer = new System.Threading.Timer(_ => looper.Dispatch(() =>
            {
                if (timer == null) return;
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, period);
        }

        public void Stop()
        {
            timer?.Dispose();
            timer = null;
        }
    }
}
