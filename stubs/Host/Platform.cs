// Stand-in for the device's platform (no phone platform and no Xamarin.Forms desktop back-end runs
// here): a main loop, the platform services that Xamarin.Forms asks of a platform, and the page
// events that a platform's renderers send. It draws nothing.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Quatefen.Host
{
    /// <summary>
    /// The platform's main thread: runs what is posted to it, one action at a time, and is the
    /// SynchronizationContext of what runs there, so awaits come back to it.
    /// </summary>
    public class MainLoop : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        public Thread Thread { get; private set; }

        public void Post(Action action) => queue.Add(action);

        public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));

        public void Stop() => queue.CompleteAdding();

        public void Run()
        {
            Thread = Thread.CurrentThread;
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Unhandled: " + e);
                }
            }
        }

        /// <summary>
        /// Runs the function on the loop and gives its result.
        /// </summary>
        public Task<T> Invoke<T>(Func<Task<T>> function)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async () =>
            {
                try
                {
                    done.SetResult(await function());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public Task Invoke(Func<Task> function) => Invoke(async () => { await function(); return true; });

        public Task<T> Invoke<T>(Func<T> function) => Invoke(() => Task.FromResult(function()));
    }

    class PlatformServices : IPlatformServices
    {
        readonly MainLoop loop;

        public PlatformServices(MainLoop loop) { this.loop = loop; }

        public bool IsInvokeRequired => Thread.CurrentThread != loop.Thread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

        public void BeginInvokeOnMainThread(Action action) => loop.Post(action);

        public Ticker CreateTicker() => new LoopTicker(loop);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input)
            => BitConverter.ToString(MD5.HashData(Encoding.UTF8.GetBytes(input))).Replace("-", "").ToLowerInvariant();

        public Color GetNamedColor(string name) => Color.Default;

        /// <summary>
        /// Android's text sizes in its scale-independent pixels.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: case NamedSize.Caption: return 12;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Header: return 19;
                case NamedSize.Title: return 24;
                default: return 14;
            }
        }

        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            using (var client = new HttpClient())
                return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore();

        public void OpenUriAction(Uri uri) => Console.WriteLine("Open: " + uri);

        public void QuitApplication() => loop.Stop();

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => loop.Post(() =>
            {
                if (!callback())
                    timer.Dispose();
            }), null, interval, interval);
        }
    }

    /// <summary>
    /// The app's own store (UriImageSource keeps its image cache there): a folder under
    /// LocalApplicationData.
    /// </summary>
    class AppStore : IIsolatedStorageFile
    {
        static string Full(string path) => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "store", path);

        public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

        public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

        public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

        public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

        public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            => Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
    }

    class LoopTicker : Ticker
    {
        readonly MainLoop loop;
        Timer timer;

        public LoopTicker(MainLoop loop) { this.loop = loop; }

        protected override void EnableTimer() => timer = new Timer(_ => loop.Post(() => SendSignals()), null, 0, 16);

        protected override void DisableTimer()
        {
            timer?.Dispose();
            timer = null;
        }
    }

    public class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }

    public static class Host
    {
        public static MainLoop Loop { get; } = new MainLoop();

        /// <summary>
        /// What a platform's Forms.Init does: the platform services and the system resources.
        /// </summary>
        public static void Init()
        {
            Device.PlatformServices = new PlatformServices(Loop);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
        }

        /// <summary>
        /// Creates the app and shows its MainPage, as a platform's activity does; call it on the loop.
        /// </summary>
        public static App Launch()
        {
            var app = new App();
            app.PageAppearing += (sender, page) =>
            {
                if (page is ContentPage)
                    Console.WriteLine("Page: " + page.Title);
            };
            Follow(app.MainPage);
            app.SendStart();
            app.MainPage.SendAppearing();
            return app;
        }

        /// <summary>
        /// Sends Disappearing and Appearing when the selected tab changes and when a page is pushed
        /// or popped on a tab that is shown, as the platform's renderers do.
        /// </summary>
        static void Follow(Page page)
        {
            if (page is TabbedPage tabs)
            {
                Page shown = tabs.CurrentPage;
                tabs.CurrentPageChanged += (sender, e) =>
                {
                    shown?.SendDisappearing();
                    shown = tabs.CurrentPage;
                    shown?.SendAppearing();
                };
                foreach (Page child in tabs.Children)
                    Follow(child);
            }
            else if (page is NavigationPage nav)
            {
                bool Shown() => !(nav.Parent is TabbedPage parent) || parent.CurrentPage == nav;
                nav.Pushed += (sender, e) =>
                {
                    if (!Shown()) return;
                    var stack = nav.Navigation.NavigationStack;
                    if (stack.Count > 1)
                        stack[stack.Count - 2].SendDisappearing();
                    e.Page.SendAppearing();
                };
                nav.Popped += (sender, e) =>
                {
                    if (!Shown()) return;
                    e.Page.SendDisappearing();
                    nav.CurrentPage.SendAppearing();
                };
            }
        }

        /// <summary>
        /// Hands an app link to the app, as the platform does when a link opens it.
        /// </summary>
        public static void OpenLink(string link)
        {
            if (Uri.TryCreate(link.Trim(), UriKind.Absolute, out Uri uri))
                Application.Current.SendOnAppLinkRequestReceived(uri);
            else
                Console.WriteLine("Not a link: " + link);
        }
    }
}
