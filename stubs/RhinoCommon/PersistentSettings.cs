// Stand-in for Rhino (RhinoCommon): a plug-in's persistent settings. As in Rhino they outlive the
// session: one file per plug-in, written on each change and read when the plug-in loads.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Rhino
{
    /// <summary>
    /// Keeps a plug-in's settings as strings and string lists in one JSON file under the host's
    /// folder, read once on creation and rewritten whole on every Set; typed getters parse the
    /// stored string and fall back to the default when it is missing or unparsable.
    /// </summary>
    public class PersistentSettings
    {
        /// <summary>The folder that the host start points the settings at.</summary>
        internal static string Folder;

        private readonly string _path;
        private readonly Stored _stored;

        private PersistentSettings(string path)
        {
            _path = path;
            _stored = File.Exists(path) ? JsonSerializer.Deserialize<Stored>(File.ReadAllText(path)) : new Stored();
        }

        internal static PersistentSettings ForPlugIn(string plugInName) =>
            new PersistentSettings(Path.Combine(Folder, plugInName + ".settings.json"));

        public string GetString(string key, string defaultValue) =>
            _stored.Values.TryGetValue(key, out string value) ? value : defaultValue;

        public void SetString(string key, string value)
        {
            _stored.Values[key] = value;
            Save();
        }

        public int GetInteger(string key, int defaultValue) =>
            int.TryParse(GetString(key, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : defaultValue;

        public void SetInteger(string key, int value) => SetString(key, value.ToString(CultureInfo.InvariantCulture));

        public bool GetBool(string key, bool defaultValue) =>
            bool.TryParse(GetString(key, null), out bool value) ? value : defaultValue;

        public void SetBool(string key, bool value) => SetString(key, value.ToString());

        public double GetDouble(string key, double defaultValue) =>
            double.TryParse(GetString(key, null), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;

        public void SetDouble(string key, double value) => SetString(key, value.ToString("R", CultureInfo.InvariantCulture));

        public string[] GetStringList(string key, string[] defaultValue) =>
            _stored.Lists.TryGetValue(key, out string[] value) ? value : defaultValue;

        public void SetStringList(string key, string[] value)
        {
            _stored.Lists[key] = value;
            Save();
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, JsonSerializer.Serialize(_stored));
        }

        private sealed class Stored
        {
            public Dictionary<string, string> Values { get; set; } = new Dictionary<string, string>();

            public Dictionary<string, string[]> Lists { get; set; } = new Dictionary<string, string[]>();
        }
    }
}
