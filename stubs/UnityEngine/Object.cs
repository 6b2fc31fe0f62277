// Stand-in for the Unity engine (not served here): only the types and members that the game calls.
// Awake, Update and OnDestroy are found by name, as Unity does; Time.RunFrame plays one frame.
namespace UnityEngine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Unity overloads == so that a destroyed Object equals null. This stub has no such operator,
    /// so a destroyed object stays non-null and only its destroyed flag tells.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>Clones a prefab with its components (prefabs here have no children); each gets Awake.</summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = new GameObject(original.name + "(Clone)");
            clone.transform.SetParent(parent);
            List<Component> added = original.components.Skip(1).Select(c => clone.Add(c.GetType(), false)).ToList();
            clone.SetActive(original.activeSelf);
            added.ForEach(c => c.Call("Awake"));
            return clone;
        }

        /// <summary>Destroys at once: OnDestroy of each component, then the children.</summary>
        public static void Destroy(Object obj)
        {
            if (obj == null || obj.destroyed)
            {
                return;
            }
            obj.destroyed = true;
            if (obj is Component component)
            {
                component.Call("OnDestroy");
                component.gameObject.components.Remove(component);
                return;
            }
            GameObject go = (GameObject)obj;
            foreach (Component c in go.components.ToList())
            {
                c.destroyed = true;
                c.Call("OnDestroy");
            }
            foreach (Transform child in go.transform.children.ToList())
            {
                Destroy(child.gameObject);
            }
            go.transform.SetParent(null);
            GameObject.scene.Remove(go);
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name) : this(name, false)
        {
        }

        /// <summary>An asset (a loaded prefab) is not in the scene: it gets no Awake and no Update.</summary>
        internal GameObject(string name, bool isAsset)
        {
            this.name = name;
            transform = (Transform)Add(typeof(Transform), false);
            if (!isAsset)
            {
                scene.Add(this);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag is set; Unity also calls OnEnable or OnDisable on the components, which
        /// this stub never does.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)Add(typeof(T), true);

        internal Component Add(Type type, bool awake)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            if (awake)
            {
                component.Call("Awake");
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Components on inactive children are included too, unlike Unity's
        /// GetComponentsInChildren, which skips them unless asked.
        /// </summary>
        public T[] GetComponentsInChildren<T>() =>
            components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

        /// <summary>
        /// Only a plain name matches here; Unity's Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => scene.Find(go => go.name == name && go.activeInHierarchy);

        /// <summary>Calls the method of that name on every component that has one.</summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (Component c in components.ToList())
            {
                c.Call(methodName, value);
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Call(string method, params object[] args)
        {
            MethodInfo m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (m != null && m.GetParameters().Length == args.Length)
            {
                m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
        }
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localEulerAngles;

        public Transform parent { get; private set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            // The local position is kept as it is. Unity's SetParent keeps the world position by
            // default and changes the local one.
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the routine to its first yield at once; the rest runs in later frames.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            coroutine.Step();
            Coroutine.running.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;
    }

    public sealed class Coroutine
    {
        internal static readonly List<Coroutine> running = new List<Coroutine>();
        private readonly MonoBehaviour _owner;
        private readonly IEnumerator _routine;
        private int _frame;
        private float _resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
        }

        internal bool Due => !done && _frame < Time.frameCount && Time.time >= _resumeAt;

        internal void Step()
        {
            // Here only the owner's destruction stops a coroutine early; Unity also stops it when
            // the object is deactivated.
            done = _owner.destroyed || !_routine.MoveNext();
            _frame = Time.frameCount;
            _resumeAt = _routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static int frameCount { get; private set; }

        /// <summary>Stand-in only: advances game time by one step, then runs Update of every active
        /// behaviour and the coroutines that are due, in Unity's order.</summary>
        public static void RunFrame(float step = 1f / 60)
        {
            time += step;
            frameCount++;
            foreach (GameObject go in GameObject.scene.ToList())
            {
                foreach (MonoBehaviour b in go.components.OfType<MonoBehaviour>().ToList())
                {
                    if (!b.destroyed && go.activeInHierarchy)
                    {
                        b.Call("Update");
                    }
                }
            }
            foreach (Coroutine c in Coroutine.running.ToList())
            {
                if (c.Due)
                {
                    c.Step();
                }
            }
            Coroutine.running.RemoveAll(c => c.done);
        }
    }
}
