// Stand-in for the Xamarin.Essentials package: preferences kept as JSON in preferences.json in the app's data folder (RABBIT2_HOME, else ~/.rabbit2).
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Essentials
{
    public static class Preferences
    {
        static readonly object fileLock = new object();
        static JObject values;

        static string FilePath
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("RABBIT2_HOME");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".rabbit2");
                return Path.Combine(folder, "preferences.json");
            }
        }

        public static string Get(string key, string defaultValue) => GetValue(key, defaultValue);
        public static bool Get(string key, bool defaultValue) => GetValue(key, defaultValue);
        public static int Get(string key, int defaultValue) => GetValue(key, defaultValue);
        public static double Get(string key, double defaultValue) => GetValue(key, defaultValue);
        public static float Get(string key, float defaultValue) => GetValue(key, defaultValue);

        /// <summary>
        /// A null value removes the key, so the next Get returns its default.
        /// </summary>
        public static void Set(string key, string value) => SetValue(key, value);
        public static void Set(string key, bool value) => SetValue(key, value);
        public static void Set(string key, int value) => SetValue(key, value);
        public static void Set(string key, double value) => SetValue(key, value);
        public static void Set(string key, float value) => SetValue(key, value);

        static T GetValue<T>(string key, T defaultValue)
        {
            lock (fileLock)
            {
                JToken token;
                return Values.TryGetValue(key, out token) ? token.ToObject<T>() : defaultValue;
            }
        }

        static void SetValue(string key, object value)
        {
            lock (fileLock)
            {
                if (value == null)
                    Values.Remove(key);
                else
                    Values[key] = JToken.FromObject(value);
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Values.ToString(Formatting.Indented));
            }
        }

        /// <summary>
        /// Read from the file once, on first use.
        /// </summary>
        static JObject Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JObject.Parse(File.ReadAllText(FilePath)) : new JObject();
                return values;
            }
        }
    }
}
