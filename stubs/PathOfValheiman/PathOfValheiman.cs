// Stand-in for the game mod Path of Valheiman (plug-in treextr.pathofvalheiman): its language
// tables, chosen by a setting, and the hard-coded English of its stat names, item tooltip,
// equipment words and legacy affixes, which the tree window (P opens and closes it) shows.
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Configuration;
using PassiveTree.Gear;
using PassiveTree.Loot;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PassiveTree
{
    [BepInPlugin("treextr.pathofvalheiman", "Path of Valheiman", "1.0.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            L.language = Config.Bind("General", "Language", "English", "Language of PoV's texts: English, or the name of another language file");
            L.Raw = Config.Bind("General", "Raw", false, "Show PoV's own English text in every language").Value;
            L.Reload();
            new GameObject("PoV Tree Window", typeof(RectTransform), typeof(Canvas), typeof(UI.TreeWindow));
        }
    }

    public static class L
    {
        public static bool Raw;
        internal static ConfigEntry<string> language;
        private static Dictionary<string, string> english = new Dictionary<string, string>();
        private static Dictionary<string, string> current = new Dictionary<string, string>();

        public static string CurrentLanguage() => language.Value;

        /// <summary>
        /// Reads english.txt and the current language's file from Translations beside this DLL, then
        /// the user folder's file of that language, whose rows win.
        /// </summary>
        public static void Reload()
        {
            var translations = Path.Combine(Path.GetDirectoryName(typeof(L).Assembly.Location), "Translations");
            var file = CurrentLanguage().ToLowerInvariant() + ".txt";
            english = Read(Path.Combine(translations, "english.txt"));
            current = Read(Path.Combine(translations, file));
            foreach (var row in Read(Path.Combine(Paths.ConfigPath, "treextr.pathofvalheiman.translations", file))) current[row.Key] = row.Value;
        }

        /// <summary>The current language's row, else the English row, else the text itself.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string T(string text) => Find(text) ?? text;

        public static string Id(string id, string fallback) => Find("@" + id) ?? fallback;

        private static string Find(string key)
        {
            if (!Raw && current.TryGetValue(key, out var value)) return value;
            return english.TryGetValue(key, out value) ? value : null;
        }

        private static Dictionary<string, string> Read(string path)
        {
            var rows = new Dictionary<string, string>();
            if (!File.Exists(path)) return rows;
            foreach (var line in File.ReadAllLines(path))
            {
                var tab = line.IndexOf('\t');
                if (tab > 0 && !line.StartsWith("#")) rows[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
            }
            return rows;
        }
    }

    public enum Stat { Life_Flat, AttackSpd_Flat, CritDmg_Pct }

    public static class StatText
    {
        /// <summary>The stat's name in lower-case words, without Pct or Flat and with abbreviations spelled out: AttackSpd_Flat is "attack speed".</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string FallbackName(Stat stat)
        {
            var words = Regex.Replace(Regex.Replace(stat.ToString(), "(?<=[a-z0-9])(?=[A-Z])|_", " "), " (Pct|Flat)$", "");
            return words.Replace("Crit", "Critical strike").Replace("Dmg", "Damage").Replace("Spd", "Speed").ToLowerInvariant();
        }
    }
}

namespace PassiveTree.Gear
{
    public static class Words
    {
        private static readonly Dictionary<string, string> english = new Dictionary<string, string> { ["one-handed"] = "One-handed", ["two-handed"] = "Two-handed" };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Get(string id) => english.TryGetValue(id, out var word) ? word : id;
    }
}

namespace PassiveTree.Loot
{
    public static class LootCatalog
    {
        public sealed class AffixDef
        {
            public string Id;
            public int Rev;
            public string Text;
            public string Shown { [MethodImpl(MethodImplOptions.NoInlining)] get => Text; }
        }
    }
}

namespace PassiveTree.UI
{
    public static class ItemTooltip
    {
        public sealed class Sheet
        {
            public float F = 14;
            private readonly Transform parent;
            private readonly TMP_FontAsset font;
            private readonly List<GameObject> lines = new List<GameObject>();

            public Sheet(Transform parent, TMP_FontAsset font) { this.parent = parent; this.font = font; }

            public TextMeshProUGUI Line(string text, float size, Color color, TextAlignmentOptions alignment, float spaceBefore, float spaceAfter, float indent)
            {
                var line = TreeWindow.Label("Line", parent, font);
                line.text = text;
                line.fontSize = size;
                line.color = color;
                line.alignment = alignment;
                lines.Add(line.gameObject);
                return line;
            }

            public void Clear()
            {
                foreach (var line in lines) Object.Destroy(line);
                lines.Clear();
            }
        }

        public sealed class Model { public bool Legacy; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Show(Sheet sheet, Model model)
        {
            if (model.Legacy) sheet.Line("Legacy", sheet.F, Color.white, TextAlignmentOptions.Left, 0, 0, 0);
        }
    }

    public sealed class TreeWindow : MonoBehaviour
    {
        public static TreeWindow Instance;
        public static bool IsOpen => Instance != null && Instance.panel.gameObject.activeSelf;
        public Transform Root => panel;
        public Button bugsBtn;
        private static readonly TMP_FontAsset font = new TMP_FontAsset("Noto Sans KR SDF", ' ', '~', '가', '힣');
        private RectTransform panel;
        private TMP_Text title, points, help, stat, gear, affix;
        private ItemTooltip.Sheet sheet;

        private void Awake()
        {
            Instance = this;
            panel = Child("Tree", transform);
            panel.sizeDelta = new Vector2(1200, 800);
            title = Label("Title", panel, font);
            points = Label("Points", panel, font);
            help = Label("Help", panel, font);
            stat = Label("Stat", panel, font);
            gear = Label("Gear", panel, font);
            affix = Label("Affix", panel, font);
            sheet = new ItemTooltip.Sheet(Child("Tooltip", panel), font);
            var search = Child("Search", panel).gameObject;
            search.AddComponent<TMP_InputField>();
            Label("Placeholder", search.transform, font).text = "Search";
            var bugs = Child("Bugs", panel).gameObject;
            bugsBtn = bugs.AddComponent<Button>();
            Label("Text", bugs.transform, font).text = "Report a bug";
            panel.gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.P)) return;
            panel.gameObject.SetActive(!IsOpen);
            if (IsOpen) Refresh();
        }

        /// <summary>Shows each text through PoV's language lookup or its hard-coded English.</summary>
        private void Refresh()
        {
            title.text = L.T("@ui.tree.title");
            points.text = string.Format(L.T("@ui.tree.points"), 12);
            help.text = L.T("Left click: learn\nRight click: forget");
            stat.text = StatText.FallbackName(Stat.AttackSpd_Flat);
            gear.text = Words.Get("two-handed");
            affix.text = new LootCatalog.AffixDef { Id = "added_fire", Rev = 1, Text = "Adds fire damage to attacks" }.Shown;
            sheet.Clear();
            ItemTooltip.Show(sheet, new ItemTooltip.Model { Legacy = true });
        }

        private static RectTransform Child(string name, Transform parent)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            return rect;
        }

        internal static TextMeshProUGUI Label(string name, Transform parent, TMP_FontAsset font)
        {
            var label = Child(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = font;
            return label;
        }
    }
}
