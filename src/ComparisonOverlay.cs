/*
 * Shows a read-only comparison window over the passive-tree window, listing each visible label's
 * text beside the English that DisplayLookup gives for it. Configure must run first: it finds the
 * tree window type by reflection and keeps its Instance, IsOpen, Root and bugsBtn members.
 * LateUpdate polls them every frame, builds the canvas on first show, repositions it and toggles
 * it on the hotkey. Capture gathers labels and passes them to ComparisonPage.Build. Any exception
 * in LateUpdate switches the overlay off for the component's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using BepInEx.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PoVKoreanAutoPatcher {
 /// <summary>
 /// LateUpdate does nothing until Configure has set key; the canvas it builds is parented under
 /// this component's own transform.
 /// </summary>
 public sealed class ComparisonOverlay:MonoBehaviour{
  private ConfigEntry<KeyboardShortcut> key;private ConfigEntry<bool> useOverlay;private ManualLogSource log;private FieldInfo instance;
  private FieldInfo reportButton;
  private PropertyInfo isOpen;private PropertyInfo rootProperty;private DisplayLookup english;private GameObject overlay;private GameObject viewer;
  /// <summary>
  /// active is true only while the tree root is showing, and Toggle ignores clicks otherwise;
  /// failed is set once in LateUpdate's catch and never cleared; shownKey holds the last hotkey
  /// text written, so the key label is reassigned only when the shortcut changes.
  /// </summary>
  private RectTransform panel;private RectTransform viewerPanel;private RectTransform content;private TMP_Text keyText;private TMP_Text hint;private TMP_Text body;private ScrollRect scroll;private Transform currentRoot;private bool active;private bool failed;private string shownKey;
  /// <summary>
  /// Uses the first loaded assembly that defines PassiveTree.UI.TreeWindow. It throws if there is
  /// none, or if Instance, IsOpen or Root is missing. bugsBtn may be null, in which case Position
  /// falls back to a fixed spot.
  /// </summary>
  public void Configure(ConfigEntry<KeyboardShortcut> shortcut,ConfigEntry<bool> use,ManualLogSource logger,DisplayLookup en){key=shortcut;useOverlay=use;log=logger;english=en;var assembly=AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(x=>x.GetType("PassiveTree.UI.TreeWindow",false)!=null);if(assembly==null)throw new InvalidOperationException("PoV 창을 찾지 못했습니다.");var window=assembly.GetType("PassiveTree.UI.TreeWindow");var flags=BindingFlags.Static|BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic;instance=window.GetField("Instance",flags);isOpen=window.GetProperty("IsOpen",flags);rootProperty=window.GetProperty("Root",flags);reportButton=window.GetField("bugsBtn",flags);if(instance==null||isOpen==null||rootProperty==null)throw new InvalidOperationException("PoV 창 감지 선언이 바뀌었습니다.");}
  /// <summary>
  /// True while the selected UI object is a TextMeshPro or legacy input field, so the hotkey is not
  /// acted on while the player types.
  /// </summary>
  private bool Typing(){var current=EventSystem.current;var selected=current==null?null:current.currentSelectedGameObject;return selected!=null&&(selected.GetComponent<TMP_InputField>()!=null||selected.GetComponent<InputField>()!=null);}
  /// <summary>
  /// Anchor and pivot are both top-left, so pos is measured from the parent's top-left corner and
  /// negative y moves down. The object is inactive while the text component is added and set up,
  /// then reactivated. raycastTarget is off so labels never catch clicks.
  /// </summary>
  private TMP_Text Label(string name,Transform parent,Vector2 pos,Vector2 size,TMP_FontAsset font,int fontSize,bool wrap=false){var item=new GameObject(name,typeof(RectTransform));var rect=(RectTransform)item.transform;rect.SetParent(parent,false);rect.anchorMin=rect.anchorMax=new Vector2(0,1);rect.pivot=new Vector2(0,1);rect.anchoredPosition=pos;rect.sizeDelta=size;item.SetActive(false);var txt=item.AddComponent<TextMeshProUGUI>();txt.font=font;txt.fontSize=fontSize;txt.color=new Color(0.94f,0.91f,0.81f,.95f);txt.raycastTarget=false;txt.textWrappingMode=wrap?TextWrappingModes.Normal:TextWrappingModes.NoWrap;item.SetActive(true);return txt;}
  /// <summary>
  /// Navigation is None so keyboard or pad navigation cannot land on the button. The caption label
  /// fills the button and shows the same name that becomes the GameObject's name.
  /// </summary>
  private Button MakeButton(string name,Transform parent,Vector2 pos,Vector2 size,TMP_FontAsset font,UnityEngine.Events.UnityAction click){var item=new GameObject(name,typeof(RectTransform),typeof(Image),typeof(Outline),typeof(Button));var rect=(RectTransform)item.transform;rect.SetParent(parent,false);rect.anchorMin=rect.anchorMax=new Vector2(0,1);rect.pivot=new Vector2(0,1);rect.anchoredPosition=pos;rect.sizeDelta=size;var bg=item.GetComponent<Image>();bg.color=new Color(.04f,.09f,.1f,.96f);item.GetComponent<Outline>().effectColor=new Color(.7f,.52f,.24f,.9f);var button=item.GetComponent<Button>();button.targetGraphic=bg;button.navigation=new Navigation{mode=Navigation.Mode.None};button.onClick.AddListener(click);var text=Label("표시",rect,Vector2.zero,size,font,15);text.text=name;text.alignment=TextAlignmentOptions.Center;return button;}
  /// <summary>
  /// Takes the first font among the root's labels, inactive ones included, that can render '한'. It
  /// throws while none exists; LateUpdate's catch turns that into a permanent stop. The canvas is
  /// screen-space overlay at sorting order 32760, so it draws above canvases with lower orders. It
  /// scales from a 1920x1080 reference, blended halfway between width and height, so every position
  /// below is in reference units. The key button's text auto-sizes between 9 and 18 to fit the
  /// shortcut name.
  /// </summary>
  private void Create(Transform root){var font=root.GetComponentsInChildren<TMP_Text>(true).Where(x=>x.font!=null&&x.font.HasCharacter('한',true,true)).Select(x=>x.font).FirstOrDefault();if(font==null)throw new InvalidOperationException("한국어 글꼴이 아직 준비되지 않았습니다.");overlay=new GameObject("PoVKoreanReadOnlyComparison",typeof(RectTransform),typeof(Canvas),typeof(CanvasScaler),typeof(GraphicRaycaster));overlay.transform.SetParent(transform,false);var canvas=overlay.GetComponent<Canvas>();canvas.renderMode=RenderMode.ScreenSpaceOverlay;canvas.sortingOrder=32760;var scaler=overlay.GetComponent<CanvasScaler>();scaler.uiScaleMode=CanvasScaler.ScaleMode.ScaleWithScreenSize;scaler.referenceResolution=new Vector2(1920,1080);scaler.matchWidthOrHeight=.5f;var panelObject=new GameObject("독립 비교 안내",typeof(RectTransform));panel=(RectTransform)panelObject.transform;panel.SetParent(overlay.transform,false);panel.anchorMin=panel.anchorMax=new Vector2(0,1);panel.pivot=new Vector2(0,1);panel.sizeDelta=new Vector2(600,42);var keyButton=MakeButton("키",panel,Vector2.zero,new Vector2(66,34),font,Toggle);keyText=keyButton.GetComponentsInChildren<TMP_Text>(true).First();keyText.enableAutoSizing=true;keyText.fontSizeMin=9;keyText.fontSizeMax=18;hint=Label("한국어 안내",panel,new Vector2(78,0),new Vector2(520,42),font,13);
   // Anchored bottom-left; the starting position here is replaced by Position every frame.
   viewer=new GameObject("독립 원문 대조창",typeof(RectTransform),typeof(Image),typeof(Outline));viewerPanel=(RectTransform)viewer.transform;viewerPanel.SetParent(overlay.transform,false);viewerPanel.anchorMin=viewerPanel.anchorMax=new Vector2(0,0);viewerPanel.pivot=new Vector2(0,0);viewerPanel.anchoredPosition=new Vector2(26,145);viewerPanel.sizeDelta=new Vector2(790,440);viewer.GetComponent<Image>().color=new Color(.02f,.055f,.065f,.97f);viewer.GetComponent<Outline>().effectColor=new Color(.72f,.54f,.25f,1);
   var title=Label("제목",viewerPanel,new Vector2(14,-10),new Vector2(450,26),font,18);title.text="영어 원문 대조 · 화면 문구는 변경하지 않습니다";MakeButton("다시 읽기",viewerPanel,new Vector2(575,-9),new Vector2(110,30),font,Capture);MakeButton("닫기",viewerPanel,new Vector2(700,-9),new Vector2(75,30),font,Toggle);var note=Label("사용 안내",viewerPanel,new Vector2(14,-42),new Vector2(760,30),font,12);note.text="툴팁을 띄운 뒤 열어주세요. 문장 전체가 일치하지 않으면 현재 표시를 유지합니다.";
   // Rich text is off so tags in the comparison text show literally. The body label's rect is the
   // scroll content, and the viewer starts hidden until Toggle opens it.
   var scrollObject=new GameObject("스크롤 영역",typeof(RectTransform),typeof(Image),typeof(RectMask2D),typeof(ScrollRect));var viewport=(RectTransform)scrollObject.transform;viewport.SetParent(viewerPanel,false);viewport.anchorMin=viewport.anchorMax=new Vector2(0,1);viewport.pivot=new Vector2(0,1);viewport.anchoredPosition=new Vector2(14,-76);viewport.sizeDelta=new Vector2(762,350);scrollObject.GetComponent<Image>().color=new Color(0,0,0,.15f);body=Label("대조 내용",viewport,new Vector2(8,-6),new Vector2(740,350),font,14,true);body.richText=false;content=(RectTransform)body.transform;scroll=scrollObject.GetComponent<ScrollRect>();scroll.viewport=viewport;scroll.content=content;scroll.horizontal=false;scroll.vertical=true;scroll.movementType=ScrollRect.MovementType.Clamped;scroll.scrollSensitivity=28;viewer.SetActive(false);UpdateHint();}
  /// <summary>
  /// No-op before Create, because keyText is null until then.
  /// </summary>
  private void UpdateHint(){if(keyText==null)return;var hotkey=key.Value.ToString();if(shownKey!=hotkey){keyText.text=hotkey;shownKey=hotkey;}hint.text="누르면 영어 대조창을 열거나 닫습니다. (오역 확인)";}
  /// <summary>
  /// Ignored while inactive or before Create. Opening runs a fresh Capture; closing keeps the last
  /// text.
  /// </summary>
  private void Toggle(){if(!active||viewer==null)return;viewer.SetActive(!viewer.activeSelf);if(viewer.activeSelf)Capture();}
  /// <summary>
  /// Reads only active labels, skipping blank ones and any inside an input field. Content height is
  /// the text's preferred height at 740 wide plus 12, but never under the 350-unit viewport; e.g. a
  /// measured 800 gives 812. A normalized position of 1 scrolls back to the top.
  /// </summary>
  private void Capture(){if(currentRoot==null||body==null)return;var values=new List<string>();foreach(var label in currentRoot.GetComponentsInChildren<TMP_Text>(false)){if(label==null||label.GetComponentInParent<TMP_InputField>()!=null||string.IsNullOrWhiteSpace(label.text))continue;values.Add(label.text);}body.text=ComparisonPage.Build(values,english);var preferred=body.GetPreferredValues(body.text,740,float.PositiveInfinity).y+12;content.sizeDelta=new Vector2(740,Mathf.Max(350,preferred));content.anchoredPosition=new Vector2(8,-6);scroll.verticalNormalizedPosition=1;}
  /// <summary>
  /// The default is (26,-988) in reference units. When bugsBtn is active, its bottom-left corner is
  /// projected to screen pixels, using a camera only for non-overlay canvases. That point is
  /// divided by scaleFactor and flipped into top-anchored units 8 pixels lower. Example at scale 1
  /// on 1920x1080: a corner at (100,200) gives (100,-888). Clamping keeps the 600-wide bar 8 units
  /// from the right edge and y between -height+50 and -8. The viewer sits at y=100 unless the
  /// screen is under 550 units tall.
  /// </summary>
  private void Position(object window){var scale=overlay.GetComponent<Canvas>().scaleFactor;var value=new Vector2(26,-988);var reportButton=this.reportButton==null?null:this.reportButton.GetValue(window) as Component;var button=reportButton==null?null:reportButton.transform as RectTransform;if(button!=null&&reportButton.gameObject.activeInHierarchy){var corners=new Vector3[4];button.GetWorldCorners(corners);var canvas=button.GetComponentInParent<Canvas>();var camera=canvas!=null&&canvas.renderMode!=RenderMode.ScreenSpaceOverlay?canvas.worldCamera:null;var screen=RectTransformUtility.WorldToScreenPoint(camera,corners[0]);value=new Vector2(screen.x/scale,-((Screen.height-screen.y+8)/scale));}value.x=Mathf.Clamp(value.x,8,Mathf.Max(8,Screen.width/scale-608));value.y=Mathf.Clamp(value.y,-Screen.height/scale+50,-8);panel.anchoredPosition=value;float height=Screen.height/scale;viewerPanel.anchoredPosition=new Vector2(26,Mathf.Clamp(100,8,Mathf.Max(8,height-450)));}
  /// <summary>
  /// The overlay shows only when the config flag is on, the static IsOpen is true, and Root is
  /// non-null and active in the hierarchy. Otherwise both panels are hidden and state is cleared
  /// each frame. Errors, including Create's missing-font exception, land in the catch.
  /// </summary>
  private void LateUpdate(){if(failed||key==null)return;try{bool show=useOverlay.Value&&(bool)isOpen.GetValue(null,null);object window=show?instance.GetValue(null):null;var root=window==null?null:rootProperty.GetValue(window,null) as Transform;show=show&&root!=null&&root.gameObject.activeInHierarchy;if(!show){active=false;currentRoot=null;if(overlay!=null)overlay.SetActive(false);if(viewer!=null)viewer.SetActive(false);return;}active=true;currentRoot=root;if(overlay==null)Create(root);overlay.SetActive(true);Position(window);UpdateHint();if(!Typing()&&key.Value.IsDown())Toggle();}catch(Exception error){failed=true;if(overlay!=null)overlay.SetActive(false);log.LogWarning("독립 대조창 표시 중단. PoV 문구는 변경하지 않았습니다: "+error.Message);}}
  /// <summary>
  /// Applies the same reset as LateUpdate's hidden branch, so re-enabling starts from a hidden
  /// state.
  /// </summary>
  private void OnDisable(){active=false;currentRoot=null;if(overlay!=null)overlay.SetActive(false);if(viewer!=null)viewer.SetActive(false);}
  private void OnDestroy(){if(overlay!=null)Destroy(overlay);}
 }

 /// <summary>
 /// Pure text builder used by Capture; it touches no Unity objects.
 /// </summary>
 public static class ComparisonPage {
  /// <summary>
  /// Skips blank texts and ordinal duplicates, and stops after limit distinct entries (60 by
  /// default). Each text is cut to 1200 characters before tags are stripped. Each line is converted
  /// separately with ConvertWhole, so a multi-line tooltip is matched line by line. Example:
  /// ["A","A"," ","B"] yields two blocks. If nothing qualifies, a fixed prompt is returned instead.
  /// </summary>
  public static string Build(IEnumerable<string> texts,DisplayLookup english,int limit=60){var seen=new HashSet<string>(StringComparer.Ordinal);var result=new System.Text.StringBuilder();int count=0;foreach(var raw in texts){if(string.IsNullOrWhiteSpace(raw)||!seen.Add(raw))continue;if(count>=limit)break;var source=raw.Length>1200?raw.Substring(0,1200):raw;var plain=Plain(source);var lines=plain.Split('\n');for(int index=0;index<lines.Length;index++)lines[index]=english.ConvertWhole(lines[index]);result.Append("현재: ").Append(plain).Append("\n영어: ").Append(string.Join("\n",lines)).Append("\n\n");count++;}return count==0?"비교할 문구가 없습니다. 툴팁을 띄운 뒤 다시 읽어주세요.":result.ToString();}
  /// <summary>
  /// Removes every span from '&lt;' to the next '&gt;', then turns literal backslash-n sequences
  /// and CRLF into plain newlines; e.g. "&lt;b&gt;Fire&lt;/b&gt;\\n+10" becomes "Fire", a newline,
  /// "+10".
  /// </summary>
  private static string Plain(string text){return Regex.Replace(text,"<[^>]*>","").Replace("\\n","\n").Replace("\r\n","\n");}
 }
}
