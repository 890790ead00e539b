// Stand-in for the device: starts the app on the stand-in platform and hands it each app link,
// given as an argument or typed on a line of standard input; a line "back" presses the device's
// back button. It ends when standard input does.
using System;
using System.Threading;

namespace Quatefen.Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Host.Init();
            App app = null;
            Host.Loop.Post(() =>
            {
                app = Host.Launch();
                foreach (string link in args)
                    Host.OpenLink(link);
            });
            new Thread(() =>
            {
                for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
                {
                    string link = line;
                    if (link.Trim() == "back")
                        Host.Loop.Post(() => app.MainPage.SendBackButtonPressed());
                    else if (link.Trim() != "")
                        Host.Loop.Post(() => Host.OpenLink(link));
                }
                Host.Loop.Stop();
            }) { IsBackground = true }.Start();
            Host.Loop.Run();
        }
    }
}
