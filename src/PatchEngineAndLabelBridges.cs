/*
 * Merges reviewed Korean translations into the game's tab-separated language file, and hooks a few
 * in-game text getters with Harmony postfixes so that reviewed labels replace English output.
 * PatchEngine.Run parses the English source, a seed translation, the seed's source hashes and an
 * optional numeric-review list. It keeps rows the player changed in manual.tsv, applies seed rows
 * only when the source hash still matches, and writes the target and its state files atomically.
 * The two bridge classes find their targets by reflection and check their signatures; on any
 * mismatch they log and keep the original text. Their postfixes share static lookup,
 * language-reader and Raw-field state set during Install, and swallow exceptions so display never
 * breaks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Logging;
using HarmonyLib;

namespace PoVKoreanAutoPatcher { internal static class NativePovUiBridge { internal const string Guid = "treextr.pov-ui"; private static ReviewedLabelLookup lookup; private static Func<string> readLanguage; private static FieldInfo raw; private static bool installed; public static void Install(Dictionary<string,string> ko,Dictionary<string,string> en,ManualLogSource log){
 // installed is set only after the patch succeeds, so an install that returned early can run again
 // on a later call.
 if(installed)return;
 PluginInfo info; if(!Chainloader.PluginInfos.TryGetValue(Guid,out info)||info==null||info.Instance==null)return;
 // Without any "@povui." keys in the Korean table there is nothing to show, so nothing is patched.
 if(!ko.Keys.Any(key=>key.StartsWith("@povui.",StringComparison.Ordinal)))return;
 try{
  System.Type type=info.Instance.GetType().Assembly.GetType("PovUI.EquipmentWindow",false);
  MethodInfo target; if(!PovUiContract.TrySelect(type,out target)){log.LogWarning("PoV UI 번역 연결을 생략합니다. 문구 함수 선언이 달라 원문을 유지합니다.");return;}
  // The language owner type is searched across every loaded assembly, because it need not live in
  // the plugin's assembly.
  Assembly localizationAssembly=AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a=>a.GetType("PassiveTree.L",false)!=null);
  System.Type localization=localizationAssembly==null?null:localizationAssembly.GetType("PassiveTree.L",false);
  const BindingFlags flags=BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic;
  MethodInfo language=localization==null?null:localization.GetMethod("CurrentLanguage",flags,null,Type.EmptyTypes,null);
  FieldInfo rawField=localization==null?null:localization.GetField("Raw",flags);
  // These checks make the later steps valid: CreateDelegate to Func<string> needs a static,
  // parameterless method returning string, and the postfix unboxes Raw as bool.
  if(language==null||!language.IsStatic||language.ReturnType!=typeof(string)||language.ContainsGenericParameters||rawField==null||!rawField.IsStatic||rawField.FieldType!=typeof(bool)){log.LogWarning("PoV UI 번역 연결을 생략합니다. 언어 조회 선언이 달라 원문을 유지합니다.");return;}
  var foreground=new ReviewedLabelLookup("@povui.",ko,en);
  Func<string> languageReader=(Func<string>)Delegate.CreateDelegate(typeof(Func<string>),language);
  MethodInfo after=typeof(NativePovUiBridge).GetMethod(nameof(AfterText),BindingFlags.Static|BindingFlags.NonPublic);
  Harmony patcher=new Harmony("korean.pov.autopatcher.povui");
  patcher.Patch(target,postfix:new HarmonyMethod(after));
  // The statics are assigned together only after Patch returns, so until then AfterText sees a
  // null lookup and returns at once.
  lookup=foreground; readLanguage=languageReader; raw=rawField; installed=true;
  // The gem-word hook reuses the same Harmony instance; if it fails, it logs on its own and leaves
  // the first patch in place.
  InstallGemWords(info.Instance.GetType().Assembly,patcher,log);
  log.LogInfo("선택 설치된 PoV UI의 검수 문구를 연결했습니다. 한국어와 정확한 키·원문이 맞을 때만 적용합니다.");
 }catch(Exception ex){log.LogWarning("PoV UI 번역 연결을 생략합니다. 기존 문구는 유지합니다: "+ex.GetType().Name);}
} private static void InstallGemWords(Assembly assembly,Harmony harmony,ManualLogSource log){
 System.Type type=assembly.GetType("PovUI.LegacyGemCard",false); if(type==null)return;
 try{
  const BindingFlags flags=BindingFlags.DeclaredOnly|BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic;
  MethodInfo word=type.GetMethod("Word",flags,null,new Type[]{typeof(string),typeof(string),typeof(string),typeof(string)},null);
  // A null method body rules out methods without IL, which Harmony cannot patch.
  if(word==null||word.ReturnType!=typeof(string)||word.ContainsGenericParameters||word.GetMethodBody()==null)return;
  MethodInfo after=typeof(NativePovUiBridge).GetMethod(nameof(AfterGemWord),BindingFlags.Static|BindingFlags.NonPublic);
  harmony.Patch(word,postfix:new HarmonyMethod(after));
 }catch(Exception ex){log.LogWarning("PoV UI 대체 보석 카드의 원문을 유지합니다. "+ex.GetType().Name);}
} private static void AfterGemWord(string __0,ref string __result){if(!string.IsNullOrEmpty(__0)&&string.Equals(__0,__result,StringComparison.Ordinal))AfterText("gem-word."+__0,ref __result);} private static void AfterText(string __0,ref string __result){ if(lookup==null||string.IsNullOrEmpty(__0)||string.IsNullOrEmpty(__result))return; try{ string translated; if(lookup.TryGet(__0,__result,readLanguage(),(bool)raw.GetValue(null),out translated))__result=translated; }catch{} }}
}
namespace PoVKoreanAutoPatcher { internal static class NativeReviewedLabels { private static ReviewedLabelLookup gear; private static LegacyAffixLabelLookup legacy; private static FieldInfo raw,idField,revField,textField; private static Func<string> readLanguage; private static bool attempted; public static void Install(Dictionary<string,string> ko,Dictionary<string,string> en,ManualLogSource log){ if(attempted)return; attempted=true;
 // attempted is already set before this work starts, so a failed install is never retried, unlike
 // the PoV UI bridge. raw is stored before it is checked, but the postfixes only use it after a
 // hook is installed.
 try{ Assembly assembly=AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a=>a.GetType("PassiveTree.L",false)!=null); System.Type owner=assembly==null?null:assembly.GetType("PassiveTree.L",false); const BindingFlags flags=BindingFlags.Public|BindingFlags.Static|BindingFlags.NonPublic; MethodInfo language=owner==null?null:owner.GetMethod("CurrentLanguage",flags,null,Type.EmptyTypes,null); raw=owner==null?null:owner.GetField("Raw",flags); if(language==null||language.ReturnType!=typeof(string)||raw==null||raw.FieldType!=typeof(bool)||!raw.IsStatic){log.LogWarning("고정 문구 표시 연결을 생략합니다. 언어 조회 선언이 바뀌었습니다.");return;} readLanguage=(Func<string>)Delegate.CreateDelegate(typeof(Func<string>),language);
  // The gear hook and the affix hook are independent; either may be skipped while the other still
  // installs.
  System.Type words=assembly.GetType("PassiveTree.Gear.Words",false); MethodInfo get=words==null?null:words.GetMethod("Get",flags,null,new Type[]{typeof(string)},null); if(get!=null&&get.IsStatic&&get.ReturnType==typeof(string)){ gear=new ReviewedLabelLookup("@gear.words.",ko,en); new Harmony("korean.pov.autopatcher.gearwords").Patch(get,postfix:new HarmonyMethod(typeof(NativeReviewedLabels).GetMethod(nameof(AfterGear),flags))); log.LogInfo("장비창의 검수된 고정 문구를 한국어 표시 파일에 연결했습니다."); }else log.LogWarning("장비창 고정 문구 연결을 생략합니다. 조회 선언이 바뀌었습니다.");
  // Id, Rev and Text are cached because the postfix reads them from each instance, and their types
  // are checked so the casts in AfterAffix hold.
  System.Type affix=assembly.GetType("PassiveTree.Loot.LootCatalog+AffixDef",false); MethodInfo shown=affix==null?null:affix.GetMethod("get_Shown",BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic,null,Type.EmptyTypes,null); idField=affix==null?null:affix.GetField("Id",BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic); revField=affix==null?null:affix.GetField("Rev",BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic); textField=affix==null?null:affix.GetField("Text",BindingFlags.Public|BindingFlags.Instance|BindingFlags.NonPublic); if(shown!=null&&!shown.IsStatic&&shown.ReturnType==typeof(string)&&idField!=null&&idField.FieldType==typeof(string)&&revField!=null&&revField.FieldType==typeof(int)&&textField!=null&&textField.FieldType==typeof(string)){ legacy=new LegacyAffixLabelLookup(ko,en); new Harmony("korean.pov.autopatcher.legacyaffixes").Patch(shown,postfix:new HarmonyMethod(typeof(NativeReviewedLabels).GetMethod(nameof(AfterAffix),flags))); log.LogInfo("구버전 속성 설명의 검수된 고정 문구를 별도 표시 키에 연결했습니다."); }else log.LogWarning("구버전 속성 문구 연결을 생략합니다. 조회 선언이 바뀌었습니다.");
 }catch(Exception ex){log.LogWarning("추가 고정 문구 연결을 생략합니다. 기존 표시를 유지합니다: "+ex.GetType().Name);} }
 /// <summary>
 /// Skips whenever Raw is true, then passes false to TryGet because Raw is already known to be
 /// false.
 /// </summary>
 private static void AfterGear(string __0,ref string __result){ try{ string translated; if(gear!=null&&!(bool)raw.GetValue(null)&&gear.TryGet(__0,__result,readLanguage(),false,out translated))__result=translated; }catch{} }
 /// <summary>
 /// The legacy key is built from the instance's Id, Rev and Text fields rather than the getter's
 /// return value.
 /// </summary>
 private static void AfterAffix(object __instance,ref string __result){ try{ string translated; if(legacy!=null&&__instance!=null&&!(bool)raw.GetValue(null)&&legacy.TryGet((string)idField.GetValue(__instance),(int)revField.GetValue(__instance),(string)textField.GetValue(__instance),readLanguage(),false,out translated))__result=translated; }catch{} } } }
namespace PoVKoreanAutoPatcher {
 /// <summary>
 /// Added counts source keys newly placed from the seed; Manual counts source keys served from
 /// manual rows; Backup stays null unless an existing target was copied.
 /// </summary>
 public sealed class PatchResult{public bool Changed;public int Added;public int Review;public int Manual;public string Backup;}
 public static class PatchEngine {
  /// <summary>
  /// Line endings are normalized and a BOM is trimmed per line. Blank, "#" and tab-less lines are
  /// skipped, and an empty value is allowed. An empty key or a second tab throws, and a repeated
  /// key is tolerated only with an identical value.
  /// </summary>
  public static Dictionary<string,string> Parse(string text){var rows=new Dictionary<string,string>(StringComparer.Ordinal);foreach(string raw in text.Replace("\r\n","\n").Split('\n')){string line=raw.TrimStart('\uFEFF');if(line.Length==0||line.StartsWith("#"))continue;int tab=line.IndexOf('\t');if(tab<0)continue;string key=line.Substring(0,tab),value=line.Substring(tab+1);if(key.Length==0||value.IndexOf('\t')>=0)throw new InvalidDataException("잘못된 탭 구분: "+key);if(rows.ContainsKey(key)){if(rows[key]!=value)throw new InvalidDataException("내용이 다른 중복 키: "+key);continue;}rows.Add(key,value);}return rows;}
  /// <summary>
  /// A missing file reads as an empty dictionary, as on a first run.
  /// </summary>
  public static Dictionary<string,string> Read(string path){return File.Exists(path)?Parse(File.ReadAllText(path,Encoding.UTF8)):new Dictionary<string,string>(StringComparer.Ordinal);} 
  /// <summary>
  /// Lowercase hex SHA-256 of the UTF-8 bytes, always 64 characters.
  /// </summary>
  public static string Hash(string text){using(var sha=System.Security.Cryptography.SHA256.Create())return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-","").ToLowerInvariant();} 
  /// <summary>
  /// Collects placeholders, tags, literal backslash-n and numbers, then sorts them, so order may
  /// change but counts may not. For example, "Deal {0} to 3 foes" gives ["3","{0}"].
  /// </summary>
  static string[] Tokens(string text){return Regex.Matches(text,@"\{[^{}]+\}|<[^>]*>|\\n|\d+(?:\.\d+)?").Cast<Match>().Select(x=>x.Value).OrderBy(x=>x,StringComparer.Ordinal).ToArray();} 
  /// <summary>
  /// A translation must stay on one line without tabs, or the file format breaks. "적 3명에게 {0}"
  /// passes against "Deal {0} to 3 foes"; changing 3 to 4 fails.
  /// </summary>
  public static bool Valid(string source,string value){return !value.Contains("\n")&&!value.Contains("\r")&&!value.Contains("\t")&&Tokens(source).SequenceEqual(Tokens(value));} 
  public static string Serialize(Dictionary<string,string> rows){return string.Join("\n",rows.OrderBy(x=>x.Key,StringComparer.Ordinal).Select(x=>x.Key+"\t"+x.Value).ToArray())+"\n";}
  /// <summary>
  /// The text goes to a unique temp file beside the target and then replaces or moves into place,
  /// so the target is either the old or the new file; the finally block removes a temp file left by
  /// a failure.
  /// </summary>
  public static void Atomic(string path,string text){string dir=Path.GetDirectoryName(path);Directory.CreateDirectory(dir);string tmp=path+".tmp."+Guid.NewGuid().ToString("N");try{File.WriteAllText(tmp,text,new UTF8Encoding(false));if(File.Exists(path))File.Replace(tmp,path,null);else File.Move(tmp,path);}finally{if(File.Exists(tmp))File.Delete(tmp);}}
  public static bool Protected(string key){return key.EndsWith(".forms")||key.EndsWith(".unit")||(key.EndsWith(".tags")&&!key.StartsWith("@ui.",StringComparison.Ordinal))||key.EndsWith(".letter");}
  /// <summary>
  /// Throws before anything is written if the source is empty. output starts as a copy of the
  /// current file, so keys missing from the source survive.
  /// </summary>
  public static PatchResult Run(string sourceText,string seedText,string hashesText,string target,string state,string archive,string numericReviewed=""){var source=Parse(sourceText);if(source.Count==0)throw new InvalidDataException("영어 원문이 비어 있습니다.");var numeric=Parse(numericReviewed);var seed=Parse(seedText);var seedHashes=Parse(hashesText);var current=Read(target);var oldHashes=Read(Path.Combine(state,"source-hashes.tsv"));var previous=Read(Path.Combine(state,"last-applied.tsv"));string manualPath=Path.Combine(state,"manual.tsv");var manual=Read(manualPath);var result=new PatchResult();var review=new Dictionary<string,string>();var output=new Dictionary<string,string>(current,StringComparer.Ordinal);
   // If a key was applied last run, any difference other than the English source counts as a
   // player edit, so a file restored to English is patched again. Otherwise a value is
   // manual when it differs from both seed and source; with no seed row, a value equal to the
   // English source is not manual.
   foreach(var pair in current){string old;if(previous.TryGetValue(pair.Key,out old)){if(old!=pair.Value&&(!source.ContainsKey(pair.Key)||source[pair.Key]!=pair.Value))manual[pair.Key]=pair.Value;continue;}if(seed.TryGetValue(pair.Key,out old)&&old!=pair.Value&&(!source.ContainsKey(pair.Key)||source[pair.Key]!=pair.Value)){manual[pair.Key]=pair.Value;continue;}if(!seed.ContainsKey(pair.Key)){if(!source.ContainsKey(pair.Key)||source[pair.Key]!=pair.Value)manual[pair.Key]=pair.Value;}}
   // Manual rows always win. They are flagged when the source changed since the last run or no
   // longer matches the seed's hash; a token mismatch replaces that reason.
   foreach(var pair in source){string key=pair.Key,newHash=Hash(pair.Value),translated=null,old;bool changed=oldHashes.TryGetValue(key,out old)&&old!=newHash;if(manual.TryGetValue(key,out translated)){output[key]=translated;result.Manual++;if(changed||seedHashes.TryGetValue(key,out old)&&old!=newHash)review[key]="수동 번역 검토\t"+pair.Value;if(!Valid(pair.Value,translated))review[key]="수동 번역 보호 기호 검토\t"+pair.Value;continue;}
    // A seed row is used only when its recorded hash equals the current source hash. A
    // numeric-review entry equal to "sourceHash|translationHash" lets numbers differ as long as
    // placeholders, tags and \n still match. Otherwise the English text is written and a reason is
    // recorded.
    bool canUse=seedHashes.TryGetValue(key,out old)&&old==newHash&&seed.TryGetValue(key,out translated);if(!canUse)translated=null;string numericHash;bool reviewedNumber=canUse&&numeric.TryGetValue(key,out numericHash)&&numericHash==newHash+"|"+Hash(translated)&&Regex.Matches(pair.Value,@"\{[^{}]+\}|<[^>]*>|\\n").Cast<Match>().Select(x=>x.Value).OrderBy(x=>x,StringComparer.Ordinal).SequenceEqual(Regex.Matches(translated,@"\{[^{}]+\}|<[^>]*>|\\n").Cast<Match>().Select(x=>x.Value).OrderBy(x=>x,StringComparer.Ordinal));if(canUse&&(Protected(key)||Valid(pair.Value,translated)||reviewedNumber)){if(!output.ContainsKey(key))result.Added++;output[key]=translated;}else{review[key]=(canUse?"보호 기호 불일치":changed?"원문 변경":"번역 대조 자료 없음")+"\t"+pair.Value;output[key]=pair.Value;}}
   // Seed-only keys are refilled unless manual, and only when absent or still equal to the last
   // applied value.
   string last;foreach(var pair in seed)if(!source.ContainsKey(pair.Key)&&!manual.ContainsKey(pair.Key)&&(!output.ContainsKey(pair.Key)||(previous.TryGetValue(pair.Key,out last)&&output[pair.Key]==last)))output[pair.Key]=pair.Value;
   // Keys hashed last run but gone from the source stay translated and are listed for review.
   foreach(string key in oldHashes.Keys)if(!source.ContainsKey(key))review[key]="원문에서 사라짐: 번역 보존\t"+(output.ContainsKey(key)?output[key]:"");
   // Manual rows are applied last so seed-only rows cannot override them. The serialized text must
   // parse back to the same count. A timestamped backup is copied without overwriting, and only
   // when an existing target will change.
   foreach(var pair in manual)output[pair.Key]=pair.Value;result.Review=review.Count;bool same=current.Count==output.Count&&current.All(x=>output.ContainsKey(x.Key)&&output[x.Key]==x.Value);string serialized=Serialize(output);if(Parse(serialized).Count!=output.Count)throw new InvalidDataException("출력 검증 실패");if(!same){if(File.Exists(target)){Directory.CreateDirectory(archive);result.Backup=Path.Combine(archive,"korea_b_"+DateTime.Now.ToString("yyyyMMdd-HHmmss-fff")+".txt");File.Copy(target,result.Backup,false);}Atomic(target,serialized);result.Changed=true;}
   // State files are rewritten even when the target did not change, so source hashes advance and a
   // changed source is flagged as changed on only one run.
   Directory.CreateDirectory(state);Atomic(manualPath,Serialize(manual));Atomic(Path.Combine(state,"source-hashes.tsv"),Serialize(source.ToDictionary(x=>x.Key,x=>Hash(x.Value),StringComparer.Ordinal)));Atomic(Path.Combine(state,"last-applied.tsv"),serialized);Atomic(Path.Combine(state,"review.tsv"),"# 검토 사유와 현재 원문입니다. 수정할 번역은 manual.tsv에 키와 탭으로 입력하세요.\n"+string.Join("\n",review.Select(x=>x.Key+"\t"+x.Value).ToArray())+"\n");Atomic(Path.Combine(state,"status.txt"),"PoVKoreanAutoPatcher 1.0.4\n처리 시각: "+DateTime.Now.ToString("s")+"\n원문 해시: "+Hash(sourceText)+"\n추가: "+result.Added+"\n수동 보호: "+result.Manual+"\n검토 필요: "+result.Review+"\n적용 방식: 검수본의 동일 키와 원문 해시 확인\n자동번역 생성 기능: 없음\n미검수 문장: 영어 원문 유지 후 검토 목록 기록\n");return result;}
 }
}
