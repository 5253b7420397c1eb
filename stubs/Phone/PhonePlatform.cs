// Stand-in for the phone's Xamarin.Forms platform part (what Forms.Init and the Android renderers
// give on a phone): RuntimePlatform "Android", phone idiom, one main thread that runs
// BeginInvokeOnMainThread work and StartTimer ticks, named font sizes and the system resources.
// It draws nothing: the phone stand-in prints the screen as text.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public class PhonePlatform : IPlatformServices
    {
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly List<Timer> timers = new List<Timer>();
        private Thread mainThread;

        /// <summary>
        /// Makes the calling thread the main thread and gives Forms this platform.
        /// </summary>
        public static PhonePlatform Init()
        {
            // DependencyService scans the loaded assemblies once: the XAML loader must be among them.
            Assembly.Load(typeof(Xamarin.Forms.Xaml.Extensions).Assembly.GetName());
            var platform = new PhonePlatform { mainThread = Thread.CurrentThread };
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext(platform));
            Device.PlatformServices = platform;
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            return platform;
        }

        /// <summary>
        /// Runs main-thread work until the deadline; an error in one piece is printed, not fatal.
        /// </summary>
        public void Pump(TimeSpan duration)
        {
            DateTime end = DateTime.UtcNow + duration;
            TimeSpan left;
            while ((left = end - DateTime.UtcNow) > TimeSpan.Zero)
            {
                if (queue.TryTake(out Action action, left))
                    Run(action);
            }
        }

        /// <summary>
        /// Runs main-thread work until none has come for a moment (at most a few seconds).
        /// </summary>
        public void Settle()
        {
            DateTime end = DateTime.UtcNow.AddSeconds(3);
            while (DateTime.UtcNow < end && queue.TryTake(out Action action, 150))
                Run(action);
        }

        private static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[main thread] " + e);
            }
        }

        public bool IsInvokeRequired => Thread.CurrentThread != mainThread;

        public string RuntimePlatform => Device.Android;

        /// <summary>
        /// Always Light in this stub, whereas Xamarin.Forms on Android reports the device's light
        /// or dark setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => queue.Add(action);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => BeginInvokeOnMainThread(() =>
            {
                if (!callback())
                    lock (timers) { timer.Dispose(); timers.Remove(timer); }
            }), null, interval, interval);
            lock (timers) timers.Add(timer);
        }

        public Ticker CreateTicker() => new MainThreadTicker(this);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
        {
            using (MD5 md5 = MD5.Create())
                return Convert.ToHexString(md5.ComputeHash(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        }

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small:
                case NamedSize.Caption: return 12;
                case NamedSize.Large: return 18;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 20;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        /// <summary>
        /// Null in this stub, whereas Xamarin.Forms on Android returns the application's isolated
        /// storage.
        /// </summary>
        public IIsolatedStorageFile GetUserStoreForApplication() => null;

        /// <summary>
        /// Only prints the URI in this stub; on Android, Xamarin.Forms opens it with the system
        /// viewer.
        /// </summary>
        public void OpenUriAction(Uri uri) => Console.WriteLine("[open] {0}", uri);

        public void QuitApplication()
        {
        }

        /// <summary>
        /// Always a zero size in this stub, whereas Android measures the element's native view.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(Size.Zero);

        private class MainThreadContext : SynchronizationContext
        {
            private readonly PhonePlatform platform;

            public MainThreadContext(PhonePlatform platform)
            {
                this.platform = platform;
            }

            public override void Post(SendOrPostCallback d, object state) => platform.BeginInvokeOnMainThread(() => d(state));
        }

        private class MainThreadTicker : Ticker
        {
            private readonly PhonePlatform platform;
            private bool enabled;

            public MainThreadTicker(PhonePlatform platform)
            {
                this.platform = platform;
            }

            protected override void EnableTimer()
            {
                enabled = true;
                platform.StartTimer(TimeSpan.FromMilliseconds(16), () => { if (enabled) SendSignals(); return enabled; });
            }

            protected override void DisableTimer() => enabled = false;
        }

        private class SystemResources : ISystemResourcesProvider
        {
            /// <summary>
            /// Empty in this stub, unlike Xamarin.Forms on Android, whose provider fills the
            /// Device.Styles entries.
            /// </summary>
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }
    }
}
