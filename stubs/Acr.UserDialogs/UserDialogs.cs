// Stand-in for the Acr.UserDialogs package, which no registry here serves. It stands in for the
// device's dialogs: a toast or a loading message is written to the console. Only the members the
// app calls.
using System;
using System.Drawing;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Toast(ToastConfig config);
        IDisposable Loading(string title);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleDialogs();
    }

    /// <summary>
    /// A line of console text has no duration or colours, so their setters change nothing.
    /// </summary>
    public class ToastConfig
    {
        public string Message { get; }

        public ToastConfig(string message) { Message = message; }

        public ToastConfig SetDuration(int millis) => this;
        public ToastConfig SetBackgroundColor(Color color) => this;
        public ToastConfig SetMessageTextColor(Color color) => this;
    }

    class ConsoleDialogs : IUserDialogs
    {
        public void Toast(ToastConfig config) => Console.WriteLine("Toast: " + config.Message);

        public IDisposable Loading(string title)
        {
            Console.WriteLine("Loading: " + title);
            return new Done(title);
        }

        class Done : IDisposable
        {
            readonly string title;
            public Done(string title) { this.title = title; }
            public void Dispose() => Console.WriteLine("Loaded: " + title);
        }
    }
}
