// Stand-in for the optional mod Beyond (plug-in brom8.beyond): a localization catalog read from the
// language files in its own folder (English.json and any <Language>.json beside it), and a tablet
// (key B) that shows catalog texts and two hard-coded lines through it, in the language of its
// setting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using BepInEx;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;

namespace Beyond.Plugin
{
    [BepInPlugin("brom8.beyond", "Beyond", "1.0.0")]
    public sealed class BeyondPlugin : BaseUnityPlugin
    {
        internal static ConfigEntry<string> Language;

        private void Awake()
        {
            Language = Config.Bind("General", "Language", "English", "Language of Beyond's texts: English, or the name of another language file in Beyond's folder");
            L._catalog = new LocalizationCatalog(Path.GetDirectoryName(typeof(BeyondPlugin).Assembly.Location), Logger.LogWarning);
            new GameObject("Beyond Tablet", typeof(RectTransform), typeof(Tablet));
        }
    }

    public static class L
    {
        public static LocalizationCatalog _catalog;
    }

    public sealed class LocalizationCatalog
    {
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();
        private readonly Dictionary<string, string> _english;
        /// <summary>English text to its key.</summary>
        private readonly Dictionary<string, string> _sourceKeys = new Dictionary<string, string>();

        public LocalizationCatalog(string folder, Action<string> warn)
        {
            _english = Read(File.ReadAllText(Path.Combine(folder, "English.json")));
            foreach (var row in _english) _sourceKeys[row.Value] = row.Key;
            foreach (var file in Directory.GetFiles(folder, "*.json").Where(x => Path.GetFileName(x) != "English.json"))
                Add(Path.GetFileNameWithoutExtension(file), Read(File.ReadAllText(file)), warn);
        }

        public static Dictionary<string, string> Read(string json) => JsonSerializer.Deserialize<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();

        /// <summary>Puts the rows whose keys English has into that language's table and returns how many; warns of the others.</summary>
        public int Add(string language, Dictionary<string, string> rows, Action<string> warn)
        {
            if (!_languages.TryGetValue(language, out var table)) _languages[language] = table = new Dictionary<string, string>();
            var added = 0;
            foreach (var row in rows)
            {
                if (!_english.ContainsKey(row.Key)) { warn?.Invoke(language + ": no English text has the key " + row.Key); continue; }
                table[row.Key] = row.Value;
                added++;
            }
            return added;
        }

        /// <summary>The language's text for this English text, else the English text itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Text(string source, string language) =>
            _sourceKeys.TryGetValue(source, out var key) && _languages.TryGetValue(language, out var table) && table.TryGetValue(key, out var text) ? text : source;
    }

    public sealed class Tablet : MonoBehaviour
    {
        private const string Overflow = "Overflowing transfer chance: {0}";
        private const string Optional = "Increased chance to transfer optional reflected properties: {0}";
        private GameObject panel;
        private TMP_Text title, hint, overflow, optional;

        private void Awake()
        {
            panel = new GameObject("Tablet", typeof(RectTransform));
            panel.transform.SetParent(transform, false);
            title = Label("Title");
            hint = Label("Hint");
            overflow = Label("Overflow");
            optional = Label("Optional");
            panel.SetActive(false);
        }

        /// <summary>B opens and closes the tablet; opening shows the texts.</summary>
        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.B)) return;
            panel.SetActive(!panel.activeSelf);
            var catalog = L._catalog;
            var language = BeyondPlugin.Language.Value;
            title.text = catalog.Text("Reflection Tablet", language);
            hint.text = catalog.Text("Place an item on the tablet to reflect its properties", language);
            overflow.text = string.Format(catalog.Text(Overflow, language), "12%");
            optional.text = string.Format(catalog.Text(Optional, language), "8%");
        }

        private TMP_Text Label(string name)
        {
            var label = new GameObject(name, typeof(RectTransform));
            label.transform.SetParent(panel.transform, false);
            return label.AddComponent<TextMeshProUGUI>();
        }
    }
}
