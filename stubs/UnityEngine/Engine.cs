// Stand-in for Unity: the player loop (lifecycle messages, frames, coroutines, destruction),
// time, logging, application, resources, scenes, PlayerPrefs and JsonUtility.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string, int), MethodInfo> Messages = new Dictionary<(Type, string, int), MethodInfo>();
        static int _sequence;
        static float _fixedAccumulator;
        internal static string PendingScene;

        internal static GameObject[] AllObjects() => Objects.ToArray();
        internal static void Register(GameObject go) => Objects.Add(go);

        static int Order(Type t) => t.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;

        internal static void Added(Component c)
        {
            Physics.Register(c);
            if (!(c is MonoBehaviour mb)) return;
            mb.sequence = ++_sequence;
            int order = Order(mb.GetType()), at = Behaviours.Count;
            while (at > 0 && Order(Behaviours[at - 1].GetType()) > order) at--;
            Behaviours.Insert(at, mb);
            if (c.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go);
            else Deactivate(go, true);
        }

        static void Activate(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
            {
                if (!go.activeInHierarchy) return;
                if (c is MonoBehaviour mb && !mb.destroyed) Wake(mb);
            }
            foreach (var child in go.transform.children.ToArray()) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go, bool root)
        {
            if (!root && !go.activeSelf) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
                {
                    Coroutines.StopAll(mb);
                    if (mb.enabled) Send(mb, "OnDisable");
                }
            foreach (var child in go.transform.children.ToArray()) Deactivate(child.gameObject, false);
        }

        internal static void QueueDestroy(Object obj)
        {
            if (!DestroyQueue.Contains(obj)) DestroyQueue.Add(obj);
        }

        static void ProcessDestroys()
        {
            while (DestroyQueue.Count > 0)
            {
                var batch = DestroyQueue.ToArray();
                DestroyQueue.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go, true);
                var tree = new List<GameObject>();
                Flatten(go, tree);
                foreach (var g in tree)
                    foreach (var c in g.components.ToArray())
                        if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
                go.transform.parent?.children.Remove(go.transform);
                foreach (var g in tree)
                {
                    foreach (var c in g.components)
                    {
                        c.destroyed = true;
                        if (c is MonoBehaviour mb) Behaviours.Remove(mb);
                    }
                    g.destroyed = true;
                    Objects.Remove(g);
                }
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    Coroutines.StopAll(mb);
                    if (mb.awoken && mb.enabled && c.gameObject.activeInHierarchy) Send(mb, "OnDisable");
                    if (mb.awoken) Send(mb, "OnDestroy");
                    Behaviours.Remove(mb);
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void Flatten(GameObject go, List<GameObject> list)
        {
            list.Add(go);
            foreach (var child in go.transform.children.ToArray()) Flatten(child.gameObject, list);
        }

        /// <summary>Calls a message method (private or public) if the object's type has one.</summary>
        internal static void Send(Object target, string message, params object[] args)
        {
            var type = target.GetType();
            var key = (type, message, args.Length);
            if (!Messages.TryGetValue(key, out var method))
            {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                Messages[key] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        static void ForEachBehaviour(string message, bool callStart)
        {
            foreach (var mb in Behaviours.ToArray())
            {
                if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                if (!mb.started)
                {
                    if (!callStart) continue;
                    mb.started = true;
                    Send(mb, "Start");
                    if (mb.destroyed || !mb.isActiveAndEnabled) continue;
                }
                if (message != null) Send(mb, message);
            }
        }

        /// <summary>One frame of the player loop; true when it ended by loading a scene.</summary>
        internal static bool Frame(float unscaledDelta)
        {
            Time.BeginFrame(unscaledDelta);
            ForEachBehaviour(null, true);
            _fixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            // Fixed steps are not capped here: a long frame runs as many FixedUpdate and physics
            // steps as fit in the accumulator, unlike Unity, which limits catch-up with
            // Time.maximumDeltaTime.
            while (Time.fixedDeltaTime > 0 && _fixedAccumulator >= Time.fixedDeltaTime)
            {
                _fixedAccumulator -= Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                ForEachBehaviour("FixedUpdate", false);
                Physics.Step(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameDelta;
            ForEachBehaviour("Update", true);
            Coroutines.Tick();
            ForEachBehaviour("LateUpdate", false);
            GUI.Boxes.Clear();
            ForEachBehaviour("OnGUI", false);
            return EndFrame();
        }

        internal static bool EndFrame()
        {
            ProcessDestroys();
            if (PendingScene == null) return false;
            LoadPendingScene();
            return true;
        }

        static void LoadPendingScene()
        {
            string name = PendingScene;
            PendingScene = null;
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            _fixedAccumulator = 0;
            if (TextHost.Scenes.TryGetValue(name, out var build)) build();
            else Debug.LogError($"Scene '{name}' couldn't be loaded: it is not registered with the host.");
            ProcessDestroys();
        }

        internal static void Quit()
        {
            foreach (var mb in Behaviours.ToArray())
                if (!mb.destroyed && mb.awoken) Send(mb, "OnApplicationQuit");
        }

        /// <summary>Everything gone, for a fresh start of the host.</summary>
        internal static void Reset()
        {
            foreach (var go in Objects.ToArray())
                if (go.transform.parent == null && go) DestroyNow(go);
            Objects.Clear();
            Behaviours.Clear();
            DestroyQueue.Clear();
            Coroutines.Clear();
            Physics.Clear();
            PendingScene = null;
            _fixedAccumulator = 0;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal float waitUntil = -1;
        internal Coroutine waitingFor;
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            Running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.waitUntil = -1;
            c.waitingFor = null;
            while (!c.done && c.stack.Count > 0)
            {
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.done = true; return; }
                if (c.done) return;
                if (!moved) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: c.waitUntil = Time.time + w.seconds; return;
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case Coroutine other: if (!other.done) { c.waitingFor = other; return; } continue;
                    default: return;
                }
            }
            c.done = true;
        }

        internal static void Tick()
        {
            foreach (var c in Running.ToArray())
            {
                if (c.done) continue;
                if (c.waitingFor != null && !c.waitingFor.done) continue;
                if (c.waitUntil >= 0 && Time.time < c.waitUntil) continue;
                Step(c);
            }
            Running.RemoveAll(c => c.done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (var c in Running) if (c.owner == (object)owner) c.done = true;
        }

        internal static void Clear() => Running.Clear();
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void BeginFrame(float unscaled)
        {
            frameCount++;
            unscaledDeltaTime = unscaled;
            deltaTime = unscaled * Math.Max(0f, timeScale);
            unscaledTime += unscaled;
            time += deltaTime;
        }

        internal static void Reset()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0;
            frameCount = 0;
            timeScale = 1;
            fixedDeltaTime = 0.02f;
        }
    }

    public static class Debug
    {
        static void Write(string kind, object message) => TextHost.Log.WriteLine(kind + message);
        public static void Log(object message) => Write("", message);
        /// <summary>
        /// The context object is ignored; Unity uses it to highlight that object when the console
        /// entry is selected.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("[предупреждение] ", message);
        public static void LogWarning(object message, Object context) => Write("[предупреждение] ", message);
        public static void LogError(object message) => Write("[ошибка] ", message);
        public static void LogError(object message, Object context) => Write("[ошибка] ", message);
        public static void LogException(Exception e) => Write("[исключение] ", e);
    }

    public static class Application
    {
        /// <summary>
        /// Defaults to the system temp folder in this stub, unlike Unity, which gives a
        /// per-application data folder.
        /// </summary>
        public static string persistentDataPath { get; internal set; } = Path.GetTempPath();
        /// <summary>
        /// Always true in this stub; in Unity it is false in the editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        internal static bool quitRequested;

        /// <summary>
        /// Only sets quitRequested and sends OnApplicationQuit, at most once. It closes, disables
        /// and destroys nothing itself, unlike Unity's Quit, which exits a built player.
        /// </summary>
        public static void Quit()
        {
            if (quitRequested) return;
            quitRequested = true;
            Lifecycle.Quit();
        }

        public static bool CanStreamedLevelBeLoaded(string sceneName) => TextHost.Scenes.ContainsKey(sceneName);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object =>
            TextHost.Resources.TryGetValue(path, out var asset) ? asset as T : null;

        /// <summary>
        /// Each call returns a new object that only carries the path as its name; Unity returns its
        /// actual built-in asset.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new() => new T { name = path };
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonNode> _values;
        static string _loadedFrom;
        /// <summary>
        /// Prefs are kept in a JSON file under persistentDataPath and reread whenever that path
        /// changes; Unity keeps them in a platform store such as the registry or a plist.
        /// </summary>
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonNode> Values
        {
            get
            {
                if (_values != null && _loadedFrom == FilePath) return _values;
                _loadedFrom = FilePath;
                _values = new Dictionary<string, JsonNode>();
                try
                {
                    if (File.Exists(FilePath) && JsonNode.Parse(File.ReadAllText(FilePath)) is JsonObject o)
                        foreach (var kv in o) _values[kv.Key] = kv.Value?.DeepClone();
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var v) && v is JsonValue j && j.TryGetValue(out double d) ? (int)d : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Values.TryGetValue(key, out var v) && v is JsonValue j && j.TryGetValue(out double d) ? (float)d : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var v) && v is JsonValue j && j.TryGetValue(out string s) ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void SetInt(string key, int value) => Values[key] = JsonValue.Create(value);
        public static void SetFloat(string key, float value) => Values[key] = JsonValue.Create(value);
        public static void SetString(string key, string value) => Values[key] = JsonValue.Create(value);

        /// <summary>
        /// Nothing reaches the file until Save is called; Unity also writes prefs to disk when the
        /// application quits.
        /// </summary>
        public static void Save()
        {
            var o = new JsonObject();
            foreach (var kv in Values) o[kv.Key] = kv.Value?.DeepClone();
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, o.ToJsonString());
        }
    }

    /// <summary>Unity's JSON rules (public and [SerializeField] fields, enums as numbers), written with System.Text.Json.</summary>
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return Write(obj, obj.GetType()).ToJsonString(new JsonSerializerOptions { WriteIndented = prettyPrint });
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrWhiteSpace(json)) return default;
            if (!(JsonNode.Parse(json) is JsonObject o)) throw new ArgumentException("JSON parse error: an object was expected.");
            return (T)Read(o, typeof(T));
        }

        static JsonNode Write(object value, Type type)
        {
            if (value == null) return IsList(type) ? new JsonArray() : null;
            if (value is string s) return JsonValue.Create(s);
            if (value is bool b) return JsonValue.Create(b);
            if (type.IsEnum) return JsonValue.Create(Convert.ToInt64(value));
            if (value is float single) return JsonValue.Create(double.Parse(single.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
            if (type.IsPrimitive) return JsonValue.Create(Convert.ToDouble(value));
            if (value is Object) return null;
            if (value is IList list)
            {
                var arr = new JsonArray();
                var element = ElementType(type);
                foreach (var item in list) arr.Add(Write(item, element));
                return arr;
            }
            var obj = new JsonObject();
            foreach (var f in Serialization.Fields(type, false)) obj[f.Name] = Write(f.GetValue(value), f.FieldType);
            return obj;
        }

        static object Read(JsonNode node, Type type)
        {
            if (node == null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return node.GetValue<string>();
            if (type == typeof(bool)) return node.GetValue<bool>();
            if (type.IsEnum) return Enum.ToObject(type, (long)node.GetValue<double>());
            if (type.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), type);
            if (IsList(type))
            {
                var element = ElementType(type);
                var items = node.AsArray().Select(n => Read(n, element)).ToList();
                if (type.IsArray)
                {
                    var arr = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            var o = node.AsObject();
            object result = Activator.CreateInstance(type, true);
            foreach (var f in Serialization.Fields(type, false))
                if (o.TryGetPropertyValue(f.Name, out var v)) f.SetValue(result, Read(v, f.FieldType));
            return result;
        }

        static bool IsList(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
    }

    internal static class Serialization
    {
        /// <summary>
        /// The fields Unity serializes: public or [SerializeField], not [NonSerialized];
        /// with <paramref name="engineState"/>, also the stand-in's own component state.
        /// </summary>
        internal static IEnumerable<FieldInfo> Fields(Type type, bool engineState)
        {
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || (engineState && t.Assembly == typeof(Object).Assembly))
                        yield return f;
                }
        }
    }

    /// <summary>Instantiate: the whole hierarchy, serialized fields copied, inner references pointed at the clones.</summary>
    internal static class Cloner
    {
        internal static GameObject Clone(GameObject original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var root = Build(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (src, dst) in pairs)
                foreach (var f in Serialization.Fields(src.GetType(), true))
                    if (TryCopy(f.GetValue(src), map, out var value)) f.SetValue(dst, value);
            root.transform.SetParent(parent, false);
            if (placed) root.transform.SetPositionAndRotation(position, rotation);
            root.SetActive(original.activeSelf);
            return root;
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.transform is RectTransform) { tag = src.tag, layer = src.layer };
            map[src] = go;
            map[src.transform] = go.transform;
            pairs.Add((src.transform, go.transform));
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType());
                go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
            {
                var clone = Build(child.gameObject, map, pairs);
                clone.transform.SetParent(go.transform, false);
                clone.SetActiveSilently(child.gameObject.activeSelf);
            }
            foreach (var c in go.components) Lifecycle.Added(c);
            return go;
        }

        static bool TryCopy(object v, Dictionary<Object, Object> map, out object result)
        {
            result = v;
            switch (v)
            {
                case null: return true;
                case Object o: result = map.TryGetValue(o, out var m) ? m : o; return true;
                case string _: return true;
                // A cloned UnityEvent field gets a new, empty event, unlike Unity's Instantiate,
                // which copies its persistent listeners.
                case Events.UnityEventBase e: result = Activator.CreateInstance(e.GetType()); return true;
                case Array arr:
                    var copy = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++) if (TryCopy(arr.GetValue(i), map, out var item)) copy.SetValue(item, i);
                    result = copy;
                    return true;
            }
            var type = v.GetType();
            if (type.IsValueType) return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)v) list.Add(TryCopy(item, map, out var c) ? c : null);
                result = list;
                return true;
            }
            if ((type.Attributes & TypeAttributes.Serializable) != 0)
            {
                result = Activator.CreateInstance(type, true);
                foreach (var f in Serialization.Fields(type, false))
                    if (TryCopy(f.GetValue(v), map, out var c)) f.SetValue(result, c);
                return true;
            }
            return false;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>At the end of the frame the scene is destroyed and the one registered under that name is built.</summary>
        public static void LoadScene(string sceneName) => Lifecycle.PendingScene = sceneName;
    }
}
