// Stand-in for the Unity engine's object model: objects, components, messages, the frame step
// and coroutines, with only the members that src/, the example and the tests call.
using System.Collections;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        bool _destroyed;

        public string name { get; set; }

        public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

        /// <summary>
        /// Destroys at once, running OnDestroy inside this call; Unity defers destruction until
        /// after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj)
            {
                obj._destroyed = true;
                obj.OnDestroyed();
            }
        }

        internal virtual void OnDestroyed() { }
    }

    public class GameObject : Object
    {
        readonly List<Component> _components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            // Every GameObject gets a RectTransform here, so rectTransform casts always work;
            // Unity starts each GameObject with a plain Transform.
            transform = new RectTransform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var required in t.GetCustomAttributes<RequireComponent>(false))
                {
                    if (!_components.Any(required.type.IsInstanceOfType))
                    {
                        AddComponent(required.type);
                    }
                }
            }
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            _components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Unstarted.Add(behaviour);
            }
            component.Call("Awake");
            return component;
        }

        internal void Remove(Component component) => _components.Remove(component);

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        /// <summary>
        /// Searches inactive objects too; Unity's default skips inactive ones.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.Children.Count; ++i)
            {
                found = transform.Children[i].gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        /// <summary>
        /// A message no component handles is silently dropped; Unity's default SendMessage logs an
        /// error when no component has the method.
        /// </summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in _components.ToArray())
            {
                component.Call(methodName);
            }
        }

        internal override void OnDestroyed()
        {
            foreach (var component in _components.ToArray())
            {
                Destroy(component);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        /// <summary>Calls a message method of any access, declared here or on a base class.</summary>
        internal void Call(string methodName)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
            {
                var method = t.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (method != null)
                {
                    method.Invoke(this, null);
                    return;
                }
            }
        }

        internal override void OnDestroyed()
        {
            gameObject.Remove(this);
            Call("OnDestroy");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        /// <summary>
        /// Only appends to the parent's list, with no parent link and no removal from an earlier
        /// parent, unlike Unity's SetParent.
        /// </summary>
        public void SetParent(Transform parent) => parent.Children.Add(this);
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
    }

    public static class RectTransformUtility
    {
        /// <summary>No camera: an overlay canvas, whose world is the screen. A camera sees the origin at the screen's centre.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 worldPoint)
        {
            worldPoint = cam ? screenPoint - new Vector2(cam.pixelWidth / 2f, cam.pixelHeight / 2f) : screenPoint;
            return true;
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        public int pixelWidth { get; set; }
        public int pixelHeight { get; set; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal static readonly List<MonoBehaviour> Unstarted = new List<MonoBehaviour>();
        static readonly List<Coroutine> Running = new List<Coroutine>();

        /// <summary>
        /// One frame: Start on each new behaviour, then each running coroutine advances. Returns
        /// whether any coroutine still runs.
        /// </summary>
        public static bool Step()
        {
            foreach (var behaviour in Unstarted.ToArray())
            {
                Unstarted.Remove(behaviour);
                if (behaviour)
                {
                    behaviour.Call("Start");
                }
            }
            foreach (var coroutine in Running.ToArray())
            {
                if (Running.Contains(coroutine) && !(coroutine.Owner && coroutine.MoveNext()))
                {
                    Running.Remove(coroutine);
                }
            }
            return Running.Count > 0;
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            if (coroutine.MoveNext())
            {
                Running.Add(coroutine);
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => Running.Remove(routine);
    }

    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        object _waitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        /// <summary>Runs to the next yield that waits; returns false once the coroutine ends.</summary>
        internal bool MoveNext()
        {
            try
            {
                while (_stack.Count > 0)
                {
                    if (_waitFor is AsyncOperation { isDone: false })
                    {
                        return true;
                    }
                    var top = _stack.Peek();
                    if (!top.MoveNext())
                    {
                        _stack.Pop();
                    }
                    else if (top.Current is IEnumerator nested)
                    {
                        _stack.Push(nested);
                    }
                    else
                    {
                        _waitFor = top.Current;
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // Unity logs an exception that ends a coroutine as an error, not as a warning
                // line.
                Debug.LogWarningFormat("Coroutine ended by {0}: {1}", e.GetType().Name, e.Message);
            }
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type type;

        public RequireComponent(Type type) => this.type = type;
    }

    public static class Debug
    {
        public static void LogWarning(object message) => Console.WriteLine("Warning: {0}", message);

        public static void LogWarningFormat(string format, params object[] args) => LogWarning(string.Format(format, args));
    }

    public static class Application
    {
        /// <summary>
        /// Only prints the URL; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: {0}", url);
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Held in memory for this process only; Unity's PlayerPrefs persist between runs.
        /// </summary>
        static readonly Dictionary<string, int> Ints = new Dictionary<string, int>();

        public static int GetInt(string key) => Ints.GetValueOrDefault(key);

        public static void SetInt(string key, int value) => Ints[key] = value;
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true };

        /// <summary>
        /// Bad JSON throws System.Text.Json's JsonException here, where Unity's JsonUtility throws
        /// ArgumentException.
        /// </summary>
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }
}
