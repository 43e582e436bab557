// Stand-in for Mono.Android's Android.OS: Bundle, Build, the main looper's message queue and handlers.
namespace Android.OS
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Android.Runtime;
    using AndroidStandIn;

    public interface IParcelable : IJavaObject
    {
    }

    public interface IBinder : IJavaObject
    {
    }

    internal sealed class Binder : Java.Lang.Object, IBinder
    {
    }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        private readonly Dictionary<string, object> values;
        public Bundle() => values = new Dictionary<string, object>();
        public Bundle(Bundle b) => values = new Dictionary<string, object>(b.values);
        public int Size() => values.Count;
        public bool IsEmpty => values.Count == 0;
        public ICollection<string> KeySet() => values.Keys.ToList();
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();

        public void PutAll(Bundle bundle)
        {
            foreach (var pair in bundle.values)
            {
                values[pair.Key] = pair.Value;
            }
        }

        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var value) ? Java.Lang.Boxed.Wrap(value) : null;
        public void PutString(string key, string value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutFloat(string key, float value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public string GetString(string key) => Typed<string>(key, null);
        public string GetString(string key, string defaultValue) => Typed(key, defaultValue) ?? defaultValue;
        public bool GetBoolean(string key) => Typed(key, false);
        public bool GetBoolean(string key, bool defaultValue) => Typed(key, defaultValue);
        public int GetInt(string key) => Typed(key, 0);
        public int GetInt(string key, int defaultValue) => Typed(key, defaultValue);
        public long GetLong(string key, long defaultValue) => Typed(key, defaultValue);
        public float GetFloat(string key, float defaultValue) => Typed(key, defaultValue);
        public double GetDouble(string key, double defaultValue) => Typed(key, defaultValue);
        public Java.Lang.Object GetParcelable(string key) => Typed<IParcelable>(key, null) as Java.Lang.Object;
        internal void Set(string key, object value) => values[key] = value;
        private T Typed<T>(string key, T defaultValue) => values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
    }

    public class Build : Java.Lang.Object
    {
        public static string Manufacturer => "StandIn";
        public static string Model => "StandIn Device";

        public class VERSION : Java.Lang.Object
        {
            public static BuildVersionCodes SdkInt => Device.SdkInt;
            /// <summary>
            /// Gives the SDK level as text, such as "30" for R, where Android gives the release
            /// version, such as "11".
            /// </summary>
            public static string Release => ((int)Device.SdkInt).ToString();
        }
    }

    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";
        public const string MediaMounted = "mounted";
        /// <summary>
        /// Always mounted, whereas Android reports the real state, such as removed or unmounted.
        /// </summary>
        public static string ExternalStorageState => MediaMounted;
    }

    internal static class SystemClock
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        internal static long UptimeMillis() => Clock.ElapsedMilliseconds;
    }

    public sealed class Message : Java.Lang.Object
    {
        public int What { get; set; }

        public int Arg1 { get; set; }

        public int Arg2 { get; set; }

        public Java.Lang.Object Obj { get; set; }

        public Handler Target { get; set; }

        internal Action Callback { get; set; }

        internal long When { get; set; }

        public static Message Obtain() => new Message();
    }

    /// <summary>A thread's message queue; the main looper's is the device's UI queue (run by <see cref="Device.RunPending"/>).</summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper current;
        private readonly List<Message> queue = new List<Message>();
        private long sequence;

        internal Looper()
        {
        }

        public static Looper MainLooper => Device.MainLooper;
        public static Looper MyLooper() => current;

        /// <summary>The thread this looper runs on (set when it first runs).</summary>
        internal int? ThreadId { get; private set; }

        internal bool IsCurrentThread => ThreadId == null || ThreadId == System.Threading.Thread.CurrentThread.ManagedThreadId;

        internal void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }

        internal void Bind()
        {
            current = this;
            ThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        internal void Enqueue(Message message, long uptimeMillis)
        {
            lock (queue)
            {
                message.When = uptimeMillis;
                var index = queue.FindIndex(m => m.When > uptimeMillis);
                queue.Insert(index < 0 ? queue.Count : index, message);
                sequence++;
                System.Threading.Monitor.PulseAll(queue);
            }
        }

        internal void Remove(Handler handler, Func<Message, bool> match)
        {
            lock (queue)
            {
                queue.RemoveAll(m => m.Target == handler && match(m));
            }
        }

        internal bool Has(Handler handler, Func<Message, bool> match)
        {
            lock (queue)
            {
                return queue.Any(m => m.Target == handler && match(m));
            }
        }

        /// <summary>Milliseconds until the next message is due (null when the queue is empty).</summary>
        internal long? NextDueIn()
        {
            lock (queue)
            {
                return queue.Count == 0 ? (long?)null : Math.Max(0, queue[0].When - SystemClock.UptimeMillis());
            }
        }

        /// <summary>Runs the first due message; false when none is due.</summary>
        internal bool RunOne()
        {
            Message next;
            lock (queue)
            {
                if (queue.Count == 0 || queue[0].When > SystemClock.UptimeMillis())
                {
                    return false;
                }

                next = queue[0];
                queue.RemoveAt(0);
            }

            if (next.Callback != null)
            {
                next.Callback();
            }
            else
            {
                next.Target?.DispatchMessage(next);
            }

            return true;
        }

        /// <summary>Blocks until a message may be due or the timeout passes.</summary>
        internal void WaitForWork(int timeoutMillis)
        {
            lock (queue)
            {
                var wait = queue.Count == 0 ? timeoutMillis : (int)Math.Min(timeoutMillis, Math.Max(0, queue[0].When - SystemClock.UptimeMillis()));
                if (wait > 0)
                {
                    System.Threading.Monitor.Wait(queue, wait);
                }
            }
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Action<Message> handler;

        /// <summary>
        /// A thread with no looper falls back to the main looper here, where Android throws because
        /// Looper.prepare was not called.
        /// </summary>
        public Handler() : this(Looper.MyLooper() ?? Looper.MainLooper)
        {
        }

        public Handler(Looper looper) => Looper = looper;

        public Handler(Action<Message> handler) : this()
        {
            this.handler = handler;
        }

        public Looper Looper { get; }

        public virtual void HandleMessage(Message msg) => handler?.Invoke(msg);
        public void DispatchMessage(Message msg) => HandleMessage(msg);
        public bool Post(Action action) => PostDelayed(action, 0);

        public bool PostDelayed(Action action, long delayMillis)
        {
            Looper.Enqueue(new Message { Target = this, Callback = action }, SystemClock.UptimeMillis() + Math.Max(0, delayMillis));
            return true;
        }

        public Message ObtainMessage(int what) => new Message { Target = this, What = what };
        public Message ObtainMessage(int what, Java.Lang.Object obj) => new Message { Target = this, What = what, Obj = obj };
        public bool SendMessage(Message msg) => SendMessageDelayed(msg, 0);

        public bool SendMessageDelayed(Message msg, long delayMillis)
        {
            msg.Target = this;
            Looper.Enqueue(msg, SystemClock.UptimeMillis() + Math.Max(0, delayMillis));
            return true;
        }

        public bool HasMessages(int what) => Looper.Has(this, m => m.Callback == null && m.What == what);

        public void RemoveMessages(int what) => Looper.Remove(this, m => m.Callback == null && m.What == what);
        /// <summary>
        /// The token is ignored and every message and callback of this handler is removed; Android
        /// removes only those whose Obj is the token, and removes all only when the token is null.
        /// </summary>
        public void RemoveCallbacksAndMessages(Java.Lang.Object token) => Looper.Remove(this, m => true);
    }
}
