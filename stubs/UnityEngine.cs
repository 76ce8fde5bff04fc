// Stand-in for the Unity engine (UnityEngine with its Events, UI, EventSystems and SceneManagement
// parts), not the engine itself: a plain host that runs the project's components. Player.Frame is
// the game loop; Debug writes the log to standard error, and standard output stands in for the
// screen: the texts, colours and sounds that a player would see and hear, one line each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return o != null && !o.destroyed;
        }

        /// <summary>
        /// Copies the original's GameObject with its children and components; references into the
        /// copied hierarchy, in arrays and lists too, point into the copy. Its active components
        /// wake at once.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CloneTree(source, parent, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component))
            {
                for (var type = pair.Key.GetType(); type != null; type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        // Every instance field not marked NonSerialized is copied, private ones
                        // included, unlike Unity, which copies only serialized fields and leaves
                        // the others as a new instance has them.
                        if (!field.IsDefined(typeof(NonSerializedAttribute)))
                        {
                            field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), map));
                        }
                    }
                }
            }
            Player.Wake(copy);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.components.Select(c => c.GetType()).ToArray());
            copy.activeSelf = source.activeSelf;
            copy.transform.SetParent(parent);
            map[source] = copy;
            for (int i = 0; i < source.components.Count; i++)
            {
                map[source.components[i]] = copy.components[i];
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            if (value is IList list && list.GetType().GetInterfaces().Any(i => i.IsGenericType && typeof(Object).IsAssignableFrom(i.GetGenericArguments()[0])))
            {
                var copy = list is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(list.GetType());
                for (int i = 0; i < list.Count; i++)
                {
                    if (copy.Count > i) copy[i] = Remap(list[i], map);
                    else copy.Add(Remap(list[i], map));
                }
                return copy;
            }
            return value;
        }

        public static void DestroyImmediate(Object o)
        {
            if (o is GameObject g)
            {
                foreach (var child in g.transform.children.ToList())
                {
                    // No OnDestroy message is sent here, unlike Unity, which calls OnDestroy on
                    // the awakened behaviours it destroys.
                    DestroyImmediate(child.gameObject);
                }
                g.transform.SetParent(null);
                GameObject.all.Remove(g);
                g.components.ForEach(c => c.destroyed = true);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        /// <summary>The first component of type T on an active object.</summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public Transform transform { get; private set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy
        {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>A new object with a Transform, or a RectTransform where one is named, then the other components.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            all.Add(this);
            AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            // Awake is not sent here but only on the next Player.Frame or SetActive, unlike Unity,
            // which calls Awake inside AddComponent and new GameObject when the object is active.
            if (component is Transform t) transform = t;
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// No OnEnable or OnDisable is sent in this stub, unlike Unity, which sends them when the
        /// object's activity changes.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
            Player.Wake(this);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        /// <summary>
        /// Inactive children are searched too in this stub, unlike Unity, whose parameterless
        /// overload skips inactive objects.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            return Tree(owner).SelectMany(g => g.components).OfType<T>().ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        internal static IEnumerable<GameObject> Tree(GameObject g)
        {
            return new[] { g }.Concat(g.transform.children.SelectMany(c => Tree(c.gameObject)));
        }
    }

    public class Transform : Component
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get { return parentTransform; } }

        public void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public struct Rect
    {
        public float width;
    }

    public class RectOffset
    {
        public int top;
        public int bottom;
    }

    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool awake;
        [NonSerialized] internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Player.StartRoutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Player.StopRoutine(this, routine);
        }
    }

    public class ContextMenuAttribute : Attribute
    {
        public readonly string menuItem;

        public ContextMenuAttribute(string itemName)
        {
            menuItem = itemName;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int frame;
        internal float until;
        internal Coroutine waitFor;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>
    /// Waits until the next frame's coroutine step in this stub, unlike Unity, which resumes the
    /// coroutine at the end of the same frame.
    /// </summary>
    public class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// The engine's loop: each frame wakes, starts and updates the components, steps the
    /// coroutines, loads a requested scene, and shows what became readable.
    /// </summary>
    public static class Player
    {
        private static readonly List<Coroutine> routines = new List<Coroutine>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.NextFrame();
            Wake(Behaviours().ToList());
            foreach (var b in Behaviours().Where(b => b.awake && !b.started && Active(b)))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (var b in Behaviours().Where(b => b.started))
            {
                if (Active(b)) Send(b, "Update");
            }
            foreach (var routine in routines.ToList())
            {
                if (!Active(routine.owner)) routine.done = true;
                else if (!routine.done && Time.frameCount > routine.frame && Time.time >= routine.until && (routine.waitFor == null || routine.waitFor.done)) Run(routine);
            }
            routines.RemoveAll(r => r.done);
            SceneManagement.SceneManager.LoadRequested();
            Screen.Draw();
        }

        /// <summary>Calls Awake on the object's components, and its children's, that are active and not yet awake.</summary>
        internal static void Wake(GameObject g)
        {
            Wake(Component.Tree(g).SelectMany(o => o.components).OfType<MonoBehaviour>().ToList());
        }

        private static void Wake(List<MonoBehaviour> behaviours)
        {
            foreach (var b in behaviours)
            {
                if (!b.awake && Active(b))
                {
                    b.awake = true;
                    Send(b, "Awake");
                }
            }
        }

        internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = owner };
            coroutine.stack.Push(routine);
            Run(coroutine);
            if (!coroutine.done) routines.Add(coroutine);
            return coroutine;
        }

        /// <summary>Ends the owner's coroutine that was started with this enumerator.</summary>
        internal static void StopRoutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var running in routines.Where(r => r.owner == owner && !r.done && r.stack.Last() == routine))
            {
                running.done = true;
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return GameObject.all.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList());
        }

        private static bool Active(MonoBehaviour b)
        {
            return !b.destroyed && b.gameObject.activeInHierarchy;
        }

        private static void Send(MonoBehaviour b, string message)
        {
            if (!messages.TryGetValue((b.GetType(), message), out var method))
            {
                for (var type = b.GetType(); method == null && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[(b.GetType(), message)] = method;
            }
            method?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        /// <summary>
        /// Runs the coroutine to its next yield: a nested IEnumerator runs inside it, a Coroutine is
        /// waited for, WaitForSeconds waits game time and anything else waits a frame.
        /// </summary>
        private static void Run(Coroutine routine)
        {
            while (routine.stack.Count > 0)
            {
                var top = routine.stack.Peek();
                if (!top.MoveNext())
                {
                    routine.stack.Pop();
                    continue;
                }
                routine.frame = Time.frameCount;
                routine.waitFor = top.Current as Coroutine;
                routine.until = top.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
                if (top.Current is IEnumerator nested)
                {
                    routine.stack.Push(nested);
                    continue;
                }
                return;
            }
            routine.done = true;
        }
    }

    /// <summary>
    /// The screen's stand-in: after each frame it prints each assigned text or changed colour once
    /// it is readable, that is active, not empty and at least half opaque through its canvas groups.
    /// </summary>
    internal static class Screen
    {
        private static readonly List<UI.Graphic> pending = new List<UI.Graphic>();

        internal static void Mark(UI.Graphic graphic)
        {
            if (!pending.Contains(graphic)) pending.Add(graphic);
        }

        internal static void Draw()
        {
            foreach (var graphic in pending.ToList())
            {
                if (graphic.destroyed)
                {
                    pending.Remove(graphic);
                }
                else if (graphic.gameObject.activeInHierarchy && !string.IsNullOrEmpty(graphic.Shown) && graphic.Opacity * GroupAlpha(graphic.transform) >= 0.5f)
                {
                    Show(graphic, graphic.Shown);
                    pending.Remove(graphic);
                }
            }
        }

        internal static void Show(Component c, string what)
        {
            Console.WriteLine(Path(c.transform) + ": " + what);
        }

        private static string Path(Transform t)
        {
            return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
        }

        private static float GroupAlpha(Transform t)
        {
            return t == null ? 1 : (t.GetComponent<CanvasGroup>()?.alpha ?? 1) * GroupAlpha(t.parent);
        }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class AudioSource : Component
    {
        public float volume = 1;
        /// <summary>
        /// A plain field that never advances here, unlike Unity's, which follows the playback
        /// position.
        /// </summary>
        public float time;
        public bool isPlaying { get; private set; }

        /// <summary>
        /// No sound is played in this stub; only a line is written.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
            Screen.Show(this, "play");
        }

        public void Stop()
        {
            if (isPlaying) Screen.Show(this, "stop");
            isPlaying = false;
        }
    }

    public class Mesh : Object
    {
        /// <summary>
        /// A settable field in this stub; Unity's Mesh.vertexCount is read-only and counts the
        /// mesh's vertices.
        /// </summary>
        public int vertexCount;
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only these eleven keys exist here, with other numeric values than Unity's KeyCode.
    /// </summary>
    public enum KeyCode { Space, Q, W, E, R, T, Y, U, I, O, P }

    /// <summary>The host presses and releases keys; GetKeyDown and GetKeyUp are true for the frame after.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>(), released = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        public static void Release(KeyCode key)
        {
            released.Add(key);
        }

        internal static void NextFrame()
        {
            down.Clear();
            down.UnionWith(pressed);
            pressed.Clear();
            up.Clear();
            up.UnionWith(released);
            released.Clear();
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return up.Contains(key);
        }
    }

    public static class Application
    {
        /// <summary>Set by Quit; the host stops when it sees it.</summary>
        public static bool quitRequested;

        /// <summary>
        /// Only sets the flag that the host loop reads, unlike a built Unity player, which shuts
        /// down.
        /// </summary>
        public static void Quit()
        {
            quitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Error.WriteLine("Warning: " + message);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max)
        {
            return Math.Clamp(value, min, max);
        }

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white { get { return new Color(1, 1, 1); } }
        public static Color red { get { return new Color(1, 0, 0); } }

        public override string ToString()
        {
            return FormattableString.Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude { get { return MathF.Sqrt(x * x + y * y + z * z); } }

        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Math.Clamp(t, 0, 1);
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

        /// <summary>The shortest rotation that turns the forward axis (0, 0, 1) onto forward.</summary>
        public static Quaternion LookRotation(Vector3 forward)
        {
            var f = forward * (1 / forward.magnitude);
            return f.z < -0.9999f ? new Quaternion(0, 1, 0, 0) : Normalize(new Quaternion(-f.y, f.x, 0, 1 + f.z));
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Math.Clamp(t, 0, 1);
            float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            float sign = dot < 0 ? -1 : 1;
            float angle = MathF.Acos(Math.Min(1, dot * sign));
            float wa = 1 - t, wb = t;
            if (angle > 1e-4f)
            {
                wa = MathF.Sin((1 - t) * angle) / MathF.Sin(angle);
                wb = MathF.Sin(t * angle) / MathF.Sin(angle);
            }
            wb *= sign;
            return Normalize(new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb));
        }

        private static Quaternion Normalize(Quaternion q)
        {
            float n = MathF.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Next(), Next(), Next());
                    if (v.magnitude <= 1) return v;
                }
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = insideUnitSphere;
                    if (v.magnitude > 1e-3f) return v * (1 / v.magnitude);
                }
            }
        }

        private static float Next()
        {
            return (float)random.NextDouble() * 2 - 1;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            listeners.Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            listeners.ToList().ForEach(l => l(arg0));
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something the screen shows: a text or an image.</summary>
    public abstract class Graphic : Component
    {
        internal abstract string Shown { get; }
        internal virtual float Opacity { get { return 1; } }
    }

    public class Image : Graphic
    {
        private Color tint = Color.white;

        public Color color
        {
            get { return tint; }
            set
            {
                if (!tint.Equals(value)) Screen.Mark(this);
                tint = value;
            }
        }

        internal override string Shown { get { return tint.ToString(); } }
    }

    /// <summary>Marks a component as its own layout element; the stand-in lays nothing out.</summary>
    public interface ILayoutElement
    {
    }

    public static class LayoutRebuilder
    {
        /// <summary>Nothing to rebuild: the stand-in screen has no layout.</summary>
        public static void MarkLayoutForRebuild(RectTransform rect)
        {
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The build settings' list of scenes: the host registers one builder a scene.</summary>
        public static readonly List<Action> buildSettings = new List<Action>();
        private static int? requested;

        /// <summary>Loads at the end of the frame: every object is destroyed and the scene is built anew.</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            requested = sceneBuildIndex;
        }

        internal static void LoadRequested()
        {
            if (requested is int index)
            {
                requested = null;
                GameObject.all.Where(g => g.transform.parent == null).ToList().ForEach(Object.DestroyImmediate);
                buildSettings[index]();
            }
        }
    }
}
