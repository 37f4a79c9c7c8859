// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour, coroutines, Time, Debug, Resources, SceneManager). The engine cannot run here, so
// this keeps the hierarchy and the lifecycle messages in memory; EngineLoop.RunFrame runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        internal static readonly List<Object> live = new();
        private static int lastId;
        private int id = ++lastId;
        internal bool destroyed;
        private string _name = "";
        public HideFlags hideFlags;

        public Object() { live.Add(this); }
        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => id;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>
        /// This stub destroys the object at once, while Unity's Destroy waits until the end of the
        /// current frame, so here the object already compares equal to null right after this call.
        /// </summary>
        public static void Destroy(Object obj) => DestroyImmediate(obj);
        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) { c.gameObject.components.Remove(c); c.Kill(); }
            else { obj.destroyed = true; live.Remove(obj); }
        }

        /// <summary>
        /// This stub marks the root of the given object's hierarchy, so passing a child keeps its
        /// whole tree, while Unity expects a root object and warns when given a child.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.persistent = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is GameObject go) return (T)(Object)go.Clone(parent);
            var c = (Component)(Object)original;
            var copy = c.gameObject.Clone(parent);
            return (T)(Object)copy.components[c.gameObject.components.IndexOf(c)];
        }

        internal Object CloneObject()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++lastId;
            live.Add(o);
            return o;
        }

        private static IEnumerable<Component> SceneComponents(Type type, bool includeInactive) =>
            live.OfType<Component>().Where(c => type.IsInstanceOfType(c) && (includeInactive || c.gameObject.activeInHierarchy));

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindFirstObjectByType(typeof(T));
        public static Object FindFirstObjectByType(Type type) => SceneComponents(type, false).FirstOrDefault();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var found = SceneComponents(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>();
            return (sortMode == FindObjectsSortMode.InstanceID ? found.OrderBy(o => o.GetInstanceID()) : found).ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// This stub only constructs the object, so no Awake or OnEnable is sent, unlike Unity's
        /// CreateInstance.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
    }

    public static class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.live.OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new();
        private bool selfActive = true;
        internal bool persistent;
        public int layer;

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            var t = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            t.go = this;
            this.components.Add(t);
            foreach (var type in components.Where(c => !typeof(Transform).IsAssignableFrom(c))) AddComponent(type);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            transform.UpdateTreeState();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            c.UpdateState();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);

        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name + "(Clone)") { layer = layer, selfActive = selfActive };
            copy.transform.CopyPlacement(transform);
            copy.transform.SetParent(parent, false);
            var inactive = copy.selfActive;
            copy.selfActive = false;
            foreach (var c in components.Skip(1))
            {
                // MemberwiseClone copies fields shallowly, so the copy shares the original's lists
                // and arrays and still points at the original's objects, while Unity copies
                // serialized fields and redirects references within the cloned hierarchy to the
                // clones.
                var cc = (Component)c.CloneObject();
                cc.go = copy;
                cc.ResetLifecycle();
                copy.components.Add(cc);
            }
            foreach (var child in transform.children.ToList()) child.gameObject.Clone(copy.transform);
            copy.selfActive = inactive;
            copy.transform.UpdateTreeState();
            return copy;
        }

        internal void DestroyTree()
        {
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyTree();
            foreach (var c in components.ToList()) c.Kill();
            transform.SetParent(null, false);
            destroyed = true;
            live.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go.transform;
        public override string name { get => go.name; set => go.name = value; }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        internal virtual void UpdateState() { }
        internal virtual void ResetLifecycle() { }
        internal virtual void Kill() { destroyed = true; live.Remove(this); }
    }

    public class Transform : Component
    {
        internal Transform _parent;
        internal List<Transform> children = new();
        /// <summary>
        /// This is a plain stored value, not derived from the parent, so moving or reparenting a
        /// parent leaves its children where they are, unlike Unity's world position.
        /// </summary>
        public Vector3 position;
        public Vector3 localScale = Vector3.one;
        public Vector3 right = Vector3.right, up = Vector3.up, forward = Vector3.forward;

        public Transform parent { get => _parent; set => SetParent(value); }
        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;
        public int GetSiblingIndex() => _parent == null ? 0 : _parent.children.IndexOf(this);

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            // This stub ignores worldPositionStays and keeps the stored placement either way,
            // while in Unity false keeps the local placement so the world placement follows the
            // new parent.
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
            UpdateTreeState();
        }

        /// <summary>Rotates about an axis given in this transform's own space.</summary>
        public void Rotate(Vector3 axis, float angle)
        {
            var k = (right * axis.x + up * axis.y + forward * axis.z).normalized;
            float rad = angle * Mathf.Deg2Rad, cos = MathF.Cos(rad), sin = MathF.Sin(rad);
            Vector3 Turn(Vector3 v) => v * cos + Vector3.Cross(k, v) * sin + k * (Vector3.Dot(k, v) * (1 - cos));
            right = Turn(right); up = Turn(up); forward = Turn(forward);
        }

        internal void CopyPlacement(Transform t)
        {
            position = t.position; localScale = t.localScale; right = t.right; up = t.up; forward = t.forward;
        }

        internal void UpdateTreeState()
        {
            foreach (var c in gameObject.components.ToList()) c.UpdateState();
            foreach (var child in children.ToList()) child.UpdateTreeState();
        }

        private IEnumerable<Component> Tree(bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) yield break;
            foreach (var c in gameObject.components.ToList()) yield return c;
            foreach (var child in children.ToList())
                foreach (var c in child.Tree(includeInactive)) yield return c;
        }
        public new T GetComponentInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).OfType<T>().ToArray();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, offsetMin, offsetMax, pivot, sizeDelta, anchoredPosition;
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        public bool enabled { get => _enabled; set { _enabled = value; UpdateState(); } }
        public bool isActiveAndEnabled => _enabled && gameObject.activeInHierarchy && !destroyed;
    }

    public class Coroutine { internal IEnumerator routine; internal float resumeAt; internal int frame; }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        private bool awoken, running;
        internal bool started;
        internal List<Coroutine> coroutines = new();

        internal void Send(string message)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var m))
            {
                for (var t = GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            // An exception thrown by the message is logged here as LogType.Error, while Unity
            // reports it to logMessageReceived handlers as LogType.Exception.
            try { m?.Invoke(this, null); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal override void UpdateState()
        {
            if (destroyed) return;
            if (gameObject.activeInHierarchy && !awoken) { awoken = true; Send("Awake"); }
            if (isActiveAndEnabled != running)
            {
                running = !running;
                Send(running ? "OnEnable" : "OnDisable");
                if (!gameObject.activeInHierarchy) coroutines.Clear();
            }
        }

        internal override void ResetLifecycle() { awoken = running = started = false; coroutines = new(); }

        internal override void Kill()
        {
            if (running) { running = false; Send("OnDisable"); }
            if (awoken) Send("OnDestroy");
            coroutines.Clear();
            base.Kill();
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // This stub starts the coroutine even when the GameObject is inactive, while Unity
            // refuses and logs an error.
            var co = new Coroutine { routine = routine };
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal void Step(Coroutine co)
        {
            if (!co.routine.MoveNext()) { coroutines.Remove(co); return; }
            co.frame = Time.frameCount;
            // Only WaitForSeconds delays here; any other yielded value, including a nested
            // Coroutine or IEnumerator, resumes on the next frame instead of waiting for it to
            // finish as Unity does.
            co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time;
        }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public static class Time
    {
        public static float time, deltaTime, timeScale = 1f;
        public static int frameCount;
    }

    /// <summary>
    /// Stand-in helper for the engine's player loop: one call runs one frame. Start before a
    /// behaviour's first Update, then Update, due coroutines (on scaled time) and LateUpdate.
    /// </summary>
    public static class EngineLoop
    {
        public static void RunFrame(float seconds = 0.02f)
        {
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            var all = Object.live.OfType<MonoBehaviour>().ToList();
            foreach (var b in all.Where(b => b.isActiveAndEnabled && !b.started)) { b.started = true; b.Send("Start"); }
            foreach (var b in all.Where(b => b.isActiveAndEnabled)) b.Send("Update");
            foreach (var b in all.Where(b => b.isActiveAndEnabled))
                foreach (var co in b.coroutines.ToList().Where(c => c.frame < Time.frameCount && c.resumeAt <= Time.time)) b.Step(co);
            foreach (var b in all.Where(b => b.isActiveAndEnabled)) b.Send("LateUpdate");
            Input.EndFrame();
        }
    }

    public static class Debug
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        private static void Write(object message, LogType type)
        {
            Console.WriteLine($"[Unity {type}] {message}");
            Application.Raise(message?.ToString(), type);
        }
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
    }

    public static class Application
    {
        public static event Debug.LogCallback logMessageReceived;
        internal static void Raise(string condition, LogType type) => logMessageReceived?.Invoke(condition, "", type);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene { public int handle; }

    public static class SceneManager
    {
        private static int handle = 1;
        public static Scene GetActiveScene() => new Scene { handle = handle };

        /// <summary>Replaces the scene: every root object not kept with DontDestroyOnLoad is destroyed.</summary>
        public static void LoadScene(string sceneName)
        {
            // This stub destroys at once and loads nothing, while Unity's LoadScene completes the
            // load in the next frame.
            foreach (var go in Object.live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.persistent).ToList())
                Object.DestroyImmediate(go);
            handle++;
        }
    }
}
