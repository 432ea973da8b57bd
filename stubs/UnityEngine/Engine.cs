// Stand-in for the Unity engine: the player loop (life cycle, frames, timers, end-of-frame
// destruction) and the copy that Instantiate makes. host/ drives it through Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static bool loading;
        static readonly List<Tuple<float, Action>> timers = new List<Tuple<float, Action>>();
        static readonly List<Tuple<float, Object>> toDestroy = new List<Tuple<float, Object>>();
        static readonly Dictionary<Tuple<Type, string>, Action<object>> calls = new Dictionary<Tuple<Type, string>, Action<object>>();

        /// <summary>Scene builders by scene name, registered by the host.</summary>
        public static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        /// <summary>Runs after each frame's updates (the network stand-in syncs its variables here).</summary>
        public static event Action AfterUpdate;
        public static bool quitRequested;
        static string projectRoot;

        // One frame of input, set by the host before a step.
        public static Vector3 mousePosition;
        public static readonly bool[] mouseDown = new bool[3];
        public static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static string guiClick;
        public static bool pointerOverUI;
        /// <summary>Each IMGUI selection grid drawn in the last frame.</summary>
        public static readonly List<string> guiDrawn = new List<string>();

        public static string ProjectRoot
        {
            get
            {
                if (projectRoot != null) return projectRoot;
                foreach (string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory })
                    for (DirectoryInfo d = new DirectoryInfo(start); d != null; d = d.Parent)
                        if (Directory.Exists(Path.Combine(d.FullName, "ProjectSettings")))
                            return projectRoot = d.FullName;
                throw new DirectoryNotFoundException("ProjectSettings not found above " + Directory.GetCurrentDirectory());
            }
        }

        /// <summary>Forgets every object and timer, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots)
                foreach (GameObject go in Walk(root.transform, false))
                {
                    go.destroyed = true;
                    foreach (Component c in go.components) c.destroyed = true;
                }
            roots.Clear(); timers.Clear(); toDestroy.Clear();
            AfterUpdate = null;
            quitRequested = false; Time.time = 0;
            ClearInput();
            Resources.cache.Clear();
            Networking.NetworkServer.Shutdown();
        }

        public static void LoadScene(string name)
        {
            if (!scenes.TryGetValue(name, out Action build)) throw new ArgumentException("No scene named " + name);
            foreach (GameObject go in roots.ToArray())
                if (!go.keepOnLoad) DestroyNow(go);
            loading = true;
            var before = new HashSet<GameObject>(roots);
            try { build(); }
            finally { loading = false; }
            foreach (GameObject go in roots.ToArray())
                if (!before.Contains(go) && go.activeInHierarchy) Activate(go);
        }

        /// <summary>Runs one frame: Start, Update, coroutines and timers, LateUpdate, syncs, OnGUI, then destruction.</summary>
        public static void Step()
        {
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
                if (b && b.isActiveAndEnabled && !b.started) { b.started = true; Call(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b && b.started && b.isActiveAndEnabled) Call(b, "Update");
            foreach (MonoBehaviour b in Behaviours().ToList())
                foreach (IEnumerator routine in b.coroutines.ToList())
                    if (b && b.isActiveAndEnabled) Guard(b, () => { if (!routine.MoveNext()) b.coroutines.Remove(routine); });
            foreach (var timer in timers.Where(t => t.Item1 <= Time.time + 1e-5f).ToList())
            {
                timers.Remove(timer);
                Guard(null, timer.Item2);
            }
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b && b.started && b.isActiveAndEnabled) Call(b, "LateUpdate");
            Guard(null, () => AfterUpdate?.Invoke());
            guiDrawn.Clear();
            foreach (MonoBehaviour b in Behaviours().ToList())
                if (b && b.started && b.isActiveAndEnabled) Call(b, "OnGUI");
            foreach (var d in toDestroy.Where(d => d.Item1 <= Time.time + 1e-5f).ToList())
            {
                toDestroy.Remove(d);
                if (d.Item2) DestroyNow(d.Item2);
            }
            Time.time += Time.deltaTime;
            ClearInput();
        }

        static void ClearInput()
        {
            Array.Clear(mouseDown, 0, mouseDown.Length);
            keysDown.Clear();
            guiClick = null;
            pointerOverUI = false;
        }

        internal static void Schedule(float delay, Action action) { timers.Add(Tuple.Create(Time.time + delay, action)); }
        internal static void ScheduleDestroy(Object obj, float delay) { toDestroy.Add(Tuple.Create(Time.time + delay, obj)); }

        /// <summary>Every game object that is active in the hierarchy, parents first.</summary>
        public static List<GameObject> AllActive()
        {
            var found = new List<GameObject>();
            foreach (GameObject root in roots.ToList()) Collect(root.transform, true, found);
            return found;
        }

        internal static List<GameObject> Walk(Transform t, bool activeOnly)
        {
            var found = new List<GameObject>();
            Collect(t, activeOnly, found);
            return found;
        }

        static void Collect(Transform t, bool activeOnly, List<GameObject> found)
        {
            if (activeOnly && !t.gameObject.activeSelfValue) return;
            found.Add(t.gameObject);
            for (int i = 0; i < t.children.Count; i++) Collect(t.children[i], activeOnly, found);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            return AllActive().SelectMany(go => go.components.OfType<MonoBehaviour>().ToList());
        }

        internal static void Awaken(Component c)
        {
            if (c is Behaviour b && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                if (b && b.enabled && b.gameObject.activeInHierarchy && !b.enabledCalled) { b.enabledCalled = true; Call(b, "OnEnable"); }
            }
        }

        internal static void Activate(GameObject go)
        {
            foreach (GameObject g in Walk(go.transform, true))
                foreach (Component c in g.components.ToList())
                {
                    if (!(c is Behaviour b) || c.destroyed) continue;
                    if (!b.awoken) Awaken(b);
                    else if (b.enabled && !b.enabledCalled) { b.enabledCalled = true; Call(b, "OnEnable"); }
                }
        }

        internal static void Disable(GameObject go)
        {
            foreach (GameObject g in Walk(go.transform, false))
                foreach (Behaviour b in g.components.OfType<Behaviour>().ToList())
                    if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                var all = Walk(go.transform, false);
                foreach (GameObject g in all)
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                Transform p = go.transform.parentValue;
                if (p != null) p.children.Remove(go.transform);
                else roots.Remove(go);
                foreach (GameObject g in all) g.destroyed = true;
            }
            else if (obj is Component c && !(c is Transform))
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b && b.awoken)
            {
                if (b.enabledCalled) { b.enabledCalled = false; Call(b, "OnDisable"); }
                Call(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        /// <summary>Calls a message method (any visibility, most derived first) and prints what it throws.</summary>
        internal static void Call(object target, string method)
        {
            var key = Tuple.Create(target.GetType(), method);
            if (!calls.TryGetValue(key, out Action<object> call))
            {
                MethodInfo m = FindMethod(target.GetType(), method);
                ParameterExpression p = Expression.Parameter(typeof(object));
                calls[key] = call = m == null ? null
                    : Expression.Lambda<Action<object>>(Expression.Call(Expression.Convert(p, m.DeclaringType), m), p).Compile();
            }
            if (call != null) Guard(target, () => call(target));
        }

        static MethodInfo FindMethod(Type type, string method)
        {
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
                found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, Type.EmptyTypes, null);
            return found;
        }

        static void Guard(object target, Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Debug.LogException(e);
            }
        }
    }

    /// <summary>The deep copy that Instantiate makes of a hierarchy.</summary>
    static class Copier
    {
        internal static Object Clone(Object original, Transform parent, Tuple<Vector3, Quaternion> place)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            bool wasLoading = Engine.loading;
            Engine.loading = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source.transform, map).gameObject;
                clone.name = source.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
                if (parent != null) clone.transform.SetParent(parent, false);
                if (place != null) { clone.transform.position = place.Item1; clone.transform.rotation = place.Item2; }
            }
            finally { Engine.loading = wasLoading; }
            if (clone.activeInHierarchy && !Engine.loading) Engine.Activate(clone);
            return original is GameObject ? clone : map[original];
        }

        static Transform CloneTree(Transform source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.gameObject.name);
            go.tag = source.gameObject.tag;
            go.layer = source.gameObject.layer;
            go.activeSelfValue = source.gameObject.activeSelfValue;
            map[source.gameObject] = go;
            if (source is RectTransform) go.AddComponent<RectTransform>();
            Transform t = go.transform;
            t.m_LocalPosition = source.m_LocalPosition;
            t.m_LocalRotation = source.m_LocalRotation;
            t.m_LocalScale = source.m_LocalScale;
            map[source] = t;
            foreach (Component c in source.gameObject.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.children)
                CloneTree(child, map).SetParent(t, false);
            return t;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(Object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && (f.Attributes & FieldAttributes.NotSerialized) == 0 && !f.IsInitOnly;
                    if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }
    }
}
