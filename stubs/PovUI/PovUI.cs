// Stand-in for the optional mod PoV UI (plug-in treextr.pov-ui): an equipment window (key I) whose
// title comes from its hard-coded English table and whose gem card word follows PoV's language.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx;
using PassiveTree;
using TMPro;
using UnityEngine;

namespace PovUI
{
    [BepInPlugin("treextr.pov-ui", "PoV UI", "1.0.0")]
    [BepInDependency("treextr.pathofvalheiman")]
    public sealed class Plugin : BaseUnityPlugin
    {
        private void Awake() => new GameObject("PoV UI Equipment", typeof(RectTransform), typeof(EquipmentWindow));
    }

    public sealed class EquipmentWindow : MonoBehaviour
    {
        private static readonly Dictionary<string, string> english = new Dictionary<string, string> { ["equipment.title"] = "Equipment" };
        private GameObject panel;
        private TMP_Text title, gem;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string T(string key) => english.TryGetValue(key, out var text) ? text : key;

        private void Awake()
        {
            panel = new GameObject("Equipment", typeof(RectTransform));
            panel.transform.SetParent(transform, false);
            title = Label("Title");
            gem = Label("Gem");
            panel.SetActive(false);
        }

        /// <summary>I opens and closes the window; opening shows the texts.</summary>
        private void Update()
        {
            if (!Input.GetKeyDown(KeyCode.I)) return;
            panel.SetActive(!panel.activeSelf);
            title.text = T("equipment.title");
            gem.text = LegacyGemCard.Word("Ruby", "Рубин", "Rubin", L.CurrentLanguage());
        }

        private TMP_Text Label(string name)
        {
            var label = new GameObject(name, typeof(RectTransform));
            label.transform.SetParent(panel.transform, false);
            return label.AddComponent<TextMeshProUGUI>();
        }
    }

    public static class LegacyGemCard
    {
        /// <summary>The word in the language given, English for a language it lacks.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string Word(string english, string russian, string german, string language) =>
            language == "Russian" ? russian : language == "German" ? german : english;
    }
}
