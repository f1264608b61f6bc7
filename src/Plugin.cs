/*
 * On startup, reads its settings and, when enabled, finds the one PoV english.txt. It merges the
 * embedded reviewed Korean with the user's data into korean.txt in the config translations folder
 * through PatchEngine.Run, and asks the loaded PoV assembly to reload when that file changed. It
 * then builds two maps: reviewedRows, read back from the written korean.txt, and sourceRows, the
 * English text widened by embedded and hard-coded fallbacks. The runtime bridges are installed
 * from these maps in a fixed order, and ordinal copies then feed the reference-language aliases
 * and the comparison overlay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace PoVKoreanAutoPatcher
{
    /// <summary>
    /// 검수된 PoV 한국어 자료를 사용자 자료와 합쳐 PoV.Lang에 적용한다.
    /// 모든 변경은 백업을 남긴 뒤 원자적으로 교체하고 매 실행 결과를 기록한다.
    /// 원문과 현재 사용하는 단일 원본 언어가 모두 인증되고 화면 문구가 필요할 때만
    /// 런타임 조회를 보정하며, 보조모드 자료와 유저 자료를 영구 변경하지 않는다.
    /// </summary>
    [BepInPlugin("korean.pov.autopatcher", "PoVKoreanAutoPatcher", "1.0.4")]
    [BepInDependency("treextr.pathofvalheiman", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("brom8.beyond", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("treextr.pov-ui", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Runs once per game start and never retries, so setup that fails here is only attempted
        /// again at the next start.
        /// </summary>
        private void Awake()
        {
            // All four settings are bound before the early return, so their entries are written to
            // the config file even while this switch is off.
            var enabled = Config.Bind("일반", "사용", true, "시작할 때 동봉한 검수 번역을 적용합니다. 키와 원문이 모두 확인된 항목만 사용하며, 새 문장을 자동번역하지 않습니다.");
            // An empty or whitespace-only value is resolved further down to a backups folder under
            // the user root in the config directory.
            var backup = Config.Bind("백업", "보관경로", "", "비우면 보조모드 설정 폴더에 백업합니다. 실행 확인 전에는 자동 삭제하지 않습니다.");
            var overlayEnabled = Config.Bind("번역 비교", "사용", true, "PoV 창이 열렸을 때 독립 영어 대조창을 표시합니다. 원래 화면의 글자와 게임 언어는 변경하지 않습니다.");
            // The shortcut and the overlay switch are later handed to ComparisonOverlay as the
            // ConfigEntry objects themselves, not as their current values.
            var overlayKey = Config.Bind(
                "번역 비교",
                "단축키",
                new KeyboardShortcut(KeyCode.F1),
                "독립 영어 대조창을 열고 닫는 키입니다. 아이콘에도 같은 설정값이 표시됩니다. 검색 입력 중에는 작동하지 않습니다.");
            // With the switch off, nothing below runs: no BeyondTranslation, no merge, no bridges
            // and no overlay.
            if (!enabled.Value) { return; }
            // Placed before the try block, so it runs ahead of the PoV file search and outside the
            // catch that logs the later steps.
            BeyondTranslation.Install(Resource, Logger);
            // Every failure inside this block is logged once with the full exception and ends the
            // remaining setup; the catch does not rethrow, so the game keeps loading.
            try
            {
                // The search covers every plugin folder recursively and keeps an english.txt only
                // if PathOfValheiman.dll sits two levels up, e.g.
                // plugins/X/Translations/english.txt next to plugins/X/PathOfValheiman.dll.
                var source = Directory.GetFiles(Paths.PluginPath, "english.txt", SearchOption.AllDirectories)
                    .Where(x => File.Exists(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(x)), "PathOfValheiman.dll")))
                    .ToArray();
                // Zero matches and two or more matches both throw, so the merge never guesses
                // between copies; the catch logs the count and nothing has been written yet.
                if (source.Length != 1)
                {
                    throw new InvalidOperationException("PoV 영어 파일을 하나로 특정할 수 없습니다: " + source.Length);
                }
                // userRoot is the add-on's own config folder, which holds review.tsv and, by
                // default, the backups folder.
                var userRoot = Path.Combine(Paths.ConfigPath, "PoVKoreanAutoPatcher");
                // The merged result is written into the translations folder under PoV's config id
                // as korean.txt, separate from the embedded resources it is built from.
                var output = Path.Combine(Paths.ConfigPath, "treextr.pathofvalheiman.translations", "korean.txt");
                var sourceText = File.ReadAllText(source[0]);
                var reviewed = Resource("korean.txt");
                var hashes = Resource("source-hashes.tsv");
                // Arguments in order: current English text, embedded reviewed Korean, embedded
                // hash table, output path, user root, backup folder, embedded numeric table; the
                // result carries the Added and Review counts and the Changed flag.
                var result = PatchEngine.Run(
                    sourceText, reviewed, hashes, output, userRoot,
                    string.IsNullOrWhiteSpace(backup.Value) ? Path.Combine(userRoot, "backups") : backup.Value,
                    Resource("reviewed-numeric.tsv"));
                Logger.LogInfo($"한국어 처리 완료. 추가 {result.Added}, 검토 {result.Review}, 변경 {result.Changed}");
                // When Run reports no change, the reload step is skipped entirely.
                if (result.Changed)
                {
                    // Loaded assemblies are scanned for one defining PassiveTree.L; GetType with
                    // false returns null instead of throwing, and each ?. step turns a missing
                    // assembly, type or method into a silent no-op.
                    var pov = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x => x.GetType("PassiveTree.L", false) != null);
                    // Only a static Reload with no parameters, public or not, is matched because
                    // of Type.EmptyTypes.
                    var reload = pov?.GetType("PassiveTree.L")?.GetMethod("Reload", BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                    reload?.Invoke(null, null);
                }
                // The warning is logged only when Run counted entries that need review, and it
                // names review.tsv under the user root.
                if (result.Review > 0) { Logger.LogWarning("새 문장이나 원문 변경을 확인하세요: " + Path.Combine(userRoot, "review.tsv")); }
                // The English text is parsed again here, independently of Run, while reviewedRows
                // comes from the output file, so it holds exactly the merged rows that were
                // written.
                var sourceRows = PatchEngine.Parse(sourceText);
                var reviewedRows = PatchEngine.Read(output);
                // Installed before the English map is widened, because this bridge is built only
                // from the reviewed rows.
                NativeLookupBridge.Install(new RawTextLookup(reviewedRows), Logger);
                // Embedded runtime English fills a key when it is missing or its value is empty:
                // an english.txt row with empty text is replaced, while a non-empty row is kept as
                // it is.
                foreach (var row in PatchEngine.Parse(Resource("runtime-english.tsv")))
                {
                    if (!sourceRows.TryGetValue(row.Key, out var value) || value.Length == 0) { sourceRows[row.Key] = row.Value; }
                }
                // The hard-coded fallbacks run after the embedded ones and only add keys that are
                // still absent.
                AddRuntimeEnglish(sourceRows);
                // This and the next three installs happen after both fallback layers, so the map
                // they receive already contains the widened English.
                NativeFallbackBridge.Install(new FallbackStatLookup(reviewedRows, sourceRows), Logger);
                NativeLiteralBridge.Install(Logger);
                // These two bridges receive the same dictionary instances as the fallback bridge,
                // not copies.
                NativeReviewedLabels.Install(reviewedRows, sourceRows, Logger);
                NativePovUiBridge.Install(reviewedRows, sourceRows, Logger);
                // Copies are taken after every bridge is installed, so changes made to these two
                // copies below do not alter the dictionaries already handed to the bridges.
                var reviewedOnly = new Dictionary<string, string>(reviewedRows, StringComparer.Ordinal);
                var sourceDisplay = new Dictionary<string, string>(sourceRows, StringComparer.Ordinal);
                // Reference language files are looked up in the same folder as the matched
                // english.txt.
                var referenceDirectory = Path.GetDirectoryName(source[0]);
                // Problems found while adding aliases are passed out as messages and logged as
                // warnings; they do not go through the catch.
                ReferenceLanguageAliases.AddDirectory(
                    referenceDirectory,
                    sourceRows,
                    reviewedOnly,
                    sourceDisplay,
                    message => Logger.LogWarning(message));
                // The overlay is attached to the plugin's own GameObject and reads text through a
                // DisplayLookup built from the two copies.
                gameObject.AddComponent<ComparisonOverlay>()
                    .Configure(overlayKey, overlayEnabled, Logger, new DisplayLookup(reviewedOnly, sourceDisplay));
            }
            catch (Exception ex) { Logger.LogError("한국어 보완 또는 비교 준비 실패. 기존 파일을 확인하세요: " + ex); }
        }

        /// <summary>
        /// 캡처된 런타임 문자열과 기존 PoV 영어 파일에 없는 표시 자료, 현재
        /// PoV로 확인한 이름 변형만 추가한다. 기존 영어 값은 그대로 두어 모드
        /// 충돌 시 기존 문장을 덮어쓰지 않는다. 실제로 필요한 문장이 늘어나는
        /// 경우에만 이 자료를 갱신하고 재검수한다.
        /// </summary>
        private static void AddRuntimeEnglish(Dictionary<string, string> en)
        {
            // Each line adds a value only when the key is absent, so a key already present keeps
            // its value even when that value is empty; the embedded runtime-English loop in Awake,
            // by contrast, also replaces empty values.
            if (!en.ContainsKey("@item.pov_companion_whistle.description")) { en["@item.pov_companion_whistle.description"] = "Commands your companion. Attack: send it at the enemy you aim at, or to the place. Alternative attack: wait or follow. Block + attack: recall it. Block + alternative attack: patrol around a point. Alt-interact with a tamed creature while holding the horn to name it your companion."; }
            if (!en.ContainsKey("@item.pov_companion_whistle.name")) { en["@item.pov_companion_whistle.name"] = "Leader's Horn"; }
            if (!en.ContainsKey("@mod.name.the")) { en["@mod.name.the"] = "the"; }
            if (!en.ContainsKey("@module.AffixTierPct.RuneCraft")) { en["@module.AffixTierPct.RuneCraft"] = "rune-crafted"; }
            if (!en.ContainsKey("@module.CapacityFlat.Ammo")) { en["@module.CapacityFlat.Ammo"] = "ammo"; }
            if (!en.ContainsKey("@module.CapacityFlat.Bar")) { en["@module.CapacityFlat.Bar"] = "bar"; }
            if (!en.ContainsKey("@module.CapacityFlat.Crop")) { en["@module.CapacityFlat.Crop"] = "harvest"; }
            if (!en.ContainsKey("@module.CapacityFlat.Forage")) { en["@module.CapacityFlat.Forage"] = "forage"; }
            if (!en.ContainsKey("@module.CapacityFlat.Game")) { en["@module.CapacityFlat.Game"] = "game"; }
            if (!en.ContainsKey("@module.CapacityFlat.Log")) { en["@module.CapacityFlat.Log"] = "wood"; }
            if (!en.ContainsKey("@module.CapacityFlat.Mead")) { en["@module.CapacityFlat.Mead"] = "mead"; }
            if (!en.ContainsKey("@module.CapacityFlat.Oil")) { en["@module.CapacityFlat.Oil"] = "oil"; }
            if (!en.ContainsKey("@module.CapacityFlat.Ore")) { en["@module.CapacityFlat.Ore"] = "ore"; }
            if (!en.ContainsKey("@module.ComfortFlat.AtFire")) { en["@module.ComfortFlat.AtFire"] = "near a lit fire"; }
            if (!en.ContainsKey("@module.ComfortFlat.Torch")) { en["@module.ComfortFlat.Torch"] = "with a lit torch or lantern on you or nearby"; }
            if (!en.ContainsKey("@module.CraftDurabilityPct.Build")) { en["@module.CraftDurabilityPct.Build"] = "building and pure-wood equipment"; }
            if (!en.ContainsKey("@module.CraftDurabilityPct.Shipbuild")) { en["@module.CraftDurabilityPct.Shipbuild"] = "built ship"; }
            if (!en.ContainsKey("@module.CraftDurabilityPct.SmithEquipment")) { en["@module.CraftDurabilityPct.SmithEquipment"] = "crafted Smith equipment"; }
            if (!en.ContainsKey("@module.CraftDurabilityPct.TannerEquipment")) { en["@module.CraftDurabilityPct.TannerEquipment"] = "crafted Tanner equipment"; }
            if (!en.ContainsKey("@module.CraftLevelChance.SmithEquipment")) { en["@module.CraftLevelChance.SmithEquipment"] = "when crafting or upgrading Smith equipment"; }
            if (!en.ContainsKey("@module.CraftLevelChance.TannerEquipment")) { en["@module.CraftLevelChance.TannerEquipment"] = "when crafting or upgrading Tanner equipment"; }
            if (!en.ContainsKey("@module.DamagePct.FallingTree")) { en["@module.DamagePct.FallingTree"] = "falling tree"; }
            if (!en.ContainsKey("@module.DurationPct.AppliedOil")) { en["@module.DurationPct.AppliedOil"] = "applied oil"; }
            if (!en.ContainsKey("@module.DurationPct.ConsumedMead")) { en["@module.DurationPct.ConsumedMead"] = "consumed mead"; }
            if (!en.ContainsKey("@module.DurationPct.Feed")) { en["@module.DurationPct.Feed"] = "fed animal"; }
            if (!en.ContainsKey("@module.DurationPct.FoodEffect")) { en["@module.DurationPct.FoodEffect"] = "food"; }
            if (!en.ContainsKey("@module.DurationPct.Mead")) { en["@module.DurationPct.Mead"] = "brewed mead"; }
            if (!en.ContainsKey("@module.DurationPct.Meal")) { en["@module.DurationPct.Meal"] = "cooked food"; }
            if (!en.ContainsKey("@module.DurationPct.Oil")) { en["@module.DurationPct.Oil"] = "brewed oil"; }
            if (!en.ContainsKey("@module.DurationPct.Potion")) { en["@module.DurationPct.Potion"] = "potion"; }
            if (!en.ContainsKey("@module.DurationPct.RestedBonus")) { en["@module.DurationPct.RestedBonus"] = "Rested bonus"; }
            if (!en.ContainsKey("@module.DurationPct.Torch")) { en["@module.DurationPct.Torch"] = "torch burn"; }
            if (!en.ContainsKey("@module.DurationPct.Trinket")) { en["@module.DurationPct.Trinket"] = "trinket effect"; }
            if (!en.ContainsKey("@module.MoveSpeedPct.Swim")) { en["@module.MoveSpeedPct.Swim"] = "swim"; }
            if (!en.ContainsKey("@module.OneHitChance.VsOre")) { en["@module.OneHitChance.VsOre"] = "when mining an ore vein"; }
            if (!en.ContainsKey("@module.OneHitChance.VsTree")) { en["@module.OneHitChance.VsTree"] = "when chopping a tree"; }
            if (!en.ContainsKey("@module.PotencyPct.AppliedOil")) { en["@module.PotencyPct.AppliedOil"] = "applied oil"; }
            if (!en.ContainsKey("@module.PotencyPct.Honey")) { en["@module.PotencyPct.Honey"] = "hive honey"; }
            if (!en.ContainsKey("@module.PotencyPct.Mead")) { en["@module.PotencyPct.Mead"] = "brewed mead"; }
            if (!en.ContainsKey("@module.PotencyPct.Meal")) { en["@module.PotencyPct.Meal"] = "cooked food"; }
            if (!en.ContainsKey("@module.PotencyPct.Oil")) { en["@module.PotencyPct.Oil"] = "brewed oil"; }
            if (!en.ContainsKey("@module.PotencyPct.Potion")) { en["@module.PotencyPct.Potion"] = "potion"; }
            if (!en.ContainsKey("@module.PotencyPct.RestedBonus")) { en["@module.PotencyPct.RestedBonus"] = "Rested bonus"; }
            if (!en.ContainsKey("@module.QuantityPct.AtChest")) { en["@module.QuantityPct.AtChest"] = "chest"; }
            if (!en.ContainsKey("@module.QuantityPct.Loot")) { en["@module.QuantityPct.Loot"] = "enemy drop"; }
            if (!en.ContainsKey("@module.RangePct.Arrow")) { en["@module.RangePct.Arrow"] = "arrow"; }
            if (!en.ContainsKey("@module.RangePct.AtStation")) { en["@module.RangePct.AtStation"] = "workbench build"; }
            if (!en.ContainsKey("@module.RangePct.Bolt")) { en["@module.RangePct.Bolt"] = "bolt"; }
            if (!en.ContainsKey("@module.RangePct.Build")) { en["@module.RangePct.Build"] = "build"; }
            if (!en.ContainsKey("@module.RangePct.Jump")) { en["@module.RangePct.Jump"] = "jump"; }
            if (!en.ContainsKey("@module.RangePct.MapReveal")) { en["@module.RangePct.MapReveal"] = "map reveal"; }
            if (!en.ContainsKey("@module.RangePct.MassGather")) { en["@module.RangePct.MassGather"] = "mass gathering"; }
            if (!en.ContainsKey("@module.RangePct.Monolith")) { en["@module.RangePct.Monolith"] = "rune monolith sensing"; }
            if (!en.ContainsKey("@module.RangePct.Pickup")) { en["@module.RangePct.Pickup"] = "item pickup"; }
            if (!en.ContainsKey("@module.RangePct.Repair")) { en["@module.RangePct.Repair"] = "repair"; }
            if (!en.ContainsKey("@module.RarityPct.AtChest")) { en["@module.RarityPct.AtChest"] = "chest"; }
            if (!en.ContainsKey("@module.RarityPct.Loot")) { en["@module.RarityPct.Loot"] = "enemy drop"; }
            if (!en.ContainsKey("@module.RarityPct.RuneCraft")) { en["@module.RarityPct.RuneCraft"] = "rune-crafted affix"; }
            if (!en.ContainsKey("@module.RecipeMaterialsPct.Build")) { en["@module.RecipeMaterialsPct.Build"] = "building"; }
            if (!en.ContainsKey("@module.RecipeMaterialsPct.Rune")) { en["@module.RecipeMaterialsPct.Rune"] = "rune"; }
            if (!en.ContainsKey("@module.SaveChance.Bait")) { en["@module.SaveChance.Bait"] = "when fishing"; }
            if (!en.ContainsKey("@module.SaveChance.Brew")) { en["@module.SaveChance.Brew"] = "when brewing"; }
            if (!en.ContainsKey("@module.SaveChance.Build")) { en["@module.SaveChance.Build"] = "when building"; }
            if (!en.ContainsKey("@module.SaveChance.Cook")) { en["@module.SaveChance.Cook"] = "when cooking"; }
            if (!en.ContainsKey("@module.SaveChance.Fletch")) { en["@module.SaveChance.Fletch"] = "when fletching"; }
            if (!en.ContainsKey("@module.SaveChance.Seed")) { en["@module.SaveChance.Seed"] = "when planting"; }
            if (!en.ContainsKey("@module.SaveChance.Shipbuild")) { en["@module.SaveChance.Shipbuild"] = "when shipbuilding"; }
            if (!en.ContainsKey("@module.SaveChance.SmithEquipment")) { en["@module.SaveChance.SmithEquipment"] = "when crafting Smith equipment"; }
            if (!en.ContainsKey("@module.SaveChance.TannerEquipment")) { en["@module.SaveChance.TannerEquipment"] = "when crafting Tanner equipment"; }
            if (!en.ContainsKey("@module.StunChance.Shock")) { en["@module.StunChance.Shock"] = "against shocked targets"; }
            if (!en.ContainsKey("@module.WeightPct.Azurite")) { en["@module.WeightPct.Azurite"] = "azurite"; }
            if (!en.ContainsKey("@module.WeightPct.AzuriteDust")) { en["@module.WeightPct.AzuriteDust"] = "azurite dust"; }
            if (!en.ContainsKey("@module.WeightPct.Bar")) { en["@module.WeightPct.Bar"] = "bar"; }
            if (!en.ContainsKey("@module.WeightPct.Coal")) { en["@module.WeightPct.Coal"] = "coal"; }
            if (!en.ContainsKey("@module.WeightPct.Crop")) { en["@module.WeightPct.Crop"] = "harvest"; }
            if (!en.ContainsKey("@module.WeightPct.Game")) { en["@module.WeightPct.Game"] = "game"; }
            if (!en.ContainsKey("@module.WeightPct.Log")) { en["@module.WeightPct.Log"] = "wood"; }
            if (!en.ContainsKey("@module.WeightPct.Ore")) { en["@module.WeightPct.Ore"] = "ore"; }
            if (!en.ContainsKey("@module.WeightPct.Rune")) { en["@module.WeightPct.Rune"] = "rune"; }
            if (!en.ContainsKey("@module.WeightPct.Stone")) { en["@module.WeightPct.Stone"] = "stone"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Bee")) { en["@module.WorkSpeedPct.Bee"] = "hive filling"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Brew")) { en["@module.WorkSpeedPct.Brew"] = "fermentation"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Cook")) { en["@module.WorkSpeedPct.Cook"] = "cooking"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Crop")) { en["@module.WorkSpeedPct.Crop"] = "crop growth"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Fish")) { en["@module.WorkSpeedPct.Fish"] = "reeling"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Fletch")) { en["@module.WorkSpeedPct.Fletch"] = "fletching"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Smelt")) { en["@module.WorkSpeedPct.Smelt"] = "smelting and kiln"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.SmithEquipment")) { en["@module.WorkSpeedPct.SmithEquipment"] = "Smith crafting"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Spin")) { en["@module.WorkSpeedPct.Spin"] = "spinning"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.Tame")) { en["@module.WorkSpeedPct.Tame"] = "taming"; }
            if (!en.ContainsKey("@module.WorkSpeedPct.TannerEquipment")) { en["@module.WorkSpeedPct.TannerEquipment"] = "Tanner crafting"; }
            // The {0} and {1} placeholders are stored as literal text in the value.
            if (!en.ContainsKey("@ui.builds.count-short")) { en["@ui.builds.count-short"] = "{0} of {1}"; }
            if (!en.ContainsKey("@ui.tree-controls-help.lmb")) { en["@ui.tree-controls-help.lmb"] = "LMB"; }
            if (!en.ContainsKey("@ui.tree-controls-help.rmb")) { en["@ui.tree-controls-help.rmb"] = "RMB"; }
            // The two arrays are index-aligned and must stay the same length, since a shorter
            // sectorNames throws IndexOutOfRangeException, which Awake's catch logs. For example,
            // i = 2 builds "@craft.sector.wood.name" and assigns "Timber".
            var sectors = new[] { "road", "forge", "wood", "beast", "table", "mead" };
            var sectorNames = new[] { "Road", "Forge", "Timber", "Beast", "Table", "Mead and Herbs" };
            for (var i = 0; i < sectors.Length; i++)
            {
                var k = "@craft.sector." + sectors[i] + ".name";
                if (!en.ContainsKey(k)) { en[k] = sectorNames[i]; }
            }
            // Each path gets three keys, .name, .of and .attr, and .name and .of carry the same
            // English text here.
            if (!en.ContainsKey("@path.dreng.name")) { en["@path.dreng.name"] = "Dreng"; }
            if (!en.ContainsKey("@path.dreng.of")) { en["@path.dreng.of"] = "Dreng"; }
            if (!en.ContainsKey("@path.dreng.attr")) { en["@path.dreng.attr"] = "Strength"; }
            if (!en.ContainsKey("@path.skitalets.name")) { en["@path.skitalets.name"] = "Wanderer"; }
            if (!en.ContainsKey("@path.skitalets.of")) { en["@path.skitalets.of"] = "Wanderer"; }
            if (!en.ContainsKey("@path.skitalets.attr")) { en["@path.skitalets.attr"] = "Dexterity"; }
            if (!en.ContainsKey("@path.koldun.name")) { en["@path.koldun.name"] = "Seidman"; }
            if (!en.ContainsKey("@path.koldun.of")) { en["@path.koldun.of"] = "Seidman"; }
            if (!en.ContainsKey("@path.koldun.attr")) { en["@path.koldun.attr"] = "Intelligence"; }
            if (!en.ContainsKey("@path.ratnik.name")) { en["@path.ratnik.name"] = "Armsman"; }
            if (!en.ContainsKey("@path.ratnik.of")) { en["@path.ratnik.of"] = "Armsman"; }
            if (!en.ContainsKey("@path.ratnik.attr")) { en["@path.ratnik.attr"] = "Strength and Dexterity"; }
            if (!en.ContainsKey("@path.trickster.name")) { en["@path.trickster.name"] = "Trickster"; }
            if (!en.ContainsKey("@path.trickster.of")) { en["@path.trickster.of"] = "Trickster"; }
            if (!en.ContainsKey("@path.trickster.attr")) { en["@path.trickster.attr"] = "Dexterity and Intelligence"; }
            if (!en.ContainsKey("@path.warden.name")) { en["@path.warden.name"] = "Warden"; }
            if (!en.ContainsKey("@path.warden.of")) { en["@path.warden.of"] = "Warden"; }
            if (!en.ContainsKey("@path.warden.attr")) { en["@path.warden.attr"] = "Strength and Intelligence"; }
            if (!en.ContainsKey("@settings.loot.name")) { en["@settings.loot.name"] = "Loot and drops"; }
            if (!en.ContainsKey("@settings.group.loot-system")) { en["@settings.group.loot-system"] = "Loot system"; }
            if (!en.ContainsKey("@settings.group.loot-what")) { en["@settings.group.loot-what"] = "What drops"; }
            if (!en.ContainsKey("@settings.loot-system-on.name")) { en["@settings.loot-system-on.name"] = "Loot system"; }
            if (!en.ContainsKey("@settings.loot-system-on.about")) { en["@settings.loot-system-on.about"] = "Extra equipment, currency and runes from kills and chests; item properties and rune crafting"; }
            if (!en.ContainsKey("@settings.loot-drop-rate.name")) { en["@settings.loot-drop-rate.name"] = "Equipment drop rate"; }
            if (!en.ContainsKey("@settings.loot-drop-rate.about")) { en["@settings.loot-drop-rate.about"] = "Equipment only: currency and gems have their own rates, unique items never depend on a drop rate"; }
            if (!en.ContainsKey("@settings.loot-creature-gear.name")) { en["@settings.loot-creature-gear.name"] = "Equipment from creatures"; }
            if (!en.ContainsKey("@settings.loot-creature-gear.about")) { en["@settings.loot-creature-gear.about"] = "Off: creatures still drop currency, runes and gems, but no weapons or armour"; }
            if (!en.ContainsKey("@settings.loot-special-items.name")) { en["@settings.loot-special-items.name"] = "Special items in loot"; }
            if (!en.ContainsKey("@settings.loot-special-items.about")) { en["@settings.loot-special-items.about"] = "Dyrnwyn, Deep North gold armour, seasonal and Odin outfits can drop"; }
            if (!en.ContainsKey("@settings.vanilla-combat.name")) { en["@settings.vanilla-combat.name"] = "Vanilla combat difficulty"; }
            if (!en.ContainsKey("@settings.vanilla-combat.about")) { en["@settings.vanilla-combat.about"] = "Valheim's own Combat world modifier for this world, on top of the addon difficulty"; }
            if (!en.ContainsKey("@difficulty.settings.request")) { en["@difficulty.settings.request"] = "Changes are sent to the server and accepted only from the host or a server administrator."; }
            if (!en.ContainsKey("@difficulty.admin.loading")) { en["@difficulty.admin.loading"] = "Waiting for the host's difficulty settings…"; }
            // The {0} placeholder is kept as literal text, just like the builds counter above.
            if (!en.ContainsKey("@power.summary-biome")) { en["@power.summary-biome"] = "Monster power by biome · health, damage and loot of its creatures and its boss · {0} boss trophies offered at altars of power"; }
        }

        /// <summary>
        /// Reads an embedded resource by manifest name, which is the namespace, a dot and the file
        /// name, so "korean.txt" becomes "PoVKoreanAutoPatcher.korean.txt"; it is also passed to
        /// BeyondTranslation.Install as a delegate.
        /// </summary>
        private string Resource(string name)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PoVKoreanAutoPatcher." + name);
            // A missing resource throws instead of returning empty text, so when it is called
            // inside Awake's try the setup stops with a logged error rather than merging against
            // nothing.
            if (stream == null) { throw new InvalidDataException("기준 번역 자료 없음: " + name); }
            // StreamReader without an explicit encoding reads UTF-8 and honours a byte order mark,
            // which is how the Korean text is decoded.
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
    }
}
