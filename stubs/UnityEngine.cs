// Stand-in for the Unity engine (UnityEngine): objects and components in a hierarchy, a frame step that the
// host calls, cameras, canvases, textures, and physics queries against colliders' world bounds.
// Not rebuilt: rendering and a physics simulation (a rigidbody keeps the velocities set on it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; } = "";
        public HideFlags hideFlags { get; set; }

        // A destroyed object tests false and compares equal to null, as in Unity.
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Returns only the name; Unity appends the type in parentheses, as in "Cube
        /// (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        /// <summary>
        /// Destroys at once; Unity destroys at the end of the current frame, so the object still
        /// tests true until then, and it sends OnDisable before OnDestroy.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Component c: c.gameObject.RemoveComponent(c); break;
                default: obj.destroyed = true; break;
            }
        }

        /// <summary>
        /// Marks the root of a child object; Unity applies DontDestroyOnLoad only to root objects
        /// and logs a warning for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go) go.transform.root.gameObject.persistent = true;
        }

        /// <summary>
        /// Searches only components of active objects, so a GameObject or ScriptableObject type
        /// gives an empty array; Unity finds those too.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Clone(original, null, position, rotation);

        // Clones the object's hierarchy with its components' fields; references inside the
        // hierarchy point at the clones, as Unity's Instantiate does.
        private static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component)?.gameObject
                ?? throw new ArgumentException("Only game objects and components can be instantiated");
            var map = new Dictionary<Object, Object>();
            GameObject copy = source.CloneTree(map);
            // Every field is copied, public or private, and references to plain objects other than
            // arrays and generic lists stay shared with the original; Unity copies only serialized
            // fields, deep-copies serializable classes and leaves the others as a new instance has
            // them.
            foreach (Component c in map.Values.OfType<Component>()) RemapFields(c, map);
            copy.name = source.name + "(Clone)";
            if (parent) copy.transform.SetParent(parent, false);
            if (position is { } p) copy.transform.position = p;
            if (rotation is { } r) copy.transform.rotation = r;
            copy.Activated();
            return (T)map[original];
        }

        private static void RemapFields(Component c, Dictionary<Object, Object> map)
        {
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(c, Remap(f.GetValue(c), map));
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case Array a:
                    var array = (Array)a.Clone();
                    for (int i = 0; i < array.Length; i++) array.SetValue(Remap(array.GetValue(i), map), i);
                    return array;
                case IList l when value.GetType().IsGenericType:
                    var list = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object e in l) list.Add(Remap(e, map));
                    return list;
                default: return value;
            }
        }

        internal Object CloneShallow() => (Object)MemberwiseClone();
    }

    public class ScriptableObject : Object { }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();
        internal bool persistent;
        private bool active = true;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        private void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Transform t) transform = t;
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (value && activeInHierarchy) Activated();
        }

        // Awake runs once a component's object is active in the hierarchy.
        internal void Activated()
        {
            if (!activeInHierarchy) return;
            // Only Awake is sent; Unity also sends OnEnable to enabled behaviours after Awake, and
            // OnEnable or OnDisable when an object or behaviour is switched, which never happens
            // here.
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.awoken && mb) { mb.awoken = true; Engine.Send(mb, "Awake"); }
            foreach (Transform child in transform.children.ToArray()) child.gameObject.Activated();
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Activated();
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c is MonoBehaviour mb && mb.awoken) Engine.Send(mb, "OnDestroy");
            c.destroyed = true;
            components.Remove(c);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray()) RemoveComponent(c);
            transform.SetParent(null, true);
            destroyed = true;
            Engine.objects.Remove(this);
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)CloneShallow();
            copy.components = new List<Component>();
            copy.persistent = false;
            map[this] = copy;
            foreach (Component c in components)
            {
                var cc = (Component)c.CloneShallow();
                if (cc is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
                if (cc is Transform t) { t.children = new List<Transform>(); t.parentT = null; }
                copy.Attach(cc);
                map[c] = cc;
            }
            Engine.objects.Add(copy);
            foreach (Transform child in transform.children)
                child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components.OfType<T>()).FirstOrDefault();

        /// <summary>
        /// Searches inactive objects as well; Unity's overload without includeInactive skips
        /// components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t; t = t.parent)
                if (t.gameObject.GetComponent<T>() is { } c) return c;
            return default;
        }

        private IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (Transform child in transform.children)
                foreach (GameObject g in child.gameObject.Tree(includeInactive)) yield return g;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
    }

    public class Transform : Component
    {
        internal Transform parentT;
        internal List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root => parentT ? parentT.root : this;

        public Vector3 position
        {
            get => parentT ? parentT.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentT ? parentT.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentT ? parentT.rotation * localRotation : localRotation;
            set => localRotation = parentT ? Quaternion.Inverse(parentT.rotation) * value : value;
        }
        public Vector3 lossyScale => parentT ? Vector3.Scale(parentT.lossyScale, localScale) : localScale;
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
            return new Vector3(l.x / s.x, l.y / s.y, l.z / s.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentT) parentT.children.Remove(this);
            parentT = newParent;
            if (newParent) newParent.children.Add(this);
            if (worldPositionStays) { position = pos; rotation = rot; }
        }

        public void SetAsLastSibling()
        {
            if (!parentT) return;
            parentT.children.Remove(this);
            parentT.children.Add(this);
        }

        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t; t = t.parentT)
                if (t == other) return true;
            return false;
        }
    }

    // The host's side of the engine: one call runs one frame.
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();

        internal static void Send(MonoBehaviour mb, string message)
        {
            if (!messages.TryGetValue((mb.GetType(), message), out MethodInfo m))
            {
                for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(mb.GetType(), message)] = m;
            }
            if (m == null) return;
            // A throwing message stops the whole step here; Unity logs the exception and goes on
            // with the other behaviours.
            try { m.Invoke(mb, null); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }

        // Advances Time, then runs Start on new behaviours and FixedUpdate, Update and LateUpdate on
        // the enabled behaviours of active objects. Input pressed or released before the step counts
        // as this frame's.
        public static void Step(float deltaTime = 1f / 60f)
        {
            // FixedUpdate runs once per step at the frame's delta; Unity runs it zero or more
            // times per frame on its own fixed timestep.
            Time.deltaTime = Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            List<MonoBehaviour> live = objects.Where(g => g && g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour mb in live)
                if (mb && !mb.started && mb.isActiveAndEnabled) { mb.started = true; Send(mb, "Start"); }
            foreach (string message in new[] { "FixedUpdate", "Update", "LateUpdate" })
                foreach (MonoBehaviour mb in live)
                    if (mb && mb.started && mb.isActiveAndEnabled) Send(mb, message);
            InputSystem.Keyboard.current.EndFrame();
            InputSystem.Mouse.current.EndFrame();
        }

        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime) Step(deltaTime);
        }

        // Destroys every object not kept by DontDestroyOnLoad, as loading a new scene does.
        public static void UnloadScene()
        {
            foreach (GameObject g in objects.ToArray())
                if (g && !g.transform.parent && !g.persistent) Object.Destroy(g);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
        public static float fixedDeltaTime { get; internal set; } = 1f / 60f;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main =>
            Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        // A perspective projection from the camera's position, rotation and vertical field of view.
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float tan = (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float z = Math.Abs(p.z) < 1e-6f ? 1e-6f : p.z;
            return new Vector3(0.5f + p.x / (z * tan * aspect) * 0.5f, 0.5f + p.y / (z * tan) * 0.5f, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }

        public Canvas rootCanvas
        {
            get
            {
                Canvas top = this;
                for (Transform t = transform.parent; t; t = t.parent)
                    if (t.GetComponent<Canvas>() is { } c) top = c;
                return top;
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set => SetOffsets(value, offsetMax);
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set => SetOffsets(offsetMin, value);
        }

        private void SetOffsets(Vector2 min, Vector2 max)
        {
            sizeDelta = max - min;
            anchoredPosition = min + Vector2.Scale(sizeDelta, pivot);
        }

        // A root canvas covers the screen; anything else stretches over its anchors in the parent.
        public Rect rect
        {
            get
            {
                Vector2 size = GetComponent<Canvas>() is { } c && c.rootCanvas == c
                    ? new Vector2(Screen.width, Screen.height)
                    : Vector2.Scale(parent is RectTransform p ? p.rect.size : Vector2.zero, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-Vector2.Scale(pivot, size), size);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 world) => cam ? cam.WorldToScreenPoint(world) : world;
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public virtual Bounds bounds => new(transform.position, Vector3.zero);
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;

        /// <summary>
        /// An axis-aligned box centred on the transform, ignoring the sprite's pivot and the
        /// rotation; Unity's bounds enclose the rotated sprite placed by its pivot.
        /// </summary>
        public override Bounds bounds => sprite
            ? new Bounds(transform.position, Vector3.Scale(new Vector3(sprite.rect.width, sprite.rect.height, 0f) / sprite.pixelsPerUnit, transform.lossyScale))
            : base.bounds;
    }

    public sealed class LineRenderer : Renderer { }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        /// <summary>
        /// Ignores the rotation; Unity's collider bounds are the world-space box that encloses the
        /// rotated shape. Unity's base Collider also has no center or size, which belong to
        /// BoxCollider.
        /// </summary>
        public Bounds bounds => new(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public sealed class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public struct LayerMask
    {
        private static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Player", "PhysGrabObject", "Enemy" };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new() { value = v };
        /// <summary>
        /// Only this fixed table of names is known, and any other name gives -1; Unity takes the
        /// names from the project's layer settings.
        /// </summary>
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
        public static int GetMask(params string[] layers) =>
            layers.Select(NameToLayer).Where(i => i >= 0).Aggregate(0, (m, i) => m | 1 << i);
    }

    // Ray and sphere casts against enabled colliders' world bounds.
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance,
            int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal)
        {
            hit = RaycastAll(origin, direction, maxDistance, layerMask, query).OrderBy(h => h.distance).FirstOrDefault();
            return hit.collider;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, 0f, direction, maxDistance, layerMask, query);

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, radius, direction, maxDistance, layerMask, query);

        private static RaycastHit[] Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction query)
        {
            Vector3 dir = direction.normalized;
            var hits = new List<RaycastHit>();
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & 1 << c.gameObject.layer) == 0) continue;
                if (c.isTrigger && query == QueryTriggerInteraction.Ignore) continue;
                Bounds b = c.bounds;
                // A sphere cast becomes a ray against the box grown by the radius, so the box's
                // corners count as hits that Unity's rounded sweep would miss.
                b.size += Vector3.one * (radius * 2f);
                if (Enter(origin, dir, b, out float distance, out Vector3 normal) && distance <= maxDistance
                    && (distance > 0f || radius > 0f))
                    hits.Add(new RaycastHit { collider = c, distance = distance, normal = normal, point = origin + dir * distance });
            }
            return hits.ToArray();
        }

        // Slab test: the distance at which the ray enters the box, and the face it enters through.
        // A ray that starts inside enters at 0.
        private static bool Enter(Vector3 o, Vector3 d, Bounds b, out float distance, out Vector3 normal)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            normal = Vector3.zero;
            Vector3 lo = b.min, hi = b.max;
            for (int axis = 0; axis < 3; axis++)
            {
                float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
                float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z, ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
                if (Math.Abs(da) < 1e-8f)
                {
                    if (oa < la || oa > ha) { distance = 0f; return false; }
                    continue;
                }
                float t1 = (la - oa) / da, t2 = (ha - oa) / da;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = new Vector3(axis == 0 ? -Math.Sign(da) : 0, axis == 1 ? -Math.Sign(da) : 0, axis == 2 ? -Math.Sign(da) : 0);
                }
                far = Math.Min(far, t2);
            }
            distance = Math.Max(0f, near);
            return near <= far && far >= 0f;
        }
    }

    public enum TextureFormat { RGBA32 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            // Format and mip chain are ignored and colors are kept as full floats; an RGBA32
            // texture in Unity stores 8 bits per channel, so GetPixel returns rounded values.
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color c) => pixels[y * width + x] = c;
        /// <summary>
        /// Always clamps; Unity clamps or repeats out-of-range coordinates by the texture's
        /// wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        public void Apply() { }
    }

    public sealed class RenderTexture : Texture { }
    public sealed class Material : Object { }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot is stored as given; Unity's Sprite.Create takes a normalised pivot while
        /// Sprite.pivot reports it in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new() { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            fontSize = other.fontSize;
            wordWrap = other.wordWrap;
            normal.textColor = other.normal.textColor;
        }
        public TextAnchor alignment { get; set; }
        public FontStyle fontStyle { get; set; }
        public int fontSize { get; set; }
        public bool wordWrap { get; set; }
        public GUIStyleState normal { get; } = new();
    }
}
