// Stand-in for Unity's engine (not the real thing): the host's frame loop, messages,
// coroutines, invokes, Instantiate's copy rules and the registered scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>One frame of unscaled time.</summary>
        public const float Step = 1f / 60f;
        private const double Epsilon = 1e-4;

        internal sealed class SceneRecord
        {
            public string name;
            public int buildIndex;
        }

        internal sealed class PendingInvoke
        {
            public readonly MonoBehaviour owner;
            public readonly string method;
            public readonly double due;
            public PendingInvoke(MonoBehaviour owner, string method, double due) { this.owner = owner; this.method = method; this.due = due; }
        }

        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<(string name, Action build)> registered = new List<(string, Action)>();
        private static readonly List<Action> sceneOperations = new List<Action>();
        internal static readonly List<SceneRecord> loaded = new List<SceneRecord>();
        internal static SceneRecord activeScene, buildingScene;
        private static int suspended;
        private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        internal static double scaledTime, unscaledTime;
        public static int frameCount { get; private set; }
        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested { get; internal set; }

        /// <summary>Registers a scene by name, in build order, with the code that builds its objects.</summary>
        public static void RegisterScene(string name, Action build) => registered.Add((name, build));

        /// <summary>Destroys everything and forgets the registered scenes, time and input.</summary>
        public static void Reset()
        {
            foreach (Transform root in AllComponents().OfType<Transform>().Where(t => t.parent is null))
                DestroyNow(root.gameObject);
            components.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
            registered.Clear(); sceneOperations.Clear(); loaded.Clear();
            activeScene = buildingScene = null;
            scaledTime = unscaledTime = 0; frameCount = 0; Time.timeScale = 1;
            quitRequested = false;
            Input.Clear();
        }

        public static void Frames(int count) { for (int i = 0; i < count; i++) Frame(); }

        /// <summary>Runs the frames that the given seconds of unscaled time take.</summary>
        public static void Seconds(float seconds) => Frames((int)Math.Ceiling(seconds / Step - Epsilon));

        public static void Frame()
        {
            // Every frame advances both clocks by the fixed Step of 1/60 second, with scaled time
            // multiplied by timeScale; in Unity, frame time varies with the real frame rate.
            frameCount++;
            unscaledTime += Step;
            scaledTime += Step * Time.timeScale;

            foreach (MonoBehaviour b in Running())
            {
                if (b.started || !b.running) continue;
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            // Only Start and Update are sent each frame; unlike Unity, no FixedUpdate or
            // LateUpdate is called.
            foreach (MonoBehaviour b in Running())
                if (b.running) Call(b, "Update");

            foreach (Coroutine co in coroutines.ToList())
                if (!co.stopped && !co.done && co.waitUntil()) Advance(co);
            coroutines.RemoveAll(co => co.stopped || co.done);

            foreach (PendingInvoke call in invokes.Where(i => scaledTime >= i.due - Epsilon).ToList())
            {
                invokes.Remove(call);
                if (call.owner) Call(call.owner, call.method);
            }

            // Bodies move once per frame by Time.deltaTime, after Update, coroutines and invokes;
            // Unity steps physics on a fixed timestep before Update.
            foreach (Rigidbody2D body in AllComponents().OfType<Rigidbody2D>().Where(r => r.gameObject.activeInHierarchy))
                body.Move(Time.deltaTime);

            Input.Clear();
            List<Object> destroyed = destroyQueue.ToList();
            destroyQueue.Clear();
            foreach (Object obj in destroyed) DestroyNow(obj);
            foreach (Action operation in sceneOperations.ToList())
            {
                sceneOperations.Remove(operation);
                operation();
            }
        }

        /// <summary>A copy of the live components: destroyed ones leave the list as they go.</summary>
        internal static List<Component> AllComponents() => components.ToList();
        private static List<MonoBehaviour> Running() => components.OfType<MonoBehaviour>().Where(b => b.running).ToList();

        // ---- messages ----

        private static MethodInfo Find(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argc);
            return methods[(type, name, argc)] = found;
        }

        internal static object Call(Component target, string name, params object[] args)
        {
            MethodInfo method = Find(target.GetType(), name, args.Length);
            if (method == null) return null;
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>Delivers Awake, OnEnable and OnDisable after an activation or enabled change.</summary>
        internal static void Refresh(GameObject go)
        {
            if (suspended > 0 || go.destroyed) return;
            foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (b.destroyed) continue;
                if (go.activeInHierarchy && !b.awoken) { b.awoken = true; Call(b, "Awake"); }
                bool run = go.activeInHierarchy && b.isEnabled && !b.destroyed;
                if (run != b.running) { b.running = run; Call(b, run ? "OnEnable" : "OnDisable"); }
                if (!go.activeInHierarchy) StopCoroutines(b);
            }
            foreach (Transform child in go.transform.children.ToList()) Refresh(child.gameObject);
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine(owner);
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines.Where(c => c.owner == (object)owner)) co.stopped = true;
        }

        private static void Advance(Coroutine co)
        {
            while (co.stack.Count > 0 && !co.stopped)
            {
                IEnumerator top = co.stack.Peek();
                if (!top.MoveNext()) { co.stack.Pop(); continue; }
                if (top.Current is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waitUntil = WaitFor(top.Current);
                return;
            }
            co.done = true;
        }

        private static Func<bool> WaitFor(object instruction)
        {
            switch (instruction)
            {
                case WaitForSeconds w: { double until = scaledTime + w.seconds; return () => scaledTime >= until - Epsilon; }
                case WaitForSecondsRealtime w: { double until = unscaledTime + w.seconds; return () => unscaledTime >= until - Epsilon; }
                case Coroutine other: return () => other.done || other.stopped;
                case AsyncOperation op: return () => op.isDone;
                default: { int frame = frameCount; return () => frameCount > frame; }
            }
        }

        // ---- destroy ----

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                go.transform.parentTransform?.children.Remove(go.transform);
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
            }
            if (obj is MonoBehaviour b)
            {
                if (b.running) { b.running = false; Call(b, "OnDisable"); }
                if (b.awoken) Call(b, "OnDestroy");
                StopCoroutines(b);
            }
            if (obj is Component component) components.Remove(component);
            obj.destroyed = true;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy;
            suspended++;
            try
            {
                copy = CopyTree(source, null, map);
                foreach (KeyValuePair<Object, Object> pair in map.ToList())
                    if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
                copy.name = source.name + "(Clone)";
                copy.transform.parent = parent;
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            finally { suspended--; }
            Refresh(copy);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.rotation = source.transform.rotation;
            foreach (Component c in source.components.Skip(1).Where(c => !c.destroyed))
            {
                Component added = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                if (c is Behaviour b) ((Behaviour)added).isEnabled = b.isEnabled;
                map[c] = added;
            }
            foreach (Transform child in source.transform.children) CopyTree(child.gameObject, copy.transform, map);
            return copy;
        }

        private static IEnumerable<FieldInfo> SerializedFields(Type type, Type stop)
        {
            for (Type t = type; t != null && t != stop && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                        yield return f;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType(), typeof(MonoBehaviour)))
            {
                object value = CopyValue(f.GetValue(source), map, out bool serialized);
                if (serialized) f.SetValue(target, value);
            }
        }

        /// <summary>Copies a serialized value: objects of the copied tree are remapped, lists and arrays are new.</summary>
        private static object CopyValue(object value, Dictionary<Object, Object> map, out bool serialized)
        {
            serialized = true;
            if (value is null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string) return value;
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map, out _), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, out _));
                return copy;
            }
            if ((t.Namespace ?? "").StartsWith("System") || !(t.IsValueType || t.IsSerializable))
            {
                serialized = false;
                return null;
            }
            object result = t.IsValueType ? value : Activator.CreateInstance(t);
            foreach (FieldInfo f in SerializedFields(t, typeof(object)))
            {
                object item = CopyValue(f.GetValue(value), map, out bool ok);
                if (ok) f.SetValue(result, item);
            }
            return result;
        }

        // ---- scenes ----

        internal static SceneRecord SceneForNewObjects() => buildingScene ?? activeScene;

        internal static int BuildIndex(string name) => registered.FindIndex(s => s.name == name);

        internal static void QueueSceneOperation(Action operation) => sceneOperations.Add(operation);

        internal static void LoadNow(string name, bool single)
        {
            int index = BuildIndex(name);
            if (index < 0) throw new ArgumentException("Scene '" + name + "' is not in the build.");
            if (single)
            {
                foreach (SceneRecord scene in loaded.ToList()) UnloadNow(scene);
            }
            SceneRecord record = new SceneRecord { name = name, buildIndex = index };
            loaded.Add(record);
            if (single || activeScene == null) activeScene = record;
            buildingScene = record;
            suspended++;
            try { registered[index].build(); }
            finally { suspended--; buildingScene = null; }
            foreach (Transform root in Roots(record)) Refresh(root.gameObject);
        }

        internal static void UnloadNow(SceneRecord scene)
        {
            foreach (Transform root in Roots(scene)) DestroyNow(root.gameObject);
            loaded.Remove(scene);
            if (activeScene == scene) activeScene = loaded.FirstOrDefault();
        }

        private static List<Transform> Roots(SceneRecord scene)
            => AllComponents().OfType<Transform>().Where(t => t.parent is null && t.gameObject.scene == scene).ToList();
    }
}
