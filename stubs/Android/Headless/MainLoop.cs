// Part of the headless phone (stand-in for Android's main thread and its Looper): a
// SynchronizationContext bound to one thread. Device.BeginInvokeOnMainThread, Device.StartTimer,
// the system's activity starts and every `await` in the app's handlers come back to it.
// It tells, without timing, when the app has finished what a touch started ("idle"):
// - the queue is empty;
// - no more async void methods run than there are things waiting for the person (an open alert or
//   popup): the compiler calls OperationStarted/OperationCompleted for each async void method
//   started on this context;
// - no machine work started on the main thread is still under way: Task.Delay, Task.Run and the
//   async methods of the libraries (the database driver's I/O), as the runtime's own task events
//   (TplEventSource, TraceOperationBegin/End) report them. The app's own async methods are not
//   counted: they wait either on such work or on the person. Work that ends on another thread
//   stays counted until that thread posts (the awaiting continuation is posted right after the
//   end is reported), so the loop never sees a moment between the two; work that nothing on the
//   loop awaits posts nothing, and is let go once its thread has had 50 ms for it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Headless
{
    public sealed class MainLoop : SynchronizationContext
    {
        readonly object gate = new object();
        readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
        readonly ConcurrentDictionary<int, string> work = new ConcurrentDictionary<int, string>();
        readonly ConcurrentDictionary<int, KeyValuePair<int, long>> ended = new ConcurrentDictionary<int, KeyValuePair<int, long>>();
        static readonly long Grace = Stopwatch.Frequency / 20;
        int operations;
        // Created with the first loop, before any app code runs; it lives as long as the process.
        static readonly TaskEvents taskEvents = new TaskEvents();

        MainLoop(Thread thread)
        {
            Thread = thread;
        }

        /// <summary>The main thread's loop; replaced by Bind.</summary>
        public static new MainLoop Current { get; private set; }

        /// <summary>How many things wait for the person: the open alerts and popups.</summary>
        public static Func<int> WaitingForPerson { get; set; } = () => Display.Dialogs.Count + Xamarin.CommunityToolkit.UI.Views.Popup.Open.Count;

        /// <summary>Whether an async method's state machine is the app's own code (not counted as machine work); set by the phone.</summary>
        public static Func<Type, bool> IsAppCode { get; set; } = type => false;

        /// <summary>Called with each exception the app throws on the loop (the loop goes on).</summary>
        public static Action<Exception> Crashed { get; set; }

        public Thread Thread { get; }

        public bool IsInvokeRequired => Thread.CurrentThread != Thread;

        /// <summary>Async void methods started on the loop and not yet finished.</summary>
        public int Operations => Volatile.Read(ref operations);

        /// <summary>Machine work started on the main thread and still under way (Task.Delay, Task.Run, library async methods).</summary>
        public IReadOnlyCollection<string> Work => work.Values.ToList();

        /// <summary>
        /// A new loop on the calling thread, which becomes the main thread. Work posted to an earlier
        /// loop stays there and never runs.
        /// </summary>
        public static MainLoop Bind()
        {
            var loop = new MainLoop(Thread.CurrentThread);
            Current = loop;
            SetSynchronizationContext(loop);
            return loop;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                if (IsInvokeRequired)
                    foreach (var end in ended.Where(end => end.Value.Key == Environment.CurrentManagedThreadId).ToList())
                        ended.TryRemove(end.Key, out _);
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsInvokeRequired)
            {
                d(state);
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
            if (error != null)
                throw new TargetInvocationException(error);
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
            lock (gate)
                Monitor.PulseAll(gate);
        }

        public override SynchronizationContext CreateCopy() => this;

        void WorkStarted(int id, string name) => work[id] = name;

        void WorkEnded(int id)
        {
            if (!work.TryRemove(id, out _))
                return;
            lock (gate)
            {
                // On the main thread its continuation runs inline; elsewhere it is posted next.
                if (IsInvokeRequired)
                    ended[id] = new KeyValuePair<int, long>(Environment.CurrentManagedThreadId, Stopwatch.GetTimestamp());
                Monitor.PulseAll(gate);
            }
        }

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>No async void method runs besides those waiting for the person, and no machine work is under way.</summary>
        public bool Settled => Operations <= WaitingForPerson() && work.IsEmpty && ended.IsEmpty;

        /// <summary>Pumps until idle; false if still busy after the limit.</summary>
        public bool RunUntilIdle(TimeSpan limit) => RunUntil(() => Settled, limit);

        /// <summary>
        /// Runs queued work on the calling thread (the main thread) until the queue is empty and
        /// done() holds, waiting for posts and finished operations in between; false if the limit
        /// passes first.
        /// </summary>
        public bool RunUntil(Func<bool> done, TimeSpan limit)
        {
            var clock = Stopwatch.StartNew();
            while (true)
            {
                KeyValuePair<SendOrPostCallback, object> item;
                lock (gate)
                {
                    var left = limit - clock.Elapsed;
                    if (queue.Count == 0)
                    {
                        foreach (var end in ended.Where(end => Stopwatch.GetTimestamp() - end.Value.Value > Grace).ToList())
                            ended.TryRemove(end.Key, out _);
                        if (done())
                            return true;
                        if (left <= TimeSpan.Zero)
                            return false;
                        Monitor.Wait(gate, ended.IsEmpty ? left : TimeSpan.FromMilliseconds(10));
                        continue;
                    }
                    if (left <= TimeSpan.Zero)
                        return false;
                    item = queue.Dequeue();
                }
                Run(() => item.Key(item.Value));
            }
        }

        /// <summary>Runs app code on the loop's thread; an exception it throws is reported, not rethrown.</summary>
        public void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
                    e = e.InnerException;
                if (Crashed != null)
                    Crashed(e);
                else
                    Console.WriteLine("CRASH " + e.GetType().FullName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Listens to the runtime's task events: an operation that begins on the main thread is
        /// machine work until it ends, unless it is the app's own async method or a library's
        /// endless background loop.
        /// </summary>
        sealed class TaskEvents : EventListener
        {
            protected override void OnEventSourceCreated(EventSource source)
            {
                // Keyword AsyncCausalityOperation: TraceOperationBegin/TraceOperationEnd.
                if (source.Name == "System.Threading.Tasks.TplEventSource")
                    EnableEvents(source, EventLevel.Informational, (EventKeywords)8);
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                var loop = Current;
                if (loop == null || e.Payload == null || e.Payload.Count < 2)
                    return;
                if (e.EventName == "TraceOperationBegin")
                {
                    if (Thread.CurrentThread != loop.Thread)
                        return;
                    string name = e.Payload[1] as string ?? "";
                    if (IsMachineWork(name))
                        loop.WorkStarted((int)e.Payload[0], name);
                }
                else if (e.EventName == "TraceOperationEnd")
                    loop.WorkEnded((int)e.Payload[0]);
            }

            static bool IsMachineWork(string name)
            {
                if (name == "Task.Delay" || name.StartsWith("Task: ", StringComparison.Ordinal))
                    return true;
                if (!name.StartsWith("Async: ", StringComparison.Ordinal))
                    return false;
                // MySqlConnector's connection pool reaper loops for the life of the process.
                if (name.Contains("<StartReaperTask>"))
                    return false;
                var machine = StateMachine();
                return machine == null || !IsAppCode(machine);
            }

            /// <summary>The async method being boxed: the innermost MoveNext of a state machine on the stack.</summary>
            static Type StateMachine()
            {
                foreach (var frame in new StackTrace(false).GetFrames())
                {
                    var method = frame.GetMethod();
                    var type = method?.DeclaringType;
                    if (method?.Name == "MoveNext" && type != null && typeof(IAsyncStateMachine).IsAssignableFrom(type))
                        return type;
                }
                return null;
            }
        }
    }
}
