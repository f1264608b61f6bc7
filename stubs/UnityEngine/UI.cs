// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and
// TextMeshPro (TMPro): components that hold their settings, buttons whose listeners a click runs,
// an event system that keeps the selected object, and text labels that Engine.Render prints.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.EventSystems
{
    public sealed class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        private void Awake() => current = this;
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
    }

    public sealed class Image : Graphic { }

    public sealed class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; }
    }

    public struct Navigation
    {
        public enum Mode { None, Horizontal, Vertical, Automatic, Explicit }
        public Mode mode { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public Graphic targetGraphic { get; set; }
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };
    }

    public sealed class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public sealed class InputField : Selectable { }

    public sealed class RectMask2D : MonoBehaviour { }

    public sealed class GraphicRaycaster : MonoBehaviour { }

    public sealed class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public sealed class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform viewport { get; set; }
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public MovementType movementType { get; set; } = MovementType.Elastic;
        public float scrollSensitivity { get; set; } = 1;
        public float verticalNormalizedPosition { get; set; }
    }
}

namespace TMPro
{
    using UnityEngine;

    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public enum TextWrappingModes { NoWrap, Normal, PreserveWhitespace, PreserveWhitespaceNoWrap }

    /// <summary>A font that holds the characters of the given first/last pairs.</summary>
    public sealed class TMP_FontAsset : UnityEngine.Object
    {
        private readonly char[] ranges;

        public TMP_FontAsset(string name, params char[] ranges)
        {
            this.name = name;
            this.ranges = ranges;
        }

        /// <summary>
        /// searchFallbacks and tryAddCharacter are ignored; TextMeshPro would check fallback fonts
        /// or add a missing glyph to a dynamic font.
        /// </summary>
        public bool HasCharacter(char character, bool searchFallbacks = false, bool tryAddCharacter = false)
        {
            for (var index = 0; index + 1 < ranges.Length; index += 2)
                if (character >= ranges[index] && character <= ranges[index + 1]) return true;
            return false;
        }
    }

    public class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public TMP_FontAsset font { get; set; }
        public float fontSize { get; set; } = 36;
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
        public bool richText { get; set; } = true;
        public TextAlignmentOptions alignment { get; set; }
        public TextWrappingModes textWrappingMode { get; set; } = TextWrappingModes.Normal;

        /// <summary>Lines at 1.2 times the font size, each wrapped at one half font size per character.</summary>
        public Vector2 GetPreferredValues(string value, float width, float height)
        {
            var perLine = Math.Max(1, (int)(width / (fontSize / 2)));
            var lines = (value ?? "").Split('\n').Sum(x => 1 + x.Length / perLine);
            // The width comes back as passed in; TextMeshPro returns the text's own preferred
            // width.
            return new Vector2(width, lines * fontSize * 1.2f);
        }
    }

    public sealed class TextMeshProUGUI : TMP_Text { }

    public sealed class TMP_InputField : Selectable { }
}
