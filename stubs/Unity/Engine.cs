// Stand-in for the engine's player loop, coroutines, cloning, time, logging, settings, JSON and audio.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What the engine does between the game's calls; driven by a host or tests.</summary>
    public static class EngineHost
    {
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> _coroutines = new List<Coroutine>();
        private static readonly List<Object> _pendingDestroy = new List<Object>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>
        /// Registers a scene by name. Loading it runs build() with new GameObjects landing in that
        /// scene as roots and lifecycle held; then Awake and OnEnable run for every active component.
        /// </summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Register(name, build);

        /// <summary>A root that belongs to no scene and gets no lifecycle calls; Instantiate clones it.</summary>
        public static GameObject CreatePrefab(string name) => new GameObject(name, null);

        /// <summary>
        /// One frame: time, pending scene operations, Start, Update, coroutines, LateUpdate,
        /// Canvas.preWillRenderCanvases, end-of-frame destroys, then clears one-frame input.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);
            SceneManager.AdvanceOperations();
            foreach (var behaviour in _behaviours.ToArray())
            {
                if (behaviour._lifeEnabled && !behaviour._lifeStarted)
                {
                    behaviour._lifeStarted = true;
                    if (Send(behaviour, behaviour._lifeMessages.Start) is IEnumerator routine)
                        behaviour.StartCoroutine(routine);
                }
            }
            foreach (var behaviour in _behaviours.ToArray())
                if (behaviour._lifeEnabled && behaviour._lifeStarted)
                    Send(behaviour, behaviour._lifeMessages.Update);
            foreach (var coroutine in _coroutines.ToArray())
                if (!coroutine.Done && coroutine.Ready)
                    coroutine.Step();
            _coroutines.RemoveAll(c => c.Done);
            foreach (var behaviour in _behaviours.ToArray())
                if (behaviour._lifeEnabled && behaviour._lifeStarted)
                    Send(behaviour, behaviour._lifeMessages.LateUpdate);
            Canvas.RaisePreWillRender();
            while (_pendingDestroy.Count > 0)
            {
                var pending = _pendingDestroy.ToArray();
                _pendingDestroy.Clear();
                foreach (var obj in pending)
                    DestroyNow(obj);
            }
            Keyboard.current.escapeKey.wasPressedThisFrame = false;
        }

        /// <summary>Unloads every scene and object, clears registrations, static events and PlayerPrefs cache.</summary>
        public static void Reset()
        {
            SceneManager.Clear();
            foreach (var behaviour in _behaviours.ToArray())
                behaviour._destroyed = true;
            _behaviours.Clear();
            _coroutines.Clear();
            _pendingDestroy.Clear();
            Canvas.ClearEvents();
            PlayerPrefs.Clear();
            Time.Clear();
            Keyboard.current.escapeKey.wasPressedThisFrame = false;
            QuitRequested = false;
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviour._lifeMessages = Messages.For(behaviour.GetType());
            _behaviours.Add(behaviour);
        }

        internal static void AddCoroutine(Coroutine coroutine) => _coroutines.Add(coroutine);

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in _coroutines)
                if (coroutine.Owner == owner)
                    coroutine.Done = true;
        }

        internal static bool IsRunning(GameObject gameObject) => gameObject.IsLive && gameObject.activeInHierarchy;

        internal static void Sync(GameObject gameObject)
        {
            if (gameObject._destroyed)
                return;
            foreach (var component in gameObject._components.ToArray())
                if (component is MonoBehaviour behaviour)
                    Sync(behaviour);
            foreach (var child in gameObject.transform._children.ToArray())
                Sync(child.gameObject);
        }

        /// <summary>Brings one behaviour's Awake/OnEnable/OnDisable in line with its object's state.</summary>
        internal static void Sync(MonoBehaviour behaviour)
        {
            if (behaviour._destroyed)
                return;
            bool running = IsRunning(behaviour.gameObject);
            if (running && !behaviour._lifeAwoken)
            {
                behaviour._lifeAwoken = true;
                Send(behaviour, behaviour._lifeMessages.Awake);
                running = IsRunning(behaviour.gameObject) && !behaviour._destroyed;
            }
            bool enable = running && behaviour.enabled;
            if (enable != behaviour._lifeEnabled)
            {
                behaviour._lifeEnabled = enable;
                Send(behaviour, enable ? behaviour._lifeMessages.OnEnable : behaviour._lifeMessages.OnDisable);
            }
            if (!running && behaviour._lifeAwoken)
                StopCoroutines(behaviour);
        }

        internal static void SendDimensionsChanged(GameObject gameObject)
        {
            foreach (var component in gameObject._components.ToArray())
                if (component is MonoBehaviour { _lifeEnabled: true } behaviour)
                    Send(behaviour, behaviour._lifeMessages.OnRectTransformDimensionsChange);
        }

        private static object Send(MonoBehaviour behaviour, MethodInfo message)
        {
            if (message is null)
                return null;
            try
            {
                return message.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, behaviour);
                return null;
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            if (obj is not null && !obj._destroyed)
                _pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj._destroyed)
                return;
            if (obj is GameObject gameObject)
            {
                DestroyTree(gameObject);
                return;
            }
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not allowed");
                return;
            }
            if (obj is MonoBehaviour behaviour)
            {
                Retire(behaviour);
                _behaviours.Remove(behaviour);
            }
            if (obj is Component component)
                component.gameObject._components.Remove(component);
            obj._destroyed = true;
        }

        /// <summary>OnDisable for the whole tree, then OnDestroy, then everything reads as null.</summary>
        private static void DestroyTree(GameObject gameObject)
        {
            var all = new List<GameObject>();
            gameObject.CollectTree(all);
            foreach (var node in all)
                node._dying = true;
            foreach (var node in all)
                foreach (var component in node._components.ToArray())
                    if (component is MonoBehaviour behaviour)
                        Disable(behaviour);
            foreach (var node in all)
                foreach (var component in node._components.ToArray())
                    if (component is MonoBehaviour behaviour)
                        Retire(behaviour);
            var transform = gameObject.transform;
            if (transform._parent is null)
                gameObject._scene?.Roots.Remove(gameObject);
            else
                transform._parent._children.Remove(transform);
            foreach (var node in all)
            {
                node._destroyed = true;
                foreach (var component in node._components)
                {
                    component._destroyed = true;
                    if (component is MonoBehaviour behaviour)
                        _behaviours.Remove(behaviour);
                }
            }
        }

        private static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour._lifeEnabled)
                return;
            behaviour._lifeEnabled = false;
            Send(behaviour, behaviour._lifeMessages.OnDisable);
        }

        private static void Retire(MonoBehaviour behaviour)
        {
            Disable(behaviour);
            StopCoroutines(behaviour);
            if (behaviour._lifeAwoken)
                Send(behaviour, behaviour._lifeMessages.OnDestroy);
        }
    }

    /// <summary>The message methods a behaviour type declares (private ones too), found once per type.</summary>
    internal sealed class Messages
    {
        private static readonly ConcurrentDictionary<Type, Messages> Cache = new ConcurrentDictionary<Type, Messages>();

        internal MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnRectTransformDimensionsChange;

        internal static Messages For(Type type) => Cache.GetOrAdd(type, t => new Messages
        {
            Awake = Find(t, "Awake"),
            OnEnable = Find(t, "OnEnable"),
            Start = Find(t, "Start"),
            Update = Find(t, "Update"),
            LateUpdate = Find(t, "LateUpdate"),
            OnDisable = Find(t, "OnDisable"),
            OnDestroy = Find(t, "OnDestroy"),
            OnRectTransformDimensionsChange = Find(t, "OnRectTransformDimensionsChange"),
        });

        private static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var method = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (method is not null)
                    return method;
            }
            return null;
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Steps an IEnumerator once a frame; nested IEnumerators run in place.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingFor;
        private int _resumeFrame;
        internal readonly MonoBehaviour Owner;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        /// <summary>
        /// Any yielded value other than an AsyncOperation or Coroutine, including wait objects such
        /// as WaitForSeconds, resumes on the next frame; Unity instead honours the wait each such
        /// object describes.
        /// </summary>
        internal bool Ready => _waitingFor switch
        {
            AsyncOperation operation => operation.isDone,
            Coroutine other => other.Done,
            _ => Time.frameCount >= _resumeFrame,
        };

        internal void Step()
        {
            while (!Done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, Owner);
                    Done = true;
                    return;
                }
                if (!moved)
                {
                    _stack.Pop();
                    Done = _stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                _waitingFor = top.Current;
                _resumeFrame = Time.frameCount + 1;
                return;
            }
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }

        public float progress { get; internal set; }
    }

    /// <summary>Instantiate: clones a hierarchy with its components' serialized fields, remapping inner references.</summary>
    internal static class Cloner
    {
        internal static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is null || original._destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var copy = (T)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var clone = CloneTree(source, map);
            foreach (var pair in map)
                if (pair.Key is Component component)
                    CopyFields(component, pair.Value, map);
            clone.name = source.name + "(Clone)";
            if (parent is not null)
                clone.transform.SetParent(parent, false);
            else
            {
                clone._scene = SceneManager.TargetScene();
                clone._scene.Roots.Add(clone);
                EngineHost.Sync(clone);
            }
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name, null) { _activeSelf = source._activeSelf };
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source._components)
            {
                if (component is Transform || component._destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                clone.Attach(copy);
                map[component] = copy;
            }
            foreach (var child in source.transform._children)
            {
                var childClone = CloneTree(child.gameObject, map).transform;
                childClone._parent = clone.transform;
                clone.transform._children.Add(childClone);
            }
            return clone;
        }

        /// <summary>Public and [SerializeField] fields, as the engine serializes them.</summary>
        internal static bool IsSerialized(FieldInfo field) =>
            !field.IsStatic && !field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && (field.IsPublic || field.IsDefined(typeof(SerializeField)));

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var type = from.GetType(); type is not null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(flags))
                    if (IsSerialized(field) && TryCopy(field.GetValue(from), map, out var value))
                        field.SetValue(to, value);
        }

        private static bool TryCopy(object value, Dictionary<Object, Object> map, out object copy)
        {
            copy = value;
            switch (value)
            {
                case null:
                case string:
                    return true;
                case Object obj:
                    copy = map.TryGetValue(obj, out var mapped) ? mapped : obj;
                    return true;
                // The copy is a fresh, empty event of the same type, so listeners added in the
                // Inspector are not carried over; Unity's Instantiate copies those persistent
                // listeners into the clone.
                case UnityEventBase:
                    copy = Activator.CreateInstance(value.GetType(), true);
                    return true;
                case Array array:
                    var newArray = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        if (TryCopy(array.GetValue(i), map, out var element))
                            newArray.SetValue(element, i);
                    copy = newArray;
                    return true;
            }
            var type = value.GetType();
            if (type.IsValueType)
                return true;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(TryCopy(item, map, out var element) ? element : null);
                copy = list;
                return true;
            }
            if (value is Delegate || type.Namespace?.StartsWith("System") == true || !type.IsDefined(typeof(SerializableAttribute), false))
                return false;
            copy = Activator.CreateInstance(type, true);
            CopyFields(value, copy, map);
            return true;
        }
    }

    public static class Time
    {
        private static float _timeScale = 1f;

        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }

        public static float timeScale { get { return _timeScale; } set { _timeScale = value; } }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * _timeScale;
            unscaledTime += delta;
            time += deltaTime;
        }

        internal static void Clear()
        {
            deltaTime = unscaledDeltaTime = time = unscaledTime = 0f;
            frameCount = 0;
            _timeScale = 1f;
        }
    }

    public static class Application
    {
        /// <summary>Chosen by the host or tests; empty by default.</summary>
        public static string persistentDataPath { get; set; } = "";

        /// <summary>True only for scenes registered through EngineHost.RegisterScene.</summary>
        public static bool CanStreamedLevelBeLoaded(string sceneName) => SceneManager.IsRegistered(sceneName);

        /// <summary>Sets EngineHost.QuitRequested.</summary>
        public static void Quit() => EngineHost.QuitRequested = true;
    }

    /// <summary>One line per message on standard error.</summary>
    public static class Debug
    {
        /// <summary>
        /// The context object is ignored by all four methods; in the Unity Editor it links the
        /// console entry to that object.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.Error.WriteLine("[log] " + message);

        public static void LogWarning(object message, Object context = null) => Console.Error.WriteLine("[warning] " + message);

        public static void LogError(object message, Object context = null) => Console.Error.WriteLine("[error] " + message);

        public static void LogException(Exception exception, Object context = null) => Console.Error.WriteLine("[error] " + exception);
    }

    /// <summary>Kept in memory; Save writes them to a file under Application.persistentDataPath, read back lazily.</summary>
    public static class PlayerPrefs
    {
        private const string FileName = "playerprefs.json";
        /// <summary>
        /// Only float values are kept; Unity's PlayerPrefs also stores ints and strings. Here they
        /// live in a JSON file under persistentDataPath rather than the platform storage Unity
        /// uses.
        /// </summary>
        private static Dictionary<string, float> _floats;

        private static Dictionary<string, float> Floats => _floats ??= Load();

        public static float GetFloat(string key, float defaultValue) => Floats.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetFloat(string key, float value) => Floats[key] = value;

        /// <summary>
        /// Values reach disk only when this is called and persistentDataPath is non-empty, which it
        /// is by default here; Unity always has a data path and also saves PlayerPrefs by itself
        /// when the application quits.
        /// </summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(Application.persistentDataPath))
                return;
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(Path.Combine(Application.persistentDataPath, FileName), JsonSerializer.Serialize(Floats));
        }

        private static Dictionary<string, float> Load()
        {
            try
            {
                var path = Path.Combine(Application.persistentDataPath, FileName);
                if (!string.IsNullOrEmpty(Application.persistentDataPath) && File.Exists(path))
                    return JsonSerializer.Deserialize<Dictionary<string, float>>(File.ReadAllText(path)) ?? new Dictionary<string, float>();
            }
            catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
            {
                Debug.LogWarning("PlayerPrefs could not be read: " + e.Message);
            }
            return new Dictionary<string, float>();
        }

        internal static void Clear() => _floats = null;
    }

    /// <summary>Maps public and [SerializeField] fields (no properties) through System.Text.Json; enums as numbers.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            IncludeFields = true,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { MapFields } },
        };

        private static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions(Options) { WriteIndented = true };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) =>
            obj is null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Options);

        /// <summary>Throws JsonException on text that is not JSON of the type.</summary>
        public static T FromJson<T>(string json) => (T)JsonSerializer.Deserialize(json, typeof(T), Options);

        private static void MapFields(JsonTypeInfo info)
        {
            // Only object contracts are remapped; dictionaries, lists and other collections keep
            // System.Text.Json's default handling. Unity's JsonUtility writes no dictionaries at
            // all.
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            info.Properties.Clear();
            var types = new Stack<Type>();
            for (var type = info.Type; type is not null && type != typeof(object); type = type.BaseType)
                types.Push(type);
            foreach (var type in types)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A field's type is not checked for [Serializable], so any custom class in a
                    // serialized field is written. Unity's JsonUtility skips fields whose custom
                    // class type lacks that attribute.
                    if (!Cloner.IsSerialized(field))
                        continue;
                    var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                    property.Get = field.GetValue;
                    property.Set = field.SetValue;
                    info.Properties.Add(property);
                }
            }
        }
    }

    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>
        /// The stream flag is ignored and the clip holds no sample data; it keeps only the name,
        /// sample count, channel count and frequency it was given.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    /// <summary>Drives no sound device; keeps what it was told to play for the host to show.</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private bool _loop;
        [SerializeField] private float _volume = 1f;

        public AudioClip clip { get { return _clip; } set { _clip = value; } }
        public bool loop { get { return _loop; } set { _loop = value; } }
        public float volume { get { return _volume; } set { _volume = Mathf.Clamp01(value); } }
        public bool isPlaying { get; private set; }

        /// <summary>Stand-in only: the last PlayOneShot clip, its volume scale and how many were played.</summary>
        public AudioClip lastOneShotClip { get; private set; }
        public float lastOneShotVolume { get; private set; }
        public int oneShotCount { get; private set; }

        /// <summary>
        /// isPlaying stays true from here on, because nothing in this stub ever clears it; in Unity
        /// it turns false once the clip finishes or Stop is called.
        /// </summary>
        public void Play() => isPlaying = _clip is not null;

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            lastOneShotClip = clip;
            lastOneShotVolume = volumeScale;
            oneShotCount++;
        }
    }
}
