// Stand-in for the Unity engine: objects, components, behaviours and the host's frame loop and scenes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// The cast throws for a component here, unlike Unity's Destroy, which also removes a
        /// single component.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            Engine.destroys.Add(((GameObject)obj, Time.time + t));
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Engine.kept.Add((GameObject)target);
        }

        /// <summary>
        /// Unlike Unity, the clone gets no children, and each component is a shallow copy of its
        /// fields.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.transform.position = position;
            foreach (var component in original.components)
            {
                copy.Add((Component)component.MemberwiseClone());
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.Objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform { get; }
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unlike Unity, this calls no OnEnable or OnDisable.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }

        /// <summary>
        /// Transform is not in the component list, so GetComponent&lt;Transform&gt;() gives null
        /// here, unlike Unity.
        /// </summary>
        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)Add(new T());
        }

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T found = GetComponent<T>();
            foreach (var child in Engine.Objects.Where(o => o.active && o.transform.parent == transform))
            {
                found ??= child.transform.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Transform : Component
    {
        /// <summary>
        /// Assigning parent keeps localPosition, so the world position moves, unlike Unity's parent
        /// setter, which keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;

        public Vector3 position
        {
            // Only offsets are added; unlike Unity, parent rotation and scale are not applied.
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, body = routine };
            Engine.coroutines.Add(coroutine);
            coroutine.Resume();
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add((this, methodName, Time.time + time));
        }

        internal void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator body;
        internal float wake;
        internal int frame;

        internal void Resume()
        {
            if (!body.MoveNext())
            {
                Engine.coroutines.Remove(this);
                return;
            }
            frame = Engine.frame;
            wake = Time.time + ((body.Current as WaitForSeconds)?.seconds ?? 0f);
        }
    }

    public static class Engine
    {
        public static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        internal static readonly List<(GameObject target, float time)> destroys = new List<(GameObject, float)>();
        internal static readonly List<(MonoBehaviour owner, string method, float time)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string activeScene;
        internal static string pendingScene;
        internal static int frame;

        public static bool Starting => Behaviours().Any(b => !b.started);
        public static bool Busy => coroutines.Count + invokes.Count + destroys.Count > 0 || pendingScene != null || Starting;

        public static void AddScene(string name, Action build)
        {
            scenes[name] = build;
        }

        public static void Press(KeyCode key)
        {
            Input.pressed = key;
        }

        public static void Step(float deltaTime)
        {
            frame++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            foreach (var behaviour in Behaviours().Where(b => !b.started))
            {
                if (behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            foreach (var behaviour in Behaviours().Where(b => b.started))
            {
                behaviour.Call("Update");
            }
            foreach (var coroutine in coroutines.Where(c => c.frame < frame && c.wake <= Time.time).ToList())
            {
                coroutine.Resume();
            }
            foreach (var invoke in invokes.Where(i => i.time <= Time.time).OrderBy(i => i.time).ToList())
            {
                invokes.Remove(invoke);
                invoke.owner.Call(invoke.method);
            }
            foreach (var destroy in destroys.Where(d => d.time <= Time.time).ToList())
            {
                Objects.RemoveAll(o => Under(o, destroy.target));
            }
            if (pendingScene != null)
            {
                Objects.RemoveAll(o => !kept.Contains(o));
                activeScene = pendingScene;
                pendingScene = null;
                scenes[activeScene]();
            }
            coroutines.RemoveAll(c => !Objects.Contains(c.owner.gameObject));
            invokes.RemoveAll(i => !Objects.Contains(i.owner.gameObject));
            destroys.RemoveAll(d => !Objects.Contains(d.target));
            Input.pressed = KeyCode.None;
        }

        static List<MonoBehaviour> Behaviours()
        {
            return Objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        static bool Under(GameObject obj, GameObject root)
        {
            for (var t = obj.transform; t != null; t = t.parent)
            {
                if (t.gameObject == root)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
