// Stand-in for the Unity engine (UnityEngine), the host that TabStyle runs in; it is not rebuilt here.
// Plain: objects, components and their messages, with data held in fields; nothing is drawn and no
// layout is worked out. Engine is the stand-in's own: it runs the frames for the example and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> All = new List<Object>();
        private static int lastId;
        private int id = ++lastId;
        internal bool destroyed;

        public Object() { All.Add(this); }

        public virtual string name { get; set; }
        public int GetInstanceID() => id;
        public override int GetHashCode() => id;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        internal Object Clone()
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++lastId;
            All.Add(copy);
            return copy;
        }

        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once here; Unity puts it off until the end of the
            // current frame.
            if (obj is GameObject go) go.DestroyTree();
            else if ((object)obj != null) obj.destroyed = true;
        }

        // Copies the object with its children and components, and wakes the copies.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = original.Copy();
            copy.transform.SetParent(parent, false);
            // Awake goes to every behaviour of the copy, on inactive objects too, and no OnEnable
            // follows; Unity wakes only behaviours on active objects and sends OnEnable to enabled
            // ones.
            foreach (MonoBehaviour b in copy.GetComponentsInChildren<MonoBehaviour>(true)) b.Send("Awake");
            return copy;
        }

        /// <summary>
        /// Does nothing here, as there are no scenes to load; in Unity it keeps the object alive
        /// across scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T FindObjectOfType<T>() where T : Object
            => All.OfType<T>().FirstOrDefault(o => !o.destroyed && (!(o is Component c) || c.gameObject.activeInHierarchy));
    }

    public sealed class GameObject : Object
    {
        private List<Component> components = new List<Component>();
        private bool active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform());
            foreach (Type c in components)
                if (!typeof(Transform).IsAssignableFrom(c)) AddComponent(c);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            // Only deactivation sends a message (OnDisable); Unity also sends OnEnable, and Awake
            // if not yet woken, when an object becomes active.
            MonoBehaviour[] leaving = value ? new MonoBehaviour[0] : GetComponentsInChildren<MonoBehaviour>(false);
            active = value;
            foreach (MonoBehaviour b in leaving) if (b.enabled) b.Send("OnDisable");
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            // Awake runs even when the object is inactive, and OnEnable is never sent; Unity
            // delays Awake on an inactive object until it is activated.
            if (c is MonoBehaviour b) b.Send("Awake");
            return c;
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t) transform = t;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false)
            => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !active) return;
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children) child.gameObject.Collect(found, includeInactive);
        }

        // As in Unity: a name, or a path of names; here the first active object whose path ends in it.
        public static GameObject Find(string name)
        {
            foreach (GameObject root in All.OfType<GameObject>().Where(g => !g.destroyed && g.transform.parent == null).ToList())
            {
                GameObject hit = root.FindBelow(name, "");
                if (hit != null) return hit;
            }
            return null;
        }

        private GameObject FindBelow(string name, string path)
        {
            if (!active) return null;
            path = path.Length == 0 ? this.name : path + "/" + this.name;
            if (this.name == name || path.EndsWith("/" + name)) return this;
            foreach (Transform child in transform.children)
            {
                GameObject hit = child.gameObject.FindBelow(name, path);
                if (hit != null) return hit;
            }
            return null;
        }

        internal GameObject Copy()
        {
            var copy = (GameObject)Clone();
            copy.components = new List<Component>();
            foreach (Component c in components)
            {
                var cc = (Component)c.Clone();
                if (cc is Transform t)
                {
                    t.children = new List<Transform>();
                    t.parent = null;
                }
                if (cc is MonoBehaviour b) b.started = false;
                copy.Attach(cc);
            }
            foreach (Transform child in transform.children) child.gameObject.Copy().transform.SetParent(copy.transform, false);
            return copy;
        }

        // OnDisable and OnDestroy run, and the object leaves its parent.
        internal void DestroyTree()
        {
            if (destroyed) return;
            destroyed = true;
            MonoBehaviour[] all = GetComponentsInChildren<MonoBehaviour>(true);
            foreach (MonoBehaviour b in all) if (b.isActiveAndEnabled) b.Send("OnDisable");
            foreach (MonoBehaviour b in all) b.Send("OnDestroy");
            transform.SetParent(null);
            foreach (Component c in GetComponentsInChildren<Component>(true)) c.destroyed = c.gameObject.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this sends no message; in Unity a change sends OnEnable or OnDisable.
        /// </summary>
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine { }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The first step runs at once, as in Unity, but a yielded value is never looked at:
            // each yield, a WaitForSeconds or null alike, waits exactly one RunFrame.
            if (routine.MoveNext()) Engine.Routines.Add((this, routine));
            return new Coroutine();
        }

        // Unity's messages are private methods found by name, on the class or a base class.
        internal void Send(string message)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo m))
            {
                for (Type t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                                    null, Type.EmptyTypes, null);
                messages[(GetType(), message)] = m;
            }
            m?.Invoke(this, null);
        }
    }

    /// <summary>The stand-in's own: the host runs the frames with it.</summary>
    public static class Engine
    {
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine)> Routines = new List<(MonoBehaviour, IEnumerator)>();

        // One frame: Start before a behaviour's first Update, Update on each active one, then the coroutines.
        public static void RunFrame(float seconds = 1f / 60f)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            Object.All.RemoveAll(o => o.destroyed);
            List<MonoBehaviour> live = Object.All.OfType<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
            foreach (MonoBehaviour b in live)
                if (!b.started && !b.destroyed)
                {
                    b.started = true;
                    b.Send("Start");
                }
            foreach (MonoBehaviour b in live) if (!b.destroyed && b.isActiveAndEnabled) b.Send("Update");
            foreach (var r in Routines.ToList())
                if (r.owner == null || !r.owner.isActiveAndEnabled || !r.routine.MoveNext()) Routines.Remove(r);
        }

        // Ends the world, as quitting the game does: every object is destroyed.
        public static void Reset()
        {
            foreach (GameObject go in Object.All.OfType<GameObject>().Where(g => g.transform.parent == null).ToList())
                Object.Destroy(go);
            foreach (Object o in Object.All) o.destroyed = true;
            Object.All.Clear();
            Routines.Clear();
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; internal set; }
        public Vector3 position { get; set; }
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 localEulerAngles { get; set; }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// Only a direct child's name is matched; Unity's Transform.Find also takes a path with '/'
        /// down through children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);

        /// <summary>
        /// worldPositionStays is ignored and no position changes; when it is true, Unity adjusts
        /// the local position to keep the world one.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public void SetAsLastSibling()
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
        // Nothing is laid out here: the size is the one that was set.
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new Vector2(width, height);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float f) => new Vector2(a.x * f, a.y * f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color magenta => new Color(1f, 0f, 1f);
        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class ColorUtility
    {
        // "#RRGGBB" or "#RRGGBBAA".
        public static bool TryParseHtmlString(string s, out Color color)
        {
            color = default;
            // Only these two forms parse; Unity also takes #RGB, #RGBA and colour names such as
            // red.
            if (s == null || s.Length != 7 && s.Length != 9 || s[0] != '#'
                || !uint.TryParse(s.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out uint v))
                return false;
            if (s.Length == 7) v = v << 8 | 0xFF;
            color = new Color((v >> 24) / 255f, (v >> 16 & 0xFF) / 255f, (v >> 8 & 0xFF) / 255f, (v & 0xFF) / 255f);
            return true;
        }

        public static string ToHtmlStringRGB(Color c) => ToHtmlStringRGBA(c).Substring(0, 6);

        public static string ToHtmlStringRGBA(Color c)
            => string.Concat(new[] { c.r, c.g, c.b, c.a }.Select(f => Mathf.RoundToInt(Mathf.Clamp01(f) * 255f).ToString("X2")));
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
        public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
        public static float Clamp01(float v) => Clamp(v, 0f, 1f);
        public static float Round(float f) => (float)Math.Round(f);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Floor(float f) => (float)Math.Floor(f);
        public static float Ceil(float f) => (float)Math.Ceiling(f);
        public static float Abs(float f) => Math.Abs(f);
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), 1e-44f);
        public static float MoveTowards(float current, float target, float maxDelta)
            => Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        /// <summary>The stand-in's own: the host hears each clip played here.</summary>
        public static event Action<AudioClip> Played;

        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        /// <summary>
        /// volumeScale is ignored and nothing is heard; the clip only goes to the Played event.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) => Played?.Invoke(clip);
    }

    public class Collider2D : Behaviour { }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public class Texture2D : Object
    {
        public readonly int width, height;
        internal Color[] Pixels { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public void SetPixels(Color[] colors) => Pixels = colors;
        public void Apply() { }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Vector4 border { get; private set; }

        /// <summary>
        /// Only the texture and border are kept; rect, pivot, pixels per unit, extrude and mesh
        /// type are ignored.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border) => new Sprite { texture = texture, border = border };
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.All.OfType<T>().Where(o => !o.destroyed).ToArray();
    }
}
