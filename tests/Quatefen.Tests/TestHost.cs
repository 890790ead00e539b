using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Quatefen.Host;
using Quatefen.Models;
using Quatefen.ViewModels;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quatefen.Tests
{
    /// <summary>
    /// Starts, once for the test run, the web-service replacement on 127.0.0.1 (BASE_URL points the
    /// app at it) and the stand-in platform's main loop, with the app's files in a new folder.
    /// </summary>
    static class TestHost
    {
        static WebApplication web;
        static int port;
        static readonly StringBuilder output = new StringBuilder();

        [ModuleInitializer]
        internal static void Init()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("quatefen-tests").FullName);
            StartWeb().Wait();
            Environment.SetEnvironmentVariable("BASE_URL", "http://127.0.0.1:" + port);
            Console.SetOut(TextWriter.Synchronized(new StringWriter(output)));
            Host.Host.Init();
            new Thread(Host.Host.Loop.Run) { IsBackground = true }.Start();
        }

        static async Task StartWeb()
        {
            web = WebService.DrugService.Create("http://127.0.0.1:" + port, Path.Combine(AppContext.BaseDirectory, "data.json"));
            await web.StartAsync();
            port = new Uri(web.Urls.First()).Port;
        }

        /// <summary>
        /// Runs the action with the web service stopped, then starts it again with its data file's
        /// data.
        /// </summary>
        public static async Task Offline(Func<Task> action)
        {
            await web.StopAsync();
            await web.DisposeAsync();
            try
            {
                await action();
            }
            finally
            {
                await StartWeb();
            }
        }

        /// <summary>
        /// What the app wrote to the console (toasts, loading messages, shares) since the last call.
        /// </summary>
        public static string TakeOutput()
        {
            lock (output)
            {
                string said = output.ToString();
                output.Clear();
                return said;
            }
        }

        static readonly TimeSpan patience = TimeSpan.FromSeconds(20);

        public static Task<T> OnLoop<T>(Func<Task<T>> function) => Host.Host.Loop.Invoke(function).WaitAsync(patience);
        public static Task<T> OnLoop<T>(Func<T> function) => Host.Host.Loop.Invoke(function).WaitAsync(patience);
        public static Task OnLoop(Func<Task> function) => Host.Host.Loop.Invoke(function).WaitAsync(patience);
        public static Task OnLoop(Action action) => OnLoop(() => { action(); return true; });

        /// <summary>
        /// Flips a drug's bookmark and waits for the save that the setter starts.
        /// </summary>
        public static async Task Bookmark(Drug drug, bool bookmarked)
        {
            var saved = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            drug.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(Drug.IsBookmarked)) saved.TrySetResult(true); };
            await OnLoop(() => { drug.IsBookmarked = bookmarked; });
            await saved.Task.WaitAsync(patience);
        }

        /// <summary>
        /// Waits, checking on the main loop, until the condition holds.
        /// </summary>
        public static Task Until(Func<bool> condition, string what = "the condition") => UntilAsync(() => Task.FromResult(condition()), what);

        public static async Task UntilAsync(Func<Task<bool>> condition, string what = "the condition")
        {
            for (int i = 0; i < 500; i++)
            {
                if (await OnLoop(condition))
                    return;
                await Task.Delay(20);
            }
            throw new TimeoutException("timed out waiting for " + what);
        }

        static MainPage launched;

        /// <summary>
        /// Starts the app as the host does, and waits for the Home tab's first load. The MainPage
        /// of the app before leaves the app links to this one, as there is only one on a device.
        /// </summary>
        public static async Task<MainPage> Launch()
        {
            MainPage main = await OnLoop(() =>
            {
                if (launched != null)
                {
                    MessagingCenter.Unsubscribe<App, string>(launched, "system");
                    foreach (string message in new[] { "cat", "subcat", "drug" })
                        MessagingCenter.Unsubscribe<App, string[]>(launched, message);
                }
                return launched = (MainPage)Host.Host.Launch().MainPage;
            });
            await Until(() => !main.Shown(0).ViewModel<BaseViewModel>().IsBusy, "the Home tab's systems");
            return main;
        }

        public static NavigationPage Tab(this MainPage main, int index) => (NavigationPage)main.Children[index];

        public static Page Shown(this MainPage main, int tab) => main.Tab(tab).CurrentPage;

        public static T ViewModel<T>(this Page page) => (T)page.BindingContext;

        /// <summary>
        /// Waits until the tab shows a page of type T, and gives it.
        /// </summary>
        public static async Task<T> WaitFor<T>(this MainPage main, int tab) where T : Page
        {
            await Until(() => main.Shown(tab) is T, typeof(T).Name);
            return (T)main.Shown(tab);
        }

        /// <summary>
        /// Taps a row of the page's first list, as a user's finger does.
        /// </summary>
        public static Task TapRow(this Page page, int row, int list = 0)
            => OnLoop(() => Lists(page).ElementAt(list).NotifyRowTapped(row));

        static IEnumerable<ListView> Lists(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(child => (child is ListView list) ? new[] { list } : Lists(child));

        public static Task Run(Command command, object parameter = null) => OnLoop(() => command.Execute(parameter));

        /// <summary>
        /// Opens an app link as the host does.
        /// </summary>
        public static Task OpenLink(string link) => OnLoop(() => Host.Host.OpenLink(link));
    }
}
