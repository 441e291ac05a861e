using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

namespace Pridabex.Config
{
    public class NameValueConfigData
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    // The application's settings, kept as JSON in one file: named string values and a list of
    // applications.
    public class AppConfig
    {
        private readonly string file;

        [JsonProperty]
        private Dictionary<string, string> Settings { get; set; }
        public List<NameValueConfigData> Applications { get; private set; }

        public AppConfig(string file)
        {
            this.file = file;
            this.Settings = new Dictionary<string, string>();
            this.Applications = new List<NameValueConfigData>();
            if (File.Exists(file))
            {
                JsonConvert.PopulateObject(File.ReadAllText(file), this);
            }
        }

        // The stored string converted to T ("true" gives true); the default when it is missing,
        // empty or of another form.
        public T GetSetting<T>(string name, T defaultValue)
        {
            string value;
            if (!this.Settings.TryGetValue(name, out value) || string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            try
            {
                return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        public void SetSetting(string name, string value)
        {
            this.Settings[name] = value;
        }

        public void Save()
        {
            File.WriteAllText(this.file, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
