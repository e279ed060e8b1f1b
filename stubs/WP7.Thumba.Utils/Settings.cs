// Stand-in for WP7.Thumba.Utils' settings: key/value pairs kept in settings.json in the phone's
// storage, read and written through on every call.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.Phone;

namespace WP7.Thumba.Utils
{
    public class Settings
    {
        private static readonly Settings _current = new Settings();
        private readonly object _lock = new object();

        public static Settings Current { get { return _current; } }

        private static string FilePath { get { return Path.Combine(PhoneHost.StorageDirectory, "settings.json"); } }

        public T GetValue<T>(string key, T defaultValue)
        {
            JsonElement value;
            lock (_lock)
                return Read().TryGetValue(key, out value) ? value.Deserialize<T>() : defaultValue;
        }

        public void SetValue<T>(string key, T value)
        {
            lock (_lock)
            {
                var values = Read();
                values[key] = JsonSerializer.SerializeToElement(value);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        private static Dictionary<string, JsonElement> Read()
        {
            return File.Exists(FilePath)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
                : new Dictionary<string, JsonElement>();
        }
    }
}
