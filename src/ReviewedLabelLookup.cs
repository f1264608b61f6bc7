/*
 * Returns a reviewed Korean label only when the language is Korean, raw mode is off, the stored
 * English for the prefixed key equals the normalized source, and the translation contains Hangul
 * and passes PatchEngine.Valid. Normalize turns CRLF and LF into a literal backslash-n so live
 * text compares with stored originals, and the result turns those escapes back into line breaks.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
namespace PoVKoreanAutoPatcher{public sealed class ReviewedLabelLookup{private readonly string prefix;private readonly Dictionary<string,string> ko,en;public ReviewedLabelLookup(string prefix,Dictionary<string,string> translations,Dictionary<string,string> originals){if(prefix!="@gear.words."&&prefix!="@legacy.loot.affix."&&prefix!="@povui."){throw new ArgumentException("허용되지 않은 표시 키");}this.prefix=prefix;ko=translations;en=originals;}public static string Normalize(string text){return (text??"").Replace("\r\n","\n").Replace("\n","\\n");}public bool TryGet(string id,string source,string language,bool raw,out string value){value=null;if(raw||!string.Equals(language,"Korean",StringComparison.OrdinalIgnoreCase)||string.IsNullOrEmpty(id)||source==null){return false;}string key=prefix+id,original,translated;if(!en.TryGetValue(key,out original)||Normalize(source)!=original||!ko.TryGetValue(key,out translated)||!Regex.IsMatch(translated,"[가-힣]")||!PatchEngine.Valid(original,translated)){return false;}value=translated.Replace("\\n","\n");return true;}}
/// <summary>
/// Only revision 1 is served, by looking up the id plus ".rev1"; any other revision returns false
/// with a null value.
/// </summary>
public sealed class LegacyAffixLabelLookup{private readonly ReviewedLabelLookup lookup;public LegacyAffixLabelLookup(Dictionary<string,string> ko,Dictionary<string,string> en){lookup=new ReviewedLabelLookup("@legacy.loot.affix.",ko,en);}public bool TryGet(string id,int revision,string source,string language,bool raw,out string value){value=null;return revision==1&&lookup.TryGet(id+".rev1",source,language,raw,out value);}}}
