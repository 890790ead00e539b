// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which no registry here serves.
// Only the members the app calls: CrossSettings.Current and the int GetValueOrDefault and
// AddOrUpdateValue. Values are kept as "key=value" lines in a file under LocalApplicationData, so
// they are still there at the next start.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        int GetValueOrDefault(string key, int defaultValue);
        bool AddOrUpdateValue(string key, int value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "settings.txt");

        Dictionary<string, string> Read() => File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public int GetValueOrDefault(string key, int defaultValue)
            => Read().TryGetValue(key, out string v) && int.TryParse(v, out int i) ? i : defaultValue;

        public bool AddOrUpdateValue(string key, int value)
        {
            var values = Read();
            values[key] = value.ToString();
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
            return true;
        }
    }
}
