// Stand-in for the Unity engine, which no registry serves: the object model (objects, GameObjects,
// components, messages) with only the members the warehouse scripts and the start call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int lastInstanceID;
        private readonly int instanceID = --lastInstanceID;

        public string name { get; set; }

        public int GetInstanceID() => instanceID;

        /// <summary>
        /// Copies the hierarchy with its components' serialized fields and returns the copy active.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            var copy = original.Copy(null);
            copy.name = original.name + "(Clone)";
            copy.activeSelf = false;
            copy.SetActive(true);
            return copy;
        }

        /// <summary>
        /// The object leaves the scene at once and its scripts get no OnDisable or OnDestroy, where
        /// Unity's Destroy waits until the current update loop ends and sends both.
        /// </summary>
        public static void Destroy(GameObject gameObject)
        {
            gameObject.transform.parent = null;
            foreach (var child in gameObject.GetComponentsInChildren<Transform>(true)) GameObject.all.Remove(child.gameObject);
        }

        /// <summary>
        /// GameObjects and components of the loaded objects; inactive ones only on request.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive = false) where T : Object =>
            GameObject.all.Where(o => includeInactive || o.activeInHierarchy)
                .SelectMany(o => o.components.Prepend<Object>(o)).OfType<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform) Attach(new Transform());
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;

        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            includeInactive || activeInHierarchy
                ? components.OfType<T>().Concat(transform.children.SelectMany(child =>
                    child.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray()
                : new T[0];

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            var component = Attach((Component) Activator.CreateInstance(componentType));
            if (activeInHierarchy) (component as MonoBehaviour)?.Enable();
            return component;
        }

        /// <summary>
        /// Becoming active sends Awake (the first time) and OnEnable to the scripts of this object and
        /// of its active children.
        /// </summary>
        public void SetActive(bool value)
        {
            var wasActive = activeInHierarchy;
            activeSelf = value;
            // Going inactive only clears the flag: no OnDisable is sent, unlike Unity.
            if (!wasActive && activeInHierarchy) Activate();
        }

        /// <summary>
        /// Calls the method of that name, private ones too, on every script of the object. An
        /// exception in one receiver is logged and the others still run.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A name that no script defines is skipped silently, where Unity's SendMessage by
            // default logs an error for a message with no receiver.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) behaviour.Receive(methodName, value);
        }

        private void Activate()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray()) behaviour.Enable();
            foreach (var child in transform.children.ToArray())
                if (child.gameObject.activeSelf) child.gameObject.Activate();
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy(Transform parent)
        {
            var copy = new GameObject(name) {activeSelf = false};
            copy.transform.parent = parent;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.rotation = transform.rotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(component => component != transform))
            {
                // Field values are copied as they are, so a reference to an object inside the
                // original hierarchy still points there, where Unity's Instantiate redirects it to
                // the matching object of the copy.
                var clone = copy.Attach((Component) Activator.CreateInstance(component.GetType()));
                for (var type = component.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public |
                                                         BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (field.IsPublic || field.IsDefined(typeof(SerializeField)))
                            field.SetValue(clone, field.GetValue(component));
            }

            foreach (var child in transform.children) child.gameObject.Copy(copy.transform);
            copy.activeSelf = activeSelf;
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        private bool awake;

        internal void Enable()
        {
            if (!awake)
            {
                awake = true;
                Receive("Awake", null);
            }

            Receive("OnEnable", null);
        }

        internal void Receive(string methodName, object value)
        {
            if (!methods.TryGetValue((GetType(), methodName), out var method))
            {
                for (var type = GetType(); method == null && type != null; type = type.BaseType)
                    method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public |
                                                        BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                methods[(GetType(), methodName)] = method;
            }

            try
            {
                method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] {value});
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }
}
