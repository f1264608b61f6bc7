/*
 * Makes two tablet lines that come back untranslated in Korean show Korean text, using a Harmony
 * postfix on the Beyond catalog's two-string Text method. Install finds the catalog's _sourceKeys
 * field and Text method by reflection, checks their shapes, patches once and caches the field;
 * AfterText reads that field on every call.
 */
using System.Reflection;
using HarmonyLib;
namespace PoVKoreanAutoPatcher {
internal static class BeyondTabletText {
 private const string Overflow="Overflowing transfer chance: {0}";
 private const string Optional="Increased chance to transfer optional reflected properties: {0}";
 private static FieldInfo sourceKeysField;
 /// <summary>
 /// Returns true at once when the field is already cached, so a repeat call never patches twice.
 /// Returns false without patching when the type, field or method is missing, has another signature
 /// or has no body. The field is stored only after Patch returns, so a Patch exception leaves a
 /// later call free to retry.
 /// </summary>
 internal static bool Install(Assembly assembly){if(sourceKeysField!=null)return true;var catalogType=assembly.GetType("Beyond.Plugin.LocalizationCatalog",false);if(catalogType==null)return false;var sourceKeys=catalogType.GetField("_sourceKeys",BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly);var text=catalogType.GetMethod("Text",BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic|BindingFlags.DeclaredOnly,null,new[]{typeof(string),typeof(string)},null);if(sourceKeys==null||sourceKeys.FieldType!=typeof(System.Collections.Generic.Dictionary<string,string>))return false;if(text==null||text.ReturnType!=typeof(string)||text.ContainsGenericParameters||text.GetMethodBody()==null)return false;var after=typeof(BeyondTabletText).GetMethod("AfterText",BindingFlags.Static|BindingFlags.NonPublic);new Harmony("korean.pov.autopatcher.beyond-tablet").Patch(text,postfix:new HarmonyMethod(after));sourceKeysField=sourceKeys;return true;}
 /// <summary>
 /// Acts only when the language argument is exactly "Korean" and the result equals the source,
 /// meaning no Korean text was found. Only the two known sources are replaced, and only when this
 /// catalog's _sourceKeys lacks that key, so a defined entry wins; e.g. Overflow returned unchanged
 /// becomes the Korean string with {0} kept.
 /// </summary>
 private static void AfterText(object __instance,string __0,string __1,ref string __result){if(!string.Equals(__1,"Korean",System.StringComparison.Ordinal)||!string.Equals(__0,__result,System.StringComparison.Ordinal))return;string updated=__0==Overflow?"‘넘치는’ 효과로 속성을 옮길 확률: {0}":__0==Optional?"추가 속성을 옮길 확률 증가: {0}":null;var keys=sourceKeysField==null?null:sourceKeysField.GetValue(__instance) as System.Collections.Generic.Dictionary<string,string>;if(updated!=null&&keys!=null&&!keys.ContainsKey(__0))__result=updated;}
}}
