// Stand-in for the engine's objects, hierarchy and component lifecycle, written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;
        private readonly int _id = Interlocked.Increment(ref _nextId);
        private string _name = "";
        internal bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        public int GetInstanceID() => _id;

        public override string ToString() => name + " (" + GetType().Name + ")";

        public override int GetHashCode() => _id;

        public override bool Equals(object other) => other is Object o ? this == o : other is null && _destroyed;

        /// <summary>As in the engine, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a._destroyed, bNull = b is null || b._destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null || o._destroyed);

        /// <summary>Destroys at the end of the current (or next) frame.</summary>
        public static void Destroy(Object obj) => EngineHost.QueueDestroy(obj);

        public static T Instantiate<T>(T original) where T : Object => Cloner.Instantiate(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Cloner.Instantiate(original, parent);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> _components = new List<Component>();
        /// <summary>The scene of a root object; null for prefab assets and clones being built.</summary>
        internal SceneData _scene;
        internal bool _activeSelf = true;
        internal bool _dying;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, SceneManager.TargetScene())
        {
        }

        internal GameObject(string name, SceneData scene)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, whereas in Unity a plain GameObject gets
            // a Transform and only UI objects get a RectTransform.
            transform = new RectTransform();
            Attach(transform);
            _scene = scene;
            scene?.Roots.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public Scene scene => new Scene(transform.root.gameObject._scene);

        /// <summary>In a loaded scene that is not being built, so lifecycle messages run.</summary>
        internal bool IsLive => !_dying && transform.root.gameObject._scene is { Loaded: true, Building: false };

        public void SetActive(bool value)
        {
            if (_activeSelf == value || _destroyed)
                return;
            _activeSelf = value;
            EngineHost.Sync(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return transform;
            var component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (component is MonoBehaviour behaviour)
                EngineHost.Sync(behaviour);
            return component;
        }

        internal void Attach(Component component)
        {
            component._gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
                EngineHost.Register(behaviour);
        }

        public T GetComponent<T>()
        {
            foreach (var component in _components)
                if (component is T found && !component._destroyed)
                    return found;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in _components)
                if (type.IsInstanceOfType(component) && !component._destroyed)
                    return component;
            return null;
        }

        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            AddOwn(found);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            AddDown(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            GetComponentsInParent(includeInactive, found);
            return found.Count > 0 ? found[0] : default;
        }

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            for (var node = transform; node is not null; node = node.parent)
                if (includeInactive || node.gameObject.activeInHierarchy)
                    node.gameObject.AddOwn(results);
        }

        private void AddOwn<T>(List<T> found)
        {
            foreach (var component in _components)
                if (component is T match && !component._destroyed)
                    found.Add(match);
        }

        private void AddDown<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            AddOwn(found);
            foreach (var child in transform._children)
                child.gameObject.AddDown(found, includeInactive);
        }

        internal void CollectTree(List<GameObject> all)
        {
            all.Add(this);
            foreach (var child in transform._children)
                child.gameObject.CollectTree(all);
        }
    }

    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject.transform;

        public override string name
        {
            get { return _gameObject is null ? "" : _gameObject.name; }
            set { _gameObject.name = value; }
        }

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>(bool includeInactive = false) => _gameObject.GetComponentInParent<T>(includeInactive);

        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInParent(includeInactive, results);
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (this is MonoBehaviour behaviour)
                    EngineHost.Sync(behaviour);
            }
        }
    }

    /// <summary>Gets Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy from the host.</summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool _lifeAwoken, _lifeEnabled, _lifeStarted;
        internal Messages _lifeMessages;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine is null)
                throw new ArgumentNullException(nameof(routine));
            if (_destroyed || !EngineHost.IsRunning(gameObject))
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive", this);
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            EngineHost.AddCoroutine(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine is not null && routine.Owner == this)
                routine.Done = true;
        }

        public void StopAllCoroutines() => EngineHost.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>
        /// Only constructs the instance here, whereas Unity also calls the ScriptableObject's Awake
        /// and OnEnable when it is created.
        /// </summary>
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>Enumerates its children, as in the engine.</summary>
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> _children = new List<Transform>();
        internal Transform _parent;
        [SerializeField] private Vector3 _localPosition;
        [SerializeField] private Vector3 _localScale = new Vector3(1f, 1f, 1f);

        public Transform parent { get { return _parent; } set { SetParent(value); } }

        public Transform root => _parent is null ? this : _parent.root;

        public int childCount => _children.Count;

        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; } }

        public Vector3 localScale { get { return _localScale; } set { _localScale = value; } }

        public Transform GetChild(int index) => _children[index];

        public IEnumerator GetEnumerator() => _children.ToArray().GetEnumerator();

        public int GetSiblingIndex() => _parent is null ? gameObject._scene?.Roots.IndexOf(gameObject) ?? 0 : _parent._children.IndexOf(this);

        public void SetAsLastSibling()
        {
            if (_parent is null)
            {
                if (gameObject._scene?.Roots.Remove(gameObject) == true)
                    gameObject._scene.Roots.Add(gameObject);
                return;
            }
            _parent._children.Remove(this);
            _parent._children.Add(this);
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Positions are plain stored values, so worldPositionStays changes nothing.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, _parent) || gameObject._destroyed || parent is { _destroyed: true })
                return;
            for (var node = parent; node is not null; node = node._parent)
                if (ReferenceEquals(node, this))
                    throw new InvalidOperationException("A transform cannot be parented under itself");
            var scene = root.gameObject._scene;
            if (_parent is null)
                scene?.Roots.Remove(gameObject);
            else
                _parent._children.Remove(this);
            gameObject._scene = null;
            _parent = parent;
            if (parent is null)
            {
                gameObject._scene = scene;
                scene?.Roots.Add(gameObject);
            }
            else
                parent._children.Add(this);
            EngineHost.Sync(gameObject);
        }

        /// <summary>Local to world: each level adds its localPosition after its localScale.</summary>
        public Vector3 TransformPoint(Vector3 point)
        {
            // Rotation is not applied here, whereas Unity's TransformPoint applies each level's
            // rotation as well as its position and scale.
            var local = new Vector3(_localPosition.x + _localScale.x * point.x, _localPosition.y + _localScale.y * point.y,
                _localPosition.z + _localScale.z * point.z);
            return _parent is null ? local : _parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var inParent = _parent is null ? point : _parent.InverseTransformPoint(point);
            return new Vector3(Divide(inParent.x - _localPosition.x, _localScale.x), Divide(inParent.y - _localPosition.y, _localScale.y),
                Divide(inParent.z - _localPosition.z, _localScale.z));
        }

        private static float Divide(float value, float scale) => scale == 0f ? 0f : value / scale;
    }

    /// <summary>
    /// Every GameObject's transform is one. No anchors or layout: anchoredPosition is the local
    /// position, and rect comes from sizeDelta and pivot.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        [SerializeField] private Vector2 _sizeDelta;
        [SerializeField] private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set
            {
                if (_sizeDelta == value)
                    return;
                _sizeDelta = value;
                EngineHost.SendDimensionsChanged(gameObject);
            }
        }

        public Vector2 pivot { get { return _pivot; } set { _pivot = value; } }

        public Rect rect => new Rect(-_pivot.x * _sizeDelta.x, -_pivot.y * _sizeDelta.y, _sizeDelta.x, _sizeDelta.y);

        /// <summary>Bottom-left, top-left, top-right, bottom-right, as in the engine.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Screen points are world points here (no cameras).</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            // Always returns true and ignores the camera here, whereas Unity returns false when
            // the screen point's ray misses the rectangle's plane.
            return true;
        }
    }

    public sealed class Sprite : Object
    {
    }

    public class Camera : Behaviour
    {
    }

    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();

        /// <summary>Raised once a frame by EngineHost.RunFrame, after LateUpdate.</summary>
        public static event WillRenderCanvases preWillRenderCanvases;

        /// <summary>
        /// Does nothing here, whereas Unity updates all canvases immediately when this is called.
        /// </summary>
        public static void ForceUpdateCanvases()
        {
        }

        internal static void RaisePreWillRender()
        {
            foreach (var handler in preWillRenderCanvases?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try
                {
                    ((WillRenderCanvases)handler)();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        internal static void ClearEvents() => preWillRenderCanvases = null;
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float _alpha = 1f;
        [SerializeField] private bool _interactable = true;

        public float alpha { get { return _alpha; } set { _alpha = value; } }

        public bool interactable { get { return _interactable; } set { _interactable = value; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }
}
