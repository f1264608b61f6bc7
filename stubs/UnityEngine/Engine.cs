// Stand-in for the Unity player loop and renderer, which the host drives: one Frame per input line,
// Click for a pointer click on a named object, Render for the text of the labels on screen, and
// Quit to end the game.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>Runs Update, then LateUpdate, of every behaviour on an active object, with these keys down.</summary>
        public static void Frame(IEnumerable<KeyCode> pressed)
        {
            Input.down.Clear();
            Input.down.UnionWith(pressed);
            foreach (var message in new[] { "Update", "LateUpdate" })
                foreach (var behaviour in Active<MonoBehaviour>())
                    if (!behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy) behaviour.Send(message);
            Input.down.Clear();
        }

        /// <summary>
        /// Clicks the first active object of that name: the selection moves to it when it is a
        /// navigable Selectable (an input field) and is cleared otherwise, then a Button runs its
        /// listeners. False when nothing active has that name.
        /// </summary>
        public static bool Click(string name)
        {
            var target = Active<Transform>().Select(x => x.gameObject).FirstOrDefault(x => x.name == name);
            if (target == null) return false;
            var selectable = target.GetComponent<Selectable>();
            var navigable = selectable != null && selectable.navigation.mode != Navigation.Mode.None;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(navigable ? target : null);
            target.GetComponent<Button>()?.onClick.Invoke();
            return true;
        }

        /// <summary>The text of each active, non-empty label, in hierarchy order, one label a line.</summary>
        public static string Render()
        {
            var screen = new StringBuilder();
            foreach (var label in Active<TMP_Text>().Where(x => x.enabled && !string.IsNullOrEmpty(x.text)))
                screen.Append("  ").Append(label.text.Replace("\n", "\n  ")).Append('\n');
            return screen.ToString();
        }

        /// <summary>Destroys every object, so behaviours get OnDisable and OnDestroy.</summary>
        public static void Quit()
        {
            foreach (var root in GameObject.roots.ToArray()) Object.Destroy(root);
        }

        private static List<T> Active<T>() =>
            GameObject.roots.ToArray().SelectMany(x => x.GetComponentsInChildren<T>(false)).ToList();
    }
}
