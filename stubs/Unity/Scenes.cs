// Stand-in for the engine's scene management: scenes are built by code the host registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    internal sealed class SceneData
    {
        internal string Name;
        internal bool Loaded, Building;
        internal readonly List<GameObject> Roots = new List<GameObject>();
    }

    public readonly struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData Data;

        internal Scene(SceneData data)
        {
            Data = data;
        }

        public string name => Data?.Name;

        public bool isLoaded => Data is { Loaded: true };

        public int rootCount => Data?.Roots.Count ?? 0;

        public bool IsValid() => isLoaded;

        public GameObject[] GetRootGameObjects() => Data?.Roots.ToArray() ?? Array.Empty<GameObject>();

        public bool Equals(Scene other) => ReferenceEquals(Data, other.Data);

        public override bool Equals(object obj) => obj is Scene other && Equals(other);

        public override int GetHashCode() => Data?.GetHashCode() ?? 0;

        public static bool operator ==(Scene a, Scene b) => a.Equals(b);

        public static bool operator !=(Scene a, Scene b) => !a.Equals(b);
    }

    /// <summary>
    /// Operations finish in EngineHost.RunFrame: an async load reports 0.45, then 0.9, and is built
    /// and done in the third frame; LoadScene and unloads finish in the next frame.
    /// </summary>
    public static class SceneManager
    {
        private sealed class Operation
        {
            internal readonly AsyncOperation Async = new AsyncOperation();
            internal string Name;
            internal LoadSceneMode Mode;
            internal bool Staged;
            internal SceneData Unload;
        }

        private static readonly Dictionary<string, Action> _registered = new Dictionary<string, Action>();
        private static readonly List<SceneData> _loaded = new List<SceneData>();
        private static readonly List<Operation> _operations = new List<Operation>();
        private static SceneData _active, _building;

        /// <summary>Loaded scenes, for walking the hierarchy.</summary>
        public static int sceneCount => _loaded.Count;

        public static Scene GetSceneAt(int index) => new Scene(_loaded[index]);

        public static Scene GetActiveScene() => new Scene(_active);

        public static Scene GetSceneByName(string name) => new Scene(_loaded.Find(scene => scene.Name == name));

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
                return false;
            _active = scene.Data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) =>
            Queue(sceneName, mode, true);

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Queue(sceneName, mode, false);

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.isLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            // Here the only loaded scene can be unloaded like any other, which leaves no active
            // scene. Unity refuses to unload the last loaded scene and returns null.
            var operation = new Operation { Unload = scene.Data };
            _operations.Add(operation);
            return operation.Async;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        private static AsyncOperation Queue(string name, LoadSceneMode mode, bool staged)
        {
            if (!IsRegistered(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
                return null;
            }
            var operation = new Operation { Name = name, Mode = mode, Staged = staged };
            _operations.Add(operation);
            return operation.Async;
        }

        internal static void Register(string name, Action build) => _registered[name] = build;

        internal static bool IsRegistered(string name) => name is not null && _registered.ContainsKey(name);

        /// <summary>Where a new GameObject goes: the scene being built, else the active one.</summary>
        internal static SceneData TargetScene()
        {
            if (_building is not null)
                return _building;
            if (_active is null)
            {
                _active = new SceneData { Name = "Untitled", Loaded = true };
                _loaded.Add(_active);
            }
            return _active;
        }

        internal static void AdvanceOperations()
        {
            foreach (var operation in _operations.ToArray())
            {
                if (operation.Unload is null && operation.Staged && operation.Async.progress < 0.9f)
                {
                    operation.Async.progress = Math.Min(0.9f, operation.Async.progress + 0.45f);
                    continue;
                }
                _operations.Remove(operation);
                if (operation.Unload is not null)
                    UnloadNow(operation.Unload);
                else
                    LoadNow(operation.Name, operation.Mode);
                operation.Async.progress = 1f;
                operation.Async.isDone = true;
            }
        }

        private static void LoadNow(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var loaded in _loaded.ToArray())
                    UnloadNow(loaded);
            var scene = new SceneData { Name = name, Loaded = true, Building = true };
            _loaded.Add(scene);
            var outer = _building;
            _building = scene;
            try
            {
                // Unity fills a scene from its built scene asset. In this stub the scene holds
                // whatever the registered builder creates, since each new GameObject is placed in
                // _building.
                _registered[name]();
            }
            finally
            {
                _building = outer;
                scene.Building = false;
            }
            if (_active is null || mode == LoadSceneMode.Single)
                _active = scene;
            foreach (var root in scene.Roots.ToArray())
                EngineHost.Sync(root);
        }

        private static void UnloadNow(SceneData scene)
        {
            if (!scene.Loaded)
                return;
            foreach (var root in scene.Roots.ToArray())
                EngineHost.DestroyNow(root);
            scene.Loaded = false;
            _loaded.Remove(scene);
            if (_active == scene)
                _active = _loaded.Count > 0 ? _loaded[0] : null;
        }

        internal static void Clear()
        {
            foreach (var scene in _loaded.ToArray())
                UnloadNow(scene);
            _registered.Clear();
            _operations.Clear();
            _active = _building = null;
        }
    }
}
