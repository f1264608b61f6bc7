// Stand-in for the Unity engine's scene objects (UnityEngine.CoreModule): a hierarchy of game
// objects with active flags and components. Behaviours get Awake when added, Update and LateUpdate
// from Engine.Frame, OnDisable when their object goes inactive and OnDestroy when destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, whose Object overloads == so that a destroyed object equals null, this class
    /// has no such operator, so a destroyed object stays non-null.
    /// </summary>
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;

        /// <summary>
        /// Runs at once, where Unity destroys at the end of the frame; a destroyed component also
        /// stays in its object's component list.
        /// </summary>
        public static void Destroy(Object target)
        {
            if (target == null || target.destroyed) return;
            if (target is GameObject item)
            {
                var behaviours = item.GetComponentsInChildren<MonoBehaviour>(true);
                foreach (var behaviour in behaviours.Where(x => x.gameObject.activeInHierarchy)) behaviour.Send("OnDisable");
                foreach (var behaviour in behaviours) { behaviour.Send("OnDestroy"); behaviour.destroyed = true; }
                item.transform.SetParent(null, false);
                GameObject.roots.Remove(item);
            }
            target.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        /// <summary>This object's component of that type, else the nearest parent's.</summary>
        public T GetComponentInParent<T>()
        {
            for (var at = transform; at != null; at = at.parent)
            {
                var found = at.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Calls a message method such as Awake or Update, private ones included, as the engine does.</summary>
        internal void Send(string message)
        {
            for (var type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                var method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null) { method.Invoke(this, null); return; }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            this.components.Add(transform);
            roots.Add(this);
            foreach (var type in components.Where(x => !typeof(Transform).IsAssignableFrom(x))) AddComponent(type);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            var enabled = GetComponentsInChildren<MonoBehaviour>(false);
            active = value;
            // Only OnDisable is sent here; Unity also sends OnEnable when an object becomes
            // active.
            if (!activeInHierarchy) foreach (var behaviour in enabled) behaviour.Send("OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            // Awake runs even on an inactive object, where Unity waits until the object is
            // activated.
            if (component is MonoBehaviour behaviour) behaviour.Send("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Depth first from this object; without includeInactive only objects active in the hierarchy count.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        private static void Collect<T>(GameObject item, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !item.activeInHierarchy) return;
            found.AddRange(item.components.OfType<T>());
            foreach (var child in item.transform.children.ToArray()) Collect(child.gameObject, includeInactive, found);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform value, bool worldPositionStays)
        {
            // worldPositionStays is ignored; Unity would keep the world position when it is true.
            if (parent != null) parent.children.Remove(this); else GameObject.roots.Remove(gameObject);
            parent = value;
            if (parent != null) parent.children.Add(this); else if (!gameObject.destroyed) GameObject.roots.Add(gameObject);
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }

        /// <summary>Lower-left, upper-left, upper-right, lower-right, in screen units measured from the lower left.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            // anchorMax, scale and rotation are ignored, so this matches Unity's result only while
            // both anchors are equal.
            var low = LowerLeft();
            corners[0] = new Vector3(low.x, low.y, 0);
            corners[1] = new Vector3(low.x, low.y + sizeDelta.y, 0);
            corners[2] = new Vector3(low.x + sizeDelta.x, low.y + sizeDelta.y, 0);
            corners[3] = new Vector3(low.x + sizeDelta.x, low.y, 0);
        }

        /// <summary>The anchor point inside the parent (the screen for a root), moved by anchoredPosition and back by the pivot.</summary>
        private Vector2 LowerLeft()
        {
            var owner = parent as RectTransform;
            var origin = owner == null ? Vector2.zero : owner.LowerLeft();
            var size = owner == null ? new Vector2(Screen.width, Screen.height) : owner.sizeDelta;
            return new Vector2(
                origin.x + anchorMin.x * size.x + anchoredPosition.x - pivot.x * sizeDelta.x,
                origin.y + anchorMin.y * size.y + anchoredPosition.y - pivot.y * sizeDelta.y);
        }
    }
}
