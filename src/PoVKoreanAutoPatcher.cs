/*
 * Routes three spots of the game's display text through bundled Korean data by finding the game's
 * types by reflection and patching them with Harmony: the stat fallback-name method, the
 * one-string language lookup for multi-line text, and one literal inside the item tooltip's Show
 * method. Each bridge's Install checks the found members' shapes and logs a warning and stops when
 * anything differs, so the game keeps its own text. Install stores the lookup data and reflection
 * handles in static fields that the patch methods read on every later game call. DisplayLookup
 * turns source and translation tables into exact, number-shape and placeholder-pattern tables,
 * which ConvertWhole tries in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using HarmonyLib;

namespace PoVKoreanAutoPatcher
{
    /// <summary>
    /// Built once from two tables keyed by the same ids, where source values hold the game text and
    /// destination values hold the translation. It then answers whole-text lookups without changing
    /// its state.
    /// </summary>
    public sealed class DisplayLookup
    {
        // 같은 형태가 서로 다른 한국어와 연결되면 조회에서 제외합니다.
        private readonly Dictionary<string, string> exact =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Keys are number-stripped shapes from ReferenceTextShape.Shape, and values are
        /// translations with [[N0]], [[N1]] … markers that Render fills later.
        /// </summary>
        private readonly Dictionary<string, string> numeric =
            new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Patterns are kept in construction order, not sorted by Score, so ConvertWhole has to
        /// compare scores while it scans.
        /// </summary>
        private readonly List<Pattern> patterns = new List<Pattern>();

        /// <summary>
        /// Slots holds each distinct {…} placeholder in the order it first appears, and slot i is
        /// captured by group v{i}. Score is the key's length with the placeholders removed, so keys
        /// with more literal text win.
        /// </summary>
        private sealed class Pattern
        {
            public Regex Regex;
            public string Destination;
            public List<string> Slots;
            public int Score;
        }

        public DisplayLookup(
            Dictionary<string, string> source,
            Dictionary<string, string> destination)
        {
            // 게임의 자동 줄바꿈이 바뀌어도 연결할 수 있도록 줄바꿈과 개행 표시를
            // 서로 같은 문서 모양으로 바꾼 뒤 검사합니다.
            var pairs = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            foreach (var pair in source)
            {
                // An entry is skipped when the id has no translation, the source is empty, the
                // translation equals the source, or PatchEngine.Protected rejects the id.
                if (!destination.TryGetValue(pair.Key, out var value) ||
                    pair.Value.Length == 0 ||
                    pair.Value == value ||
                    PatchEngine.Protected(pair.Key))
                    continue;
                var key = pair.Value.Replace("\\n", "\n");
                var display = value.Replace("\\n", "\n");
                // Every distinct translation is collected per source text, and the set makes
                // repeats of the same translation count once.
                if (!pairs.TryGetValue(key, out var values))
                {
                    values = new HashSet<string>(StringComparer.Ordinal);
                    pairs[key] = values;
                }
                values.Add(display);
            }
            var numericPairs = new Dictionary<string, HashSet<string>>(StringComparer.Ordinal);
            // Only sources with exactly one translation reach any of the three tables, so a source
            // tied to two different translations stays untranslated.
            foreach (var pair in pairs.Where(x => x.Value.Count == 1))
            {
                var destinationText = pair.Value.First();
                exact[pair.Key] = destinationText;
                // Shape also fills numbers with the numeric parts taken out of the key, and the
                // numeric table is built only when there is at least one.
                var numberedSource = ReferenceTextShape.Shape(pair.Key, out var numbers);
                if (numbers.Count > 0)
                {
                    var usable = true;
                    // Each token of the translation that starts with a digit is swapped for the
                    // marker of its first index in numbers. For example, with numbers ["5","3"], a
                    // "3" in the translation becomes [[N1]].
                    var numberedDestination = ReferenceTextShape.Parts.Replace(
                        destinationText,
                        m =>
                        {
                            if (!char.IsDigit(m.Value[0])) return m.Value;
                            var index = numbers.IndexOf(m.Value);
                            // If the translation holds a number the source lacks, the number-shape
                            // form is dropped, because Render could not supply that value.
                            if (index < 0) { usable = false; return m.Value; }
                            return "[[N" + index + "]]";
                        });
                    if (usable)
                    {
                        // Several sources can share one shape, and if their marked translations
                        // differ the set grows past one and the shape is dropped later.
                        if (!numericPairs.TryGetValue(numberedSource, out var translations))
                        {
                            translations = new HashSet<string>(StringComparer.Ordinal);
                            numericPairs[numberedSource] = translations;
                        }
                        translations.Add(numberedDestination);
                    }
                }
                var slots = new List<string>();
                var builder = "";
                var last = 0;
                // Each {…} becomes a lazy group of 1 to 160 characters, and a repeated placeholder
                // becomes a backreference, so the same text must occur again. The literal text
                // between placeholders is escaped.
                foreach (Match match in Regex.Matches(pair.Key, @"\{[^{}]+\}"))
                {
                    builder += Regex.Escape(pair.Key.Substring(last, match.Index - last));
                    var index = slots.IndexOf(match.Value);
                    if (index < 0)
                    {
                        index = slots.Count;
                        slots.Add(match.Value);
                        builder += "(?<v" + index + ">.{1,160}?)";
                    }
                    else builder += "\\k<v" + index + ">";
                    last = match.Index + match.Length;
                }
                // The pattern is kept only when every placeholder also appears in the translation,
                // so each one can be filled. The text after the last placeholder is appended only
                // here, and a key without placeholders builds no pattern.
                if (slots.Count > 0 && slots.All(x => destinationText.Contains(x)))
                {
                    builder += Regex.Escape(pair.Key.Substring(last));
                    patterns.Add(new Pattern
                    {
                        Regex = new Regex("\\A" + builder + "\\z", RegexOptions.Singleline),
                        Destination = destinationText,
                        Slots = slots,
                        Score = Regex.Replace(pair.Key, @"\{[^{}]+\}", "").Length
                    });
                }
            }
            // Like a source with several translations, a shape with several marked translations is left out.
            foreach (var pair in numericPairs.Where(x => x.Value.Count == 1))
                numeric[pair.Key] = pair.Value.First();
        }

        /// <summary>
        /// Returns the input unchanged when it is null, empty, unmatched or ambiguous.
        /// </summary>
        public string ConvertWhole(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            if (exact.TryGetValue(text, out var value)) return value;
            var shape = ReferenceTextShape.Shape(text, out var numbers);
            // A shape is looked up only when Shape pulled out at least one number, so plain text
            // that missed the exact table goes straight to the patterns.
            if (numbers.Count > 0 && numeric.TryGetValue(shape, out var result))
                return ReferenceTextShape.Render(result, numbers);

            // 더 구체적인 형태가 성공하면 그 번역문만 유지합니다. 같은 글자 수와
            // 같은 구체성에서 번역문이 갈리는 경우에는 화면 글자를 바꾸지 않습니다.
            var matches = new HashSet<string>(StringComparer.Ordinal);
            int best = -1;
            foreach (var pattern in patterns)
            {
                // Lower-scoring patterns are skipped once a better one has matched. A lower match
                // seen earlier is cleared from the set when a higher one succeeds, and equal scores
                // pile up in the set.
                if (pattern.Score < best) continue;
                var match = pattern.Regex.Match(text);
                if (!match.Success) continue;
                var translated = pattern.Destination;
                if (pattern.Score > best)
                {
                    best = pattern.Score;
                    matches.Clear();
                }
                // string.Replace swaps every occurrence of the placeholder in the translation, so
                // a slot used twice there gets the captured text twice.
                for (var index = 0; index < pattern.Slots.Count; index++)
                    translated = translated.Replace(pattern.Slots[index],
                        match.Groups["v" + index].Value);
                matches.Add(translated);
            }
            // For example, two patterns of score 6 that both match and give different results
            // leave two entries, so the original text is shown. Identical results count once.
            return matches.Count == 1 ? matches.First() : text;
        }
    }

    /// <summary>
    /// Holds rows keyed by stat name for ids of the form Prefix+name, each keeping the exact game
    /// text expected and its translation.
    /// </summary>
    public sealed class FallbackStatLookup
    {
        public const string Prefix = "@fallback.stat.";
        private sealed class Row { public string Source, Translation; }
        private readonly Dictionary<string, Row> rows =
            new Dictionary<string, Row>(StringComparer.Ordinal);
        public int Count { get { return rows.Count; } }

        public FallbackStatLookup(Dictionary<string, string> translations,
            Dictionary<string, string> sources)
        {
            foreach (var pair in sources)
            {
                if (!pair.Key.StartsWith(Prefix, StringComparison.Ordinal)) continue;
                var name = pair.Key.Substring(Prefix.Length);
                string translation;
                // A row is skipped when the name or source is empty, the translation is missing or
                // empty, or the translation has no Hangul syllable at all.
                if (name.Length == 0 || string.IsNullOrEmpty(pair.Value) ||
                    !translations.TryGetValue(pair.Key, out translation) ||
                    string.IsNullOrEmpty(translation) ||
                    !Regex.IsMatch(translation, "[가-힣]")) continue;
                // For names shaped like Mastery, letters, then digits, the source must equal the
                // name rebuilt by NativeSource. Otherwise the row is dropped.
                var sequential = Regex.IsMatch(name, @"\AMastery[A-Za-z]+[0-9]+\z");
                if (sequential && !string.Equals(NativeSource(name), pair.Value,
                    StringComparison.Ordinal)) continue;
                // When PatchEngine.Valid fails, only the Mastery-style names get a second try,
                // using the source with its trailing digits cut off. For example, "mastery abc2"
                // is retried as "mastery abc".
                if (!PatchEngine.Valid(pair.Value, translation))
                {
                    if (!sequential) continue;
                    var sourceBase = Regex.Replace(pair.Value, "[0-9]+\\z", "");
                    if (!PatchEngine.Valid(sourceBase, translation)) continue;
                }
                rows[name] = new Row { Source = pair.Value, Translation = translation };
            }
        }

        /// <summary>
        /// Builds a lowercase label from a stat name. Underscores become spaces, and a space goes
        /// before an uppercase letter that follows a lowercase letter or digit. " Pct" and " Flat"
        /// are dropped and abbreviations are expanded. For example, "AttackSpd_Flat" becomes
        /// "Attack Spd Flat", then "Attack Spd", then "attack speed".
        /// </summary>
        private static string NativeSource(string name)
        {
            var spaced = name.Replace('_', ' ');
            var source = new StringBuilder(spaced.Length + 12);
            for (int index = 0; index < spaced.Length; index++)
            {
                var character = spaced[index];
                if (index > 0 && char.IsUpper(character) &&
                    spaced[index - 1] != ' ' && !char.IsUpper(spaced[index - 1]))
                    source.Append(' ');
                source.Append(character);
            }
            return source.ToString().Replace(" Pct", "").Replace(" Flat", "")
                .Replace("Crit", "Critical strike")
                .Replace("Dmg ", "Damage ").Replace("Dmg", "Damage")
                .Replace("Spd ", "Speed ").Replace("Spd", "Speed")
                .ToLowerInvariant();
        }
        public bool HasStat(string statName)
        { return statName != null && rows.ContainsKey(statName); }
        /// <summary>
        /// Requires ordinal equality between the game's current text and the stored source, so a
        /// row is not used when the game's wording differs.
        /// </summary>
        public bool Matches(string statName, string original)
        {
            Row row;
            return statName != null && original != null && rows.TryGetValue(statName, out row) &&
                string.Equals(row.Source, original, StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns false and leaves value null unless raw is off, the language is "korean" in any
        /// letter case, and Matches holds.
        /// </summary>
        public bool TryTranslate(string statName, string original, string language,
            bool raw, out string value)
        {
            value = null;
            if (raw || !string.Equals(language, "korean", StringComparison.OrdinalIgnoreCase) ||
                !Matches(statName, original)) return false;
            value = rows[statName].Translation;
            return true;
        }
    }

    internal static class NativeFallbackBridge
    {
        /// <summary>
        /// These fields are set together only at the end of a successful Install. Until then lookup
        /// is null, and AfterFallback returns at once.
        /// </summary>
        private static FallbackStatLookup lookup;
        private static Dictionary<int, string> statNames;
        private static Func<string> readLanguage;
        private static FieldInfo raw;
        private static bool installed;
        public static void Install(FallbackStatLookup data, ManualLogSource log)
        {
            // installed prevents patching twice, and an empty lookup means there is nothing to
            // route.
            if (installed || data.Count == 0) return;
            try
            {
                // StatText, Stat and L are all taken from the first loaded assembly that defines
                // StatText.
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetType("PassiveTree.StatText", false) != null);
                var statText = assembly == null ? null : assembly.GetType("PassiveTree.StatText", false);
                var stat = assembly == null ? null : assembly.GetType("PassiveTree.Stat", false);
                var localization = assembly == null ? null : assembly.GetType("PassiveTree.L", false);
                const BindingFlags staticFlags = BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic;
                var fallback = statText == null || stat == null ? null :
                    statText.GetMethod("FallbackName", staticFlags, null,
                        new[] { stat }, null);
                var current = localization == null ? null : localization.GetMethod(
                    "CurrentLanguage", staticFlags, null, Type.EmptyTypes, null);
                var rawField = localization == null ? null : localization.GetField("Raw", staticFlags);
                // Patching goes ahead only when Stat is an enum, FallbackName is static, takes one
                // Stat and returns string, CurrentLanguage returns string, and Raw is a static
                // bool field.
                if (stat == null || !stat.IsEnum || fallback == null ||
                    !fallback.IsStatic || fallback.ReturnType != typeof(string) ||
                    current == null || current.ReturnType != typeof(string) ||
                    rawField == null || rawField.FieldType != typeof(bool) || !rawField.IsStatic)
                {
                    log.LogWarning("능력치 원문 연결을 건너뜁니다. PoV의 보조 명칭 조회 형식이 바뀌었습니다. 일반 번역 파일은 유지됩니다.");
                    return;
                }
                // The postfix gets the stat as a boxed enum, so it is keyed here by its integer
                // value, and only stats that have rows are included.
                var values = new Dictionary<int, string>();
                foreach (var value in Enum.GetValues(stat))
                {
                    var name = value.ToString();
                    if (data.HasStat(name)) values[Convert.ToInt32(value)] = name;
                }
                if (values.Count == 0) return;
                // Binding CurrentLanguage once as a delegate avoids a reflection Invoke on every
                // fallback call.
                var getLanguage = (Func<string>)Delegate.CreateDelegate(typeof(Func<string>), current);
                // If Patch throws, the catch logs the exception type, and the static fields stay
                // unset, so nothing changes.
                new Harmony("korean.pov.autopatcher.fallbackstats").Patch(fallback, postfix:
                    new HarmonyMethod(typeof(NativeFallbackBridge).GetMethod("AfterFallback",
                        BindingFlags.Static | BindingFlags.NonPublic)));
                statNames = values;
                raw = rawField;
                readLanguage = getLanguage;
                lookup = data;
                installed = true;
                log.LogInfo("동봉한 능력치 보조 명칭 연결: " + values.Count +
                    "개. 한국어 사용 시 같은 능력치와 완전히 같은 원문에만 적용합니다.");
            }
            catch (Exception exception)
            {
                log.LogWarning("능력치 보조 명칭 연결을 건너뜁니다. 기존 원문을 유지합니다: " +
                    exception.GetType().Name);
            }
        }

        /// <summary>
        /// Harmony passes the first argument of FallbackName as __0 and its return value by
        /// reference as __result. Any exception is swallowed, so the game's own name remains.
        /// </summary>
        private static void AfterFallback(object __0, ref string __result)
        {
            if (lookup == null || __0 == null || string.IsNullOrEmpty(__result)) return;
            try
            {
                string name;
                if (!statNames.TryGetValue(Convert.ToInt32(__0), out name) ||
                    !lookup.Matches(name, __result)) return;
                // Raw is read on every call, so switching it in the game takes effect at once.
                if ((bool)raw.GetValue(null)) return;
                string translated;
                if (lookup.TryTranslate(name, __result, readLanguage(), false, out translated))
                    __result = translated;
            }
            catch { }
        }
    }

    /// <summary>
    /// Rewrites the single "Legacy" literal in ItemTooltip.Show into a call to L.Id with
    /// "ui.item.legacy" and "Legacy", and the string that call returns takes the literal's place.
    /// </summary>
    internal static class NativeLiteralBridge
    {
        // 이 버전에 하나만 있는 표시 문안을 예상 선언과 일치할 때만 되붙여 씁니다.
        // 선언이 달라지면 원문 IL을 그대로 씁니다.
        private static MethodInfo id;
        private static ManualLogSource logger;
        /// <summary>
        /// The count of Show methods is passed on to CanRewrite as one more condition.
        /// </summary>
        private static int overloads;
        private static bool installed;

        public static void Install(ManualLogSource log)
        {
            if (installed) return;
            try
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies()
                    .FirstOrDefault(a => a.GetType("PassiveTree.UI.ItemTooltip", false) != null);
                var tooltip = assembly == null ? null :
                    assembly.GetType("PassiveTree.UI.ItemTooltip", false);
                var localization = assembly == null ? null : assembly.GetType("PassiveTree.L", false);
                const BindingFlags flags = BindingFlags.Static | BindingFlags.Instance |
                    BindingFlags.Public | BindingFlags.NonPublic;
                // Static and instance Show methods are all counted, and anything but exactly one
                // stops the install.
                var allShows = tooltip == null ? new MethodInfo[0] :
                    tooltip.GetMethods(flags).Where(m => m.Name == "Show").ToArray();
                overloads = allShows.Length;
                if (overloads != 1)
                {
                    log.LogWarning("구버전 표시 연결을 건너뜁니다. 툴팁 선언이 달라 기존 표시를 유지합니다.");
                    return;
                }
                var show = allShows[0];
                var parameters = show.GetParameters();
                id = localization == null ? null : localization.GetMethod("Id",
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new[] { typeof(string), typeof(string) }, null);
                if (!show.IsStatic || show.ReturnType != typeof(void) || parameters.Length != 2 ||
                    parameters[0].ParameterType.FullName != "PassiveTree.UI.ItemTooltip+Sheet" ||
                    parameters[1].ParameterType.FullName != "PassiveTree.UI.ItemTooltip+Model" ||
                    id == null || id.ReturnType != typeof(string))
                {
                    log.LogWarning("구버전 표시 연결을 건너뜁니다. 툴팁 또는 번역 선언이 달라 기존 표시를 유지합니다.");
                    return;
                }
                // The logger is set before Patch because Harmony runs TranslateLegacy during
                // Patch, and it logs its outcome.
                logger = log;
                new Harmony("korean.pov.autopatcher.legacylabel").Patch(show,
                    transpiler: new HarmonyMethod(typeof(NativeLiteralBridge).GetMethod(
                        "TranslateLegacy", BindingFlags.Static | BindingFlags.NonPublic)));
                installed = true;
            }
            catch (Exception exception)
            {
                log.LogWarning("구버전 표시 연결을 건너뜁니다. 기존 원문을 유지합니다: " +
                    exception.GetType().Name);
            }
        }

        /// <summary>
        /// Gathers evidence about the IL around the literal into flags.
        /// NativeLiteralRules.CanRewrite then decides all or nothing, and when it says no, the
        /// unchanged list is returned.
        /// </summary>
        private static IEnumerable<CodeInstruction> TranslateLegacy(
            IEnumerable<CodeInstruction> instructions, MethodBase __originalMethod)
        {
            var code = instructions.ToList();
            // All ldstr "Legacy" instructions are found, and any count other than one gives
            // position -1, which fails every check.
            var matches = Enumerable.Range(0, code.Count)
                .Where(index => code[index].opcode == OpCodes.Ldstr &&
                    object.Equals(code[index].operand, "Legacy"))
                .ToArray();
            var position = matches.Length == 1 ? matches[0] : -1;
            var legacyField = false;
            var conditional = false;
            var receiver = false;
            var font = false;
            var line = false;
            var noBlocks = false;
            if (position >= 0)
            {
                // 원문은 모델의 표시 여부 분기 안에서 문안을 싣고, 그 다음
                // 시트의 글씨 크기와 함께 Line 호출에 넘깁니다. 연결은 이 순서를
                // 실제 IL에서 확인합니다.
                for (int index = Math.Max(0, position - 7); index < position; index++)
                {
                    var field = code[index].operand as FieldInfo;
                    if (code[index].opcode == OpCodes.Ldfld && field != null &&
                        field.Name == "Legacy" && field.FieldType == typeof(bool) &&
                        field.DeclaringType.FullName ==
                            "PassiveTree.UI.ItemTooltip+Model")
                        legacyField = true;
                    if (code[index].opcode == OpCodes.Brfalse ||
                        code[index].opcode == OpCodes.Brfalse_S)
                        conditional = true;
                }
                // This is the default shape: ldarg.0 on both sides of the literal, with the
                // font-size load expected two instructions later.
                var next = position + 2;
                receiver = position > 0 && code[position - 1].opcode == OpCodes.Ldarg_0 &&
                    position + 1 < code.Count && code[position + 1].opcode == OpCodes.Ldarg_0;
                // This is the alternative shape: the Sheet comes from the same field, on a type
                // nested in ItemTooltip, loaded through local 0 before and after the literal. The
                // font-size load then moves to position+3. This result replaces the default shape's.
                if (position >= 2 && position + 3 < code.Count &&
                    code[position - 2].opcode == OpCodes.Ldloc_0 &&
                    code[position - 1].opcode == OpCodes.Ldfld &&
                    code[position + 1].opcode == OpCodes.Ldloc_0 &&
                    code[position + 2].opcode == OpCodes.Ldfld)
                {
                    var loaded = code[position - 1].operand as FieldInfo;
                    receiver = loaded != null &&
                        loaded.FieldType.FullName == "PassiveTree.UI.ItemTooltip+Sheet" &&
                        loaded.DeclaringType.DeclaringType == __originalMethod.DeclaringType &&
                        loaded.Equals(code[position + 2].operand);
                    next = position + 3;
                }
                // The load after the receiver must be the float field F of Sheet, which is passed
                // with the text.
                if (receiver && next < code.Count)
                {
                    var size = code[next].operand as FieldInfo;
                    font = code[next].opcode == OpCodes.Ldfld && size != null &&
                        size.Name == "F" &&
                        size.DeclaringType.FullName == "PassiveTree.UI.ItemTooltip+Sheet" &&
                        size.FieldType == typeof(float);
                }
                // A callvirt to Sheet.Line with exactly this parameter list and a TextMeshProUGUI
                // result must come within the 16 instructions after the literal.
                for (int index = position + 1; index < Math.Min(code.Count, position + 17); index++)
                {
                    var method = code[index].operand as MethodInfo;
                    if (method != null && code[index].opcode == OpCodes.Callvirt &&
                        method.Name == "Line" &&
                        method.DeclaringType.FullName ==
                            "PassiveTree.UI.ItemTooltip+Sheet" &&
                        method.ReturnType.FullName == "TMPro.TextMeshProUGUI" &&
                        string.Join(",", method.GetParameters()
                            .Select(p => p.ParameterType.FullName).ToArray()) ==
                                "System.String,System.Single,UnityEngine.Color," +
                                "TMPro.TextAlignmentOptions,System.Single,System.Single,System.Single")
                        line = true;
                }
                // The replacement instruction does not copy exception-block markers, so the
                // literal must carry none.
                noBlocks = code[position].blocks.Count == 0;
            }
            if (!NativeLiteralRules.CanRewrite(__originalMethod.DeclaringType.FullName,
                __originalMethod.Name, overloads, matches.Length, legacyField, conditional,
                receiver, font, line, noBlocks))
            {
                if (logger != null)
                    logger.LogWarning("구버전 표시의 정확한 위치를 확인하지 못해 원문을 유지합니다.");
                return code;
            }
            // The literal's labels move to the new first instruction, so branches that targeted it
            // still land there. Id consumes two strings and pushes one, so the stack depth after
            // the call matches that after the old literal.
            var translated = new CodeInstruction(OpCodes.Ldstr, "ui.item.legacy");
            translated.labels.AddRange(code[position].labels);
            code[position] = translated;
            code.Insert(position + 1, new CodeInstruction(OpCodes.Ldstr, "Legacy"));
            code.Insert(position + 2, new CodeInstruction(OpCodes.Call, id));
            if (logger != null)
                logger.LogInfo("구버전 표시 1곳을 PoV의 언어 조회에 연결했습니다. " +
                    "아이템 효과와 글자 갱신 주기는 유지합니다.");
            return code;
        }
    }


    /// <summary>
    /// Pure check: every condition must hold for the single known Show method with one literal.
    /// </summary>
    public static class NativeLiteralRules
    {
        public static bool CanRewrite(string owner, string method, int overloads,
            int literals, bool legacyField, bool conditional, bool receiver,
            bool font, bool line, bool noBlocks)
        {
            return owner == "PassiveTree.UI.ItemTooltip" && method == "Show" &&
                overloads == 1 && literals == 1 && legacyField && conditional &&
                receiver && font && line && noBlocks;
        }
    }


    /// <summary>
    /// Patches L.T(string) with a postfix so texts that contain line breaks can take the bundled
    /// translations.
    /// </summary>
    internal static class NativeLookupBridge
    {
        private static RawTextLookup lookup;
        private static MethodInfo language;
        private static FieldInfo raw;

        public static void Install(RawTextLookup data, ManualLogSource log)
        {
            // An empty lookup skips patching altogether.
            if (data.Count == 0) return;
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetType("PassiveTree.L", false) != null);
            var localization = assembly == null ? null : assembly.GetType("PassiveTree.L", false);
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
            var translate = localization == null ? null : localization.GetMethod(
                "T", flags, null, new[] { typeof(string) }, null);
            language = localization == null ? null : localization.GetMethod(
                "CurrentLanguage", flags, null, Type.EmptyTypes, null);
            raw = localization == null ? null : localization.GetField("Raw", flags);
            // The patch is applied only when T and CurrentLanguage return string and Raw is a bool
            // field.
            if (translate == null || translate.ReturnType != typeof(string) ||
                language == null || language.ReturnType != typeof(string) ||
                raw == null || raw.FieldType != typeof(bool))
            {
                log.LogWarning("여러 줄 원문 연결을 건너뜁니다. PoV의 번역 조회 형식이 바뀌었습니다. 일반 번역 파일은 유지됩니다.");
                return;
            }
            // lookup is set before Patch, so the postfix has data from its first call.
            lookup = data;
            new Harmony("korean.pov.autopatcher.multiline").Patch(
                translate,
                postfix: new HarmonyMethod(typeof(NativeLookupBridge).GetMethod(
                    "AfterLookup", BindingFlags.Static | BindingFlags.NonPublic)));
            log.LogInfo("동봉 파일의 여러 줄 원문 연결: " + data.Count +
                "개. 한국어 사용 시 완전히 같은 원문에만 적용합니다.");
        }

        /// <summary>
        /// Only requests whose key has a real newline are touched. CurrentLanguage is invoked by
        /// reflection on each call, and any failure keeps the game's result.
        /// </summary>
        private static void AfterLookup(string __0, ref string __result)
        {
            if (lookup == null || string.IsNullOrEmpty(__0) || __0.IndexOf('\n') < 0) return;
            try
            {
                string translated;
                if (lookup.TryTranslate(__0, (string)language.Invoke(null, null),
                    (bool)raw.GetValue(null), out translated))
                    __result = translated;
            }
            catch { }
        }
    }

}
