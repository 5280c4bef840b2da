// Stand-in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, coroutines and the attributes the scripts use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // A destroyed object compares equal to null, as in Unity.
        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name; }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DontDestroyOnLoad(Object target) { Engine.DontDestroyOnLoad(target); }
        public static GameObject Instantiate(GameObject original) { return Engine.Clone(original, null, null, false); }
        public static GameObject Instantiate(GameObject original, Transform parent) { return Engine.Clone(original, parent, null, false); }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) { return Engine.Clone(original, null, position, true); }
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent) { return Engine.Clone(original, parent, position, true); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (Component c in Engine.Components())
            {
                if (c is T t && c.gameObject.activeInHierarchy)
                {
                    return t;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Engine.SceneData scene;
        internal bool active = true;

        public Transform transform { get; }
        /// <summary>
        /// Unity throws when a tag that is not defined in the project's tag list is assigned. This
        /// stub accepts any string.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active) return false;
                Transform parent = transform.parent;
                return parent == null ? scene != null : parent.gameObject.activeInHierarchy;
            }
        }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.Register(transform);
            Engine.AddRoot(this, Engine.SceneForNewObject());
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool wasActive = activeInHierarchy;
            active = value;
            if (wasActive && !activeInHierarchy) Engine.Deactivate(this);
            else if (!wasActive && activeInHierarchy && !Engine.Quiet) Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (GetComponent(require.type) == null) AddComponent(require.type);
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            Serialization.FillEmpty(component);
            components.Add(component);
            Engine.Register(component);
            if (activeInHierarchy && !Engine.Quiet) Engine.Activate(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public T GetComponent<T>() { return transform.GetComponent<T>(); }
        public T[] GetComponents<T>() { return components.OfType<T>().ToArray(); }
        public T GetComponentInChildren<T>() { return transform.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return transform.GetComponentsInChildren<T>(); }
        /// <summary>
        /// This is a plain string comparison. Unity reports an error when the tag is not defined,
        /// while this stub just returns false.
        /// </summary>
        public bool CompareTag(string value) { return tag == value; }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (Component c in Engine.Components())
            {
                // A tag that is not defined gives null in this stub, unlike Unity, which throws.
                if (c is Transform && c.gameObject.tag == tag && c.gameObject.activeInHierarchy) return c.gameObject;
            }
            return null;
        }

        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public bool CompareTag(string value) { return gameObject.tag == value; }

        public T GetComponent<T>()
        {
            foreach (Component c in gameObject.components)
            {
                if (c is T t) return t;
            }
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default;
        }

        // Only active objects, self first, depth first, as Unity's default.
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found)
        {
            if (!t.gameObject.activeInHierarchy) return;
            foreach (Component c in t.gameObject.components)
            {
                if (c is T match) found.Add(match);
            }
            foreach (Transform child in t.children.ToArray()) Collect(child, found);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (this is MonoBehaviour mono && gameObject.activeInHierarchy && !Engine.Quiet)
                {
                    if (value) Engine.Activate(mono);
                    else Engine.Disable(mono);
                }
            }
        }

        public bool isActiveAndEnabled { get { return isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started, startQueued;

        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 position
        {
            // Unlike Unity, parent rotation and scale are ignored here: the world position is only
            // the sum of the local positions up the chain. For example, a child at (1, 0, 0) under
            // a parent at (5, 2, 0) sits at (6, 2, 0) whatever the parent's rotation.
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }
        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            bool wasActive = gameObject.activeInHierarchy;
            if (parentTransform != null) parentTransform.children.Remove(this);
            else Engine.RemoveRoot(gameObject);
            parentTransform = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Engine.AddRoot(gameObject, Engine.SceneForNewObject());
            if (worldPositionStays) position = world;
            if (wasActive && !gameObject.activeInHierarchy) Engine.Deactivate(gameObject);
            else if (!wasActive && gameObject.activeInHierarchy && !Engine.Quiet) Engine.Activate(gameObject);
        }

        public Transform GetChild(int index) { return children[index]; }

        public int GetSiblingIndex()
        {
            return parentTransform != null ? parentTransform.children.IndexOf(this) : gameObject.scene.roots.IndexOf(gameObject);
        }

        // A child by name, or a path of names separated by '/'.
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }
    }

    public abstract class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new()
        {
            var instance = new T();
            Serialization.FillEmpty(instance);
            return instance;
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double resumeAt;
        internal int yieldFrame;
        internal bool done;
    }

    public sealed class WaitForEndOfFrame { }
    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here. Unity's attribute keeps it in a public header field,
        /// which the Inspector shows.
        /// </summary>
        public HeaderAttribute(string header) { }
    }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
