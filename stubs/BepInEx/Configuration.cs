// Stand-in for BepInEx.Configuration and BepInEx.Logging: a config file of [section] and
// "key = value" lines whose values win over the defaults and that holds every bound entry, a
// keyboard shortcut read from the stand-in Input, and a log source that writes to the console.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        private readonly string path;
        private readonly Dictionary<string, string> saved = new Dictionary<string, string>();
        private readonly List<(string Section, string Key, string Description, Func<string> Value, string Default)> entries = new List<(string, string, string, Func<string>, string)>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(x => x.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains('='))
                    saved[section + "\n" + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>The file's value when it has one that reads as T, else the default; the file is then written with every bound entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (saved.TryGetValue(section + "\n" + key, out var text))
            {
                try { entry.Value = (T)Read(text, typeof(T)); }
                catch (Exception error) when (error is FormatException || error is ArgumentException) { }
            }
            // Binding the same section and key twice adds a second entry here, which is then
            // written twice to the file, whereas BepInEx returns the entry already bound.
            entries.Add((section, key, description, () => Write(entry.Value), Write(defaultValue)));
            Save();
            return entry;
        }

        private static object Read(string text, Type type) =>
            type == typeof(string) ? text :
            type == typeof(KeyboardShortcut) ? KeyboardShortcut.Deserialize(text) :
            type.IsEnum ? Enum.Parse(type, text, true) :
            Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static string Write(object value) => value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);

        private void Save()
        {
            var text = new StringBuilder();
            foreach (var group in entries.GroupBy(x => x.Section))
            {
                text.Append('[').Append(group.Key).Append("]\n\n");
                foreach (var entry in group)
                    text.Append("## ").Append(entry.Description).Append("\n# Default value: ").Append(entry.Default)
                        .Append('\n').Append(entry.Key).Append(" = ").Append(entry.Value()).Append("\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text.ToString());
        }
    }

    public sealed class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value neither saves the file nor raises a change event in this stub, whereas
        /// BepInEx by default saves the file on each set.
        /// </summary>
        public T Value { get; set; }
    }

    public readonly struct KeyboardShortcut
    {
        private readonly KeyCode[] modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            this.modifiers = modifiers;
        }

        public KeyCode MainKey { get; }

        /// <summary>True in the frame the main key goes down while every modifier is held.</summary>
        public bool IsDown() => MainKey != KeyCode.None && Input.GetKeyDown(MainKey) && (modifiers ?? new KeyCode[0]).All(Input.GetKey);

        /// <summary>"F1", or "F1 + LeftControl" with modifiers; "Not set" for no key.</summary>
        public override string ToString() =>
            MainKey == KeyCode.None ? "Not set" : string.Join(" + ", new[] { MainKey }.Concat(modifiers ?? new KeyCode[0]));

        public static KeyboardShortcut Deserialize(string text)
        {
            var keys = text.Split('+').Select(x => x.Trim()).Where(x => x.Length > 0 && x != "Not set")
                .Select(x => (KeyCode)Enum.Parse(typeof(KeyCode), x, true)).ToArray();
            return keys.Length == 0 ? new KeyboardShortcut(KeyCode.None) : new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string sourceName;
        public ManualLogSource(string sourceName) => this.sourceName = sourceName;
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        /// <summary>
        /// Messages go straight to the console here, whereas BepInEx hands each one to its
        /// registered log listeners.
        /// </summary>
        private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{sourceName,10}] {data}");
    }
}
