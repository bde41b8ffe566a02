// Plain stand-in for the Unity engine (UnityEngine, UnityEngine.Events) that lets the mod run
// here: the object tree, components and their Awake/OnDisable messages, cloning, events, the
// shift keys and the value types the mod uses. No renderer and no layout engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>Copies a GameObject with its children and components; references inside the
        /// copy point into the copy, and each event gets its own list of the same listeners.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            source.CloneTree(map).transform.SetParent(parent, worldPositionStays);
            // The copy here gets every instance field not marked NonSerialized, private ones
            // included, and Awake is not run on the cloned components; Unity leaves private fields
            // without SerializeField at their defaults and runs Awake on each cloned component of
            // an active object.
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                for (var t = pair.Key.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized) continue;
                        object v = f.GetValue(pair.Key);
                        if (v is Object o && map.TryGetValue(o, out var mapped)) v = mapped;
                        else if (v is UnityEventBase e) v = e.Copy();
                        f.SetValue(pair.Value, v);
                    }
            return (T)map[original];
        }

        /// <summary>Takes a GameObject out of its parent, or a component off its object, at once.</summary>
        public static void Destroy(Object obj)
        {
            // No OnDisable or OnDestroy is sent, and the object stays usable in this stub; Unity
            // destroys it after the current frame's update and sends those messages.
            if (obj is GameObject go) go.transform.SetParent(null, false);
            else if (obj is Component c) c.gameObject.Components.Remove(c);
        }
    }

    public class ScriptableObject : Object { }

    public class Sprite : Object { }

    public class Component : Object
    {
        [NonSerialized] internal GameObject Owner;
        public GameObject gameObject => Owner;
        public Transform transform => Owner.transform;
        public T GetComponent<T>() => Owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            if (includeInactive || Owner.activeInHierarchy) Owner.Collect(found, includeInactive);
            return found.ToArray();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Transform : Component
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();
        public Vector3 localScale = Vector3.one;

        public Transform parent => _parent;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];
        /// <summary>
        /// Only a direct child with exactly that name matches here, whereas Unity's Find also
        /// follows a slash-separated path down the hierarchy.
        /// </summary>
        public Transform Find(string n) => Children.FirstOrDefault(c => c.gameObject.name == n);
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.Children.IndexOf(this);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            _parent?.Children.Remove(this);
            _parent = parent;
            parent?.Children.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            _parent.Children.Remove(this);
            _parent.Children.Insert(Math.Max(0, Math.Min(index, _parent.Children.Count)), this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, offsetMin, offsetMax, sizeDelta, anchoredPosition;
        /// <summary>
        /// The rect is taken from sizeDelta alone in this stub; in Unity the two agree only when
        /// the anchors coincide, since stretched anchors add the parent's size.
        /// </summary>
        public Rect rect => new Rect { width = sizeDelta.x, height = sizeDelta.y };
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> Components = new List<Component>();
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var t in components.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public Transform transform => (Transform)Components[0];
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Turning an object off runs OnDisable on the components it takes out of the scene.</summary>
        public void SetActive(bool value)
        {
            // Switching an object on sends nothing here, while Unity runs OnEnable, and Awake for
            // components never active before.
            var leaving = value || !activeInHierarchy ? null : transform.GetComponentsInChildren<Behaviour>(false).Where(b => b.enabled).ToArray();
            _active = value;
            if (leaving != null)
                foreach (var c in leaving) SendMessage(c, "OnDisable");
        }

        /// <summary>Creates the component and runs its Awake, as the engine does.</summary>
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = Attach(type);
            // Awake runs at once here even on an inactive object, and OnEnable is never sent;
            // Unity holds Awake back until the object is first active.
            SendMessage(c, "Awake");
            return c;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        private Component Attach(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.Owner = this;
            Components.Add(c);
            return c;
        }

        internal void Collect<T>(List<T> found, bool includeInactive)
        {
            found.AddRange(Components.OfType<T>());
            foreach (var child in transform.Children)
                if (includeInactive || child.gameObject.activeSelf) child.gameObject.Collect(found, includeInactive);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = new GameObject(name, transform.GetType()) { _active = _active };
            map[this] = copy;
            map[transform] = copy.transform;
            foreach (var c in Components.Skip(1)) map[c] = copy.Attach(c.GetType());
            foreach (var child in transform.Children)
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        /// <summary>Calls the named message, public or private, declared on the component's type or a base.</summary>
        private static void SendMessage(Component c, string message)
        {
            for (var t = c.GetType(); t != null; t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(c, null); return; }
            }
        }
    }

    public enum KeyCode { LeftShift, RightShift }

    public static class Input
    {
        /// <summary>The keys the host says are held down.</summary>
        public static readonly HashSet<KeyCode> HeldKeys = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode key) => HeldKeys.Contains(key);
    }

    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1f, 1f, 1f);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public struct Rect
    {
        public float width, height;
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal => left + right;
    }

    public static class Mathf
    {
        /// <summary>Halves round to even, as in the engine.</summary>
        public static float Round(float f) => (float)Math.Round(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static int FloorToInt(float f) => (int)Math.Floor(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static int Clamp(int value, int min, int max) => Math.Max(min, Math.Min(max, value));
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected List<Delegate> Calls = new List<Delegate>();

        internal UnityEventBase Copy()
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.Calls = new List<Delegate>(Calls);
            return copy;
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Calls.Add(call);
        public void Invoke() { foreach (UnityAction call in Calls.ToArray()) call(); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Calls.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in Calls.ToArray()) call(arg0); }
    }
}
