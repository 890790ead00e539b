// Stand-in for Xamarin.Essentials: the served 1.8.1 netstandard build is a reference assembly whose
// SecureStorage and Share throw. SecureStorage keeps its entries in a file under
// LocalApplicationData (one "key<TAB>base64 value" line each), standing in for the device's
// keystore; Share stands in for the device's share sheet by writing what it was given to the
// console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class SecureStorage
    {
        static readonly object gate = new object();
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "securestorage.txt");

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('\t')).Where(p => p.Length == 2)
                .ToDictionary(p => p[0], p => Encoding.UTF8.GetString(Convert.FromBase64String(p[1])))
            : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> entries)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, entries.Select(p => p.Key + "\t" + Convert.ToBase64String(Encoding.UTF8.GetBytes(p.Value))));
        }

        public static Task<string> GetAsync(string key)
        {
            lock (gate)
                return Task.FromResult(Read().TryGetValue(key, out string value) ? value : null);
        }

        public static Task SetAsync(string key, string value)
        {
            lock (gate)
            {
                var entries = Read();
                entries[key] = value;
                Write(entries);
            }
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            lock (gate)
            {
                var entries = Read();
                bool removed = entries.Remove(key);
                Write(entries);
                return removed;
            }
        }

        public static void RemoveAll()
        {
            lock (gate)
                Write(new Dictionary<string, string>());
        }
    }

    public static class Share
    {
        public static Task RequestAsync(string text, string title)
        {
            Console.WriteLine($"Share: {title}: {text}");
            return Task.CompletedTask;
        }
    }
}
