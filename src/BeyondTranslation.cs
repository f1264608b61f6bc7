/*
 * Merges Korean entries from the supplied resource text into the Beyond plugin's localization
 * catalog, then installs the tablet-text postfix. Install finds the plugin in BepInEx's
 * loaded-plugin table and runs Apply with a lazy reader for "Beyond.Korean.json". Only if that
 * succeeds does it go on to BeyondTabletText.Install. Every failure is logged as a warning, never
 * rethrown.
 */
using System; using System.Collections.Generic; using System.Reflection; using BepInEx; using BepInEx.Bootstrap; using BepInEx.Logging;
namespace PoVKoreanAutoPatcher {
internal static class BeyondTranslation {
 /// <summary>
 /// Plugin id looked up in Chainloader.PluginInfos; Install returns silently when that plugin is
 /// absent or has no instance.
 /// </summary>
 internal const string Guid="brom8.beyond";
 private const string Language="Korean";const BindingFlags Static=BindingFlags.Static|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly;const BindingFlags Instance=BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.Instance|BindingFlags.DeclaredOnly;
 /// <summary>
 /// The two steps have separate try blocks. A mismatch (-1) or an exception in Apply returns before
 /// the tablet hook is tried. A hook failure leaves the keys Apply already added in place.
 /// </summary>
 public static void Install(Func<string,string> resource,ManualLogSource log){PluginInfo info;if(!Chainloader.PluginInfos.TryGetValue(Guid,out info)||info==null||info.Instance==null)return;var assembly=info.Instance.GetType().Assembly;try{int count=Apply(assembly,()=>resource("Beyond.Korean.json"));if(count<0){log.LogWarning("비욘드의 번역 사전 구조가 달라 기존 언어를 사용합니다.");return;}log.LogInfo("비욘드 한국어 "+count+"키를 추가했습니다.");}catch(Exception error){log.LogWarning("비욘드 번역을 연결하지 못했습니다. "+error.GetBaseException().GetType().Name);return;}try{if(!BeyondTabletText.Install(assembly))log.LogWarning("비욘드 석판 문구의 연결 구조가 달라 기존 표시를 사용합니다.");}catch(Exception error){log.LogWarning("비욘드 석판 문구를 연결하지 못했습니다. "+error.GetBaseException().GetType().Name);}}
 /// <summary>
 /// Returns -1 when any reflected member is missing or has another type, leaving the catalog
 /// untouched; readKorean runs only after every check passes. A key is added only if the English
 /// table has it and the Korean table does not, so existing Korean entries are never overwritten
 /// and keys unknown to English are dropped. Example: JSON keys A,B,C with English A,B and Korean B
 /// gives missing={A}, and Add's count is returned. An empty set returns 0 without calling Add.
 /// </summary>
 internal static int Apply(Assembly assembly,Func<string> readKorean){var lType=assembly.GetType("Beyond.Plugin.L",false);var catalogType=assembly.GetType("Beyond.Plugin.LocalizationCatalog",false);if(lType==null||catalogType==null)return -1;var catalogField=lType.GetField("_catalog",Static);var languages=catalogType.GetField("_languages",Instance);var english=catalogType.GetField("_english",Instance);var dictionaryType=typeof(Dictionary<string,string>);var read=catalogType.GetMethod("Read",Static,null,new[]{typeof(string)},null);var add=catalogType.GetMethod("Add",Instance,null,new[]{typeof(string),dictionaryType,typeof(Action<string>)},null);if(catalogField==null||catalogField.FieldType!=catalogType||languages==null||languages.FieldType!=typeof(Dictionary<string,Dictionary<string,string>>)||english==null||english.FieldType!=dictionaryType||read==null||read.ReturnType!=dictionaryType||read.ContainsGenericParameters||add==null||add.ReturnType!=typeof(int)||add.ContainsGenericParameters)return -1;var catalog=catalogField.GetValue(null);if(catalog==null)return -1;var all=(Dictionary<string,Dictionary<string,string>>)languages.GetValue(catalog);var current=(Dictionary<string,string>)english.GetValue(catalog);if(all==null||current==null)return -1;var translated=(Dictionary<string,string>)read.Invoke(null,new object[]{readKorean()});Dictionary<string,string> existingKorean;all.TryGetValue(Language,out existingKorean);var missing=new Dictionary<string,string>(StringComparer.Ordinal);foreach(var pair in translated)if(current.ContainsKey(pair.Key)&&(existingKorean==null||!existingKorean.ContainsKey(pair.Key)))missing.Add(pair.Key,pair.Value);if(missing.Count==0)return 0;return (int)add.Invoke(catalog,new object[]{Language,missing,null});}
}}
