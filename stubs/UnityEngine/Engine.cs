// Stand-in for the Unity engine's player loop: frames of 1/60 s paced in real time, the lifecycle
// messages found by name (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy,
// OnApplicationQuit), coroutines, Invoke, deferred Destroy, scene loading, and a
// SynchronizationContext that runs await continuations on the main thread at the next frame.
// Engine and SceneManager.AddToBuild are the stand-in's own calls, made by the example.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 60f;

        internal static readonly List<GameObject> objects = new();
        private static readonly List<Object> _destroyQueue = new();
        private static readonly List<Coroutine> _routines = new();
        private static readonly List<(MonoBehaviour target, string method, float at)> _invokes = new();
        private static readonly Dictionary<(Type, string), MethodInfo> _methods = new();
        private static readonly FrameContext _context = new();
        private static bool _building;

        public static bool HasQuit { get; internal set; }

        /// <summary>Installs the main-thread context and loads the first scene of the build.</summary>
        public static void Start(string firstScene)
        {
            SynchronizationContext.SetSynchronizationContext(_context);
            SceneManager.LoadScene(firstScene);
            SceneManager.LoadPending();
        }

        /// <summary>Runs the frames of the given seconds, each lasting 1/60 s of real time.</summary>
        public static void Run(float seconds)
        {
            int frames = Mathf.RoundToInt(seconds / FrameTime);
            var clock = Stopwatch.StartNew();
            for (int i = 0; i < frames && !HasQuit; i++)
            {
                Frame();
                double wait = (i + 1) * 1000.0 * FrameTime - clock.Elapsed.TotalMilliseconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromMilliseconds(wait));
            }
        }

        public static void Frame()
        {
            Time.frameCount++;
            _context.RunPending();
            var behaviours = Behaviours();
            foreach (var b in behaviours.Where(b => Eligible(b) && !b.started))
            {
                b.started = true;
                Call(b, "Start");
            }
            foreach (var b in behaviours.Where(b => Eligible(b) && b.started)) Call(b, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (var b in Behaviours().Where(b => Eligible(b) && b.started)) Call(b, "LateUpdate");
            while (_destroyQueue.Count > 0)
            {
                var batch = _destroyQueue.ToList();
                _destroyQueue.Clear();
                batch.ForEach(DestroyNow);
            }
            SceneManager.LoadPending();
        }

        internal static void Quit()
        {
            foreach (var b in Behaviours()) Call(b, "OnApplicationQuit");
            PlayerPrefs.Save();
            HasQuit = true;
        }

        private static List<Behaviour> Behaviours() => objects.ToList().SelectMany(go => go.components.OfType<Behaviour>()).ToList();

        private static bool Eligible(Behaviour b) => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy;

        internal static void Call(object target, string method)
        {
            var type = target.GetType();
            if (!_methods.TryGetValue((type, method), out var info))
            {
                for (var t = type; t != null && info == null; t = t.BaseType)
                {
                    info = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                _methods[(type, method)] = info;
            }
            if (info == null) return;
            try
            {
                info.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        // Lifecycle ------------------------------------------------------------------------------

        internal static void Wake(Component c)
        {
            if (_building || c.destroyed || !c.gameObject.activeInHierarchy) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabled && !b.enableCalled && !b.destroyed && b.gameObject.activeInHierarchy)
            {
                b.enableCalled = true;
                Call(b, "OnEnable");
            }
        }

        private static void WakeTree(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToList()) Wake(c);
            foreach (var child in go.transform.children.ToList()) WakeTree(child.gameObject);
        }

        private static void DisableTree(GameObject go)
        {
            foreach (var b in go.components.OfType<Behaviour>().Where(b => b.enableCalled).ToList())
            {
                b.enableCalled = false;
                Call(b, "OnDisable");
            }
            foreach (var child in go.transform.children.ToList().Where(t => t.gameObject.activeFlag)) DisableTree(child.gameObject);
        }

        internal static void ActivationChanged(GameObject go, bool wasActive)
        {
            if (_building || go.activeInHierarchy == wasActive) return;
            if (wasActive) DisableTree(go);
            else WakeTree(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.enabled) Wake(b);
            else if (b.enableCalled)
            {
                b.enableCalled = false;
                Call(b, "OnDisable");
            }
        }

        internal static void DestroyLater(Object obj)
        {
            if (obj is not null && !obj.destroyed) _destroyQueue.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) DisableTree(go);
                go.transform.parent?.children.Remove(go.transform);
                DestroyTree(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour { enableCalled: true } b)
                {
                    b.enableCalled = false;
                    Call(b, "OnDisable");
                }
                c.gameObject.components.Remove(c);
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            go.destroyed = true;
            objects.Remove(go);
            foreach (var c in go.components.ToList())
            {
                if (c.awoken) Call(c, "OnDestroy");
                c.destroyed = true;
            }
            foreach (var child in go.transform.children.ToList()) DestroyTree(child.gameObject);
        }

        // Scenes ---------------------------------------------------------------------------------

        /// <summary>Destroys what the old scene held (not DontDestroyOnLoad), builds the new one
        /// with no lifecycle call, then wakes all that is active.</summary>
        internal static void BuildScene(Action build)
        {
            foreach (var go in objects.Where(o => o.transform.parent is null && !o.keep).ToList()) DestroyNow(go);
            _building = true;
            try
            {
                build();
            }
            finally
            {
                _building = false;
            }
            foreach (var root in objects.Where(o => o.transform.parent is null).ToList()) WakeTree(root);
        }

        // Instantiate ----------------------------------------------------------------------------

        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject asset)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(asset.GetType(), true);
                CopyFields(asset, copy, map);
                copy.name = asset.name + "(Clone)";
                return (T)(Object)copy;
            }

            var source = original is Component component ? component.gameObject : (GameObject)(Object)original;
            bool wasBuilding = _building;
            _building = true;
            var clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var (from, to) in map.ToList())
            {
                if (from is Component && from is not Transform) CopyFields(from, to, map);
            }
            if (parent != null) clone.transform.SetParent(parent, false);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            _building = wasBuilding;
            if (!_building) WakeTree(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                activeFlag = source.activeFlag,
                tag = source.tag,
            };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => c is not Transform))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            }
            return go;
        }

        /// <summary>Copies the fields Unity serializes: public or [SerializeField], not static,
        /// readonly or [NonSerialized]; references into the cloned hierarchy point at the clones.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || !(field.IsPublic || field.IsDefined(typeof(SerializeField)))) continue;
                    if (!IsSerializable(field.FieldType)) continue;
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static bool IsSerializable(Type type)
        {
            if (type.IsArray) return IsSerializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(type.GetGenericArguments()[0]);
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || (type.IsClass && !typeof(Delegate).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false));
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var mapped) ? mapped : obj;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) listCopy.Add(CopyValue(item, map));
                    return listCopy;
                case string or ValueType:
                    return value;
                default:
                    var copy = Activator.CreateInstance(value.GetType(), true);
                    CopyFields(value, copy, map);
                    return copy;
            }
        }

        // Coroutines and Invoke ------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Step(co);
            if (!co.done) _routines.Add(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            co.lastFrame = Time.frameCount;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    break;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        co.resumeAt = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        co.waitFor = other;
                        return;
                    default:
                        co.resumeAt = 0f;
                        return;
                }
            }
            co.done = true;
        }

        private static void RunCoroutines()
        {
            foreach (var co in _routines.ToList())
            {
                if (co.done || co.lastFrame == Time.frameCount) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                if ((co.waitFor != null && !co.waitFor.done) || Time.time < co.resumeAt) continue;
                co.waitFor = null;
                Step(co);
            }
            _routines.RemoveAll(c => c.done);
        }

        internal static void Invoke(MonoBehaviour target, string method, float delay) => _invokes.Add((target, method, Time.time + delay));

        private static void RunInvokes()
        {
            foreach (var due in _invokes.Where(i => Time.time >= i.at).ToList())
            {
                _invokes.Remove(due);
                if (due.target) Call(due.target, due.method);
            }
        }

        private sealed class FrameContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> _queue = new();

            public override void Post(SendOrPostCallback d, object state) => _queue.Enqueue((d, state));
            public override SynchronizationContext CreateCopy() => this;

            internal void RunPending()
            {
                for (int n = _queue.Count; n > 0 && _queue.TryDequeue(out var item); n--)
                {
                    try
                    {
                        item.callback(item.state);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new();
        internal float resumeAt;
        internal int lastFrame;
        internal Coroutine waitFor;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float deltaTime => Engine.FrameTime;
        public static float unscaledDeltaTime => Engine.FrameTime;
        public static float time => frameCount * Engine.FrameTime;
        public static int frameCount { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        private static readonly List<(string name, Action build)> _build = new();
        private static int? _pending;

        public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Stand-in for the build's scene list: the index is the order of registration.</summary>
        public static void AddToBuild(string name, Action build) => _build.Add((name, build));

        public static void LoadScene(string sceneName)
        {
            int index = _build.FindIndex(s => s.name == sceneName);
            if (index < 0) throw new ArgumentException($"Scene '{sceneName}' is not in the build");
            _pending = index;
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= _build.Count) throw new ArgumentException($"Scene {sceneBuildIndex} is not in the build");
            _pending = sceneBuildIndex;
        }

        /// <summary>A requested load happens at the end of the frame, after that frame's Destroy calls.</summary>
        internal static void LoadPending()
        {
            if (_pending is not int index) return;
            _pending = null;
            Engine.BuildScene(_build[index].build);
            sceneLoaded?.Invoke(new Scene { name = _build[index].name, buildIndex = index }, LoadSceneMode.Single);
        }
    }
}
