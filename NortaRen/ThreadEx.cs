/*
 * Wraps a Thread with a name, a background flag, an STA apartment request, a chosen culture and a
 * pause/resume gate. Start stores a culture in ci and starts the thread, and the worker applies
 * that culture by calling UpdateCI itself. Pause blocks the caller on a manual-reset event until
 * Resume signals it. Abort only raises a flag that IsAlive reports, then opens that gate.
 */
using System.Globalization;
using System.Threading;

namespace NortaRen
{
    public sealed class ThreadEx
    {
        private ThreadEx() { }
        public ThreadEx(ParameterizedThreadStart func, string name = null, bool background = true)
        {
            InitData();

            // With a null delegate no Thread is created, and every later member does nothing or
            // returns its default.
            if (func != null)
            {
                thread = new Thread(func);
                UpdateParam(name, background);
            }
        }
        public ThreadEx(ThreadStart func, string name = null, bool background = true)
        {
            InitData();

            if (func != null)
            {
                thread = new Thread(func);
                UpdateParam(name, background);
            }
        }
        ~ThreadEx()
        {
            DeinitData();
        }

        #region === public property ===
        public CultureInfo CurrentCulture
        {
            get => thread?.CurrentCulture;
            set { if (thread != null) thread.CurrentCulture = value; }
        }
        public CultureInfo CurrentUICulture
        {
            get => thread?.CurrentUICulture;
            set { if (thread != null) thread.CurrentUICulture = value; }
        }
        public bool IsAlive
        {
            // Reports false as soon as Abort has been called, even while the thread is still
            // running.
            get => thread != null && thread.IsAlive && !bAbort;
        }
        public string Name
        {
            get => thread != null ? thread.Name : string.Empty;
            set { if (thread != null) thread.Name = value ?? string.Empty; }
        }
        #endregion === public property ===

        #region === public ===
        public void UpdateCI()
        {
            // Sets the culture of the calling thread, not of the wrapped one, and does nothing
            // until Start has set ci.
            if (ci != null)
            {
                Thread.CurrentThread.CurrentCulture = ci;
                Thread.CurrentThread.CurrentUICulture = ci;
            }
        }
        public static void Sleep(int ms)
        {
            Thread.Sleep(ms);
        }
        public void Start(object obj = null)
        {
            Start(null, obj);
        }
        public void Start(CultureInfo info, object obj = null)
        {
            if (thread == null)
                return;

            ci = info ?? GetRegionSet();

            // A Thread can be started only once, so a second Start throws ThreadStateException.
            // Passing obj to a thread built from a ThreadStart throws InvalidOperationException.
            if (obj != null)
                thread?.Start(obj);
            else
                thread?.Start();
        }
        public void Join()
        {
            thread?.Join();
        }
        public void Abort()
        {
            if (thread != null && thread.IsAlive)
            {
                // The underlying Thread keeps running until its delegate returns. Resume is called
                // so that a worker waiting in Pause wakes up and can check IsAlive.
                bAbort = true;
                Resume();
            }
        }
        public void Pause()
        {
            // The event starts unsignaled, so the caller waits until Resume is called, and Reset
            // then rearms it so the next Pause blocks again. A Resume made before Pause lets that
            // Pause return at once.
            try { processReady.WaitOne(); processReady.Reset(); } catch { }
        }
        public void Resume()
        {
            try { processReady.Set(); } catch { }
        }
        #endregion === public ===

        #region === private ===
        private void InitData()
        {
        }
        private void DeinitData()
        {
        }
        private void UpdateParam(string name, bool background)
        {
            if (thread == null)
                return;

            Name = name ?? (string.Format("No Name: {0}", thread.GetHashCode()));
            thread.IsBackground = background;
            // The apartment state is requested while the thread is still unstarted, which is the
            // only time it can change.
            thread.TrySetApartmentState(ApartmentState.STA);
        }
        private CultureInfo GetRegionSet()
        {
            // NumberNegativePattern 1 writes negative numbers with a leading minus, as in -1.5.
            return new CultureInfo("en-US")
            {
                NumberFormat =
                {
                    NumberDecimalSeparator = ".",
                    NumberGroupSeparator = ",",
                    NegativeSign = "-",
                    NumberNegativePattern = 1
                },
                DateTimeFormat =
                {
                    DateSeparator = "/",
                    TimeSeparator = ":"
                }
            };
        }
        #endregion === private ===

        #region === protected ===
        private Thread thread;
        private bool bAbort;
        private readonly ManualResetEvent processReady = new ManualResetEvent(false);
        private CultureInfo ci;
        #endregion === protected ===
    }
}
