// Stand-in for the Unity engine's objects, components, lifetimes and frames, written for this
// project from the plugin's callers. It draws nothing: it keeps the objects, copies them, and runs
// the messages (Awake, Update, OnGUI, OnDisable, OnDestroy) in the engine's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    // A private field that Instantiate copies, as the engine's serializer does.
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public enum HideFlags
    {
        None = 0,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int lastId;
        private readonly int id = ++lastId;
        private string objectName = "";
        internal bool destroyed;

        public HideFlags hideFlags { get; set; }

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        public int GetInstanceID() => id;

        public override string ToString() => name + " (" + GetType().Name + ")";

        // A destroyed object tests false and compares equal to null.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool noA = !a, noB = !b;
            return noA || noB ? noA && noB : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;

        public override int GetHashCode() => id;

        // Destroyed at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj && !Frames.doomed.Contains(obj))
            {
                Frames.doomed.Add(obj);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj)
            {
                obj.Kill();
            }
        }

        // There is one scene that is never unloaded, so everything is kept anyway.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        internal virtual void Kill()
        {
            destroyed = true;
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Instantiate(original, null, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Instantiate(original, parent, true, position, rotation);

        // The whole hierarchy is copied with every component and its serialized fields; a field that
        // refers to an object inside the original refers to that object's copy.
        private static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            if (!source)
            {
                throw new ArgumentException("Instantiate: only game objects and components are copied");
            }
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(source, parent, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from)
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            if (placed)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            }
            if (copy.activeInHierarchy)
            {
                copy.Wake();
            }
            return (T)map[original];
        }

        private static GameObject Clone(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            copy.active = source.activeSelf;
            copy.transform.Attach(parent);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var component in source.components.Where(one => !(one is Transform)))
            {
                map[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
            }
            foreach (var child in source.transform.children.ToList())
            {
                Clone(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        // Public and [SerializeField] fields of scripts, and the engine's own component data.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type type = from.GetType(); type != typeof(Component); type = type.BaseType)
            {
                bool engine = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || (!engine && ((!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) || field.IsInitOnly)))
                    {
                        continue;
                    }
                    field.SetValue(to, CopyValue(field.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
            {
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            }
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool dying;

        // With typeof(RectTransform) among the types, the transform is a RectTransform.
        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            Frames.objects.Add(this);
            foreach (var type in types.Where(t => !typeof(Transform).IsAssignableFrom(t)))
            {
                AddComponent(type);
            }
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        internal Component Attach(Component component)
        {
            component.owner = this;
            components.Add(component);
            return component;
        }

        // The first active object of that name.
        public static GameObject Find(string name) => Frames.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // A component added to an active object wakes at once.
        public Component AddComponent(Type type)
        {
            var component = Attach((Component)Activator.CreateInstance(type, true));
            if (activeInHierarchy)
            {
                Frames.Wake(component);
            }
            return component;
        }

        public void SetActive(bool value)
        {
            if (active == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            active = value;
            Changed(was);
        }

        // Wakes what became active in the hierarchy, or tells the awake behaviours that they stopped.
        internal void Changed(bool was)
        {
            bool now = activeInHierarchy;
            if (now && !was)
            {
                Wake();
            }
            else if (was && !now)
            {
                Disable();
            }
        }

        internal void Wake()
        {
            foreach (var component in components.ToList())
            {
                Frames.Wake(component);
            }
            foreach (var child in transform.children.ToList().Where(t => t.gameObject.active))
            {
                child.gameObject.Wake();
            }
        }

        private void Disable()
        {
            foreach (var component in components.ToList())
            {
                if (component.awake && component is Behaviour b && b.enabled)
                {
                    Frames.Send(component, "OnDisable");
                }
            }
            foreach (var child in transform.children.ToList().Where(t => t.gameObject.active))
            {
                child.gameObject.Disable();
            }
        }

        internal override void Kill()
        {
            if (destroyed)
            {
                return;
            }
            dying = true;
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Kill();
            }
            foreach (var component in components.ToList())
            {
                component.Kill();
            }
            transform.Attach(null);
            Frames.objects.Remove(this);
            destroyed = true;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault(c => (Object)(object)c);

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        private void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            found.AddRange(components.OfType<T>().Where(c => (Object)(object)c));
            foreach (var child in transform.children.ToList())
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            for (Transform at = transform; at != null; at = at.parent)
            {
                if (includeInactive || at.gameObject.activeInHierarchy)
                {
                    found.AddRange(at.gameObject.components.OfType<T>().Where(c => (Object)(object)c));
                }
            }
            return found.ToArray();
        }

        public T GetComponentInParent<T>() => GetComponentsInParent<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject owner;
        internal bool awake;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get => owner.name;
            set => owner.name = value;
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => owner.GetComponentsInParent<T>(includeInactive);
        public T GetComponentInParent<T>() => owner.GetComponentInParent<T>();

        internal override void Kill()
        {
            // A transform goes only with its object.
            if (destroyed || (this is Transform && !owner.dying))
            {
                return;
            }
            if (awake)
            {
                if (this is Behaviour b && b.enabled && owner.activeInHierarchy)
                {
                    Frames.Send(this, "OnDisable");
                }
                Frames.Send(this, "OnDestroy");
            }
            owner.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        private bool on = true;

        public bool enabled
        {
            get => on;
            set
            {
                if (on == value)
                {
                    return;
                }
                on = value;
                if (!value && awake && gameObject.activeInHierarchy)
                {
                    Frames.Send(this, "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        [NonSerialized]
        internal Transform up;
        [NonSerialized]
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => up;

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Transform Find(string name) => children.FirstOrDefault(c => c.name == name);

        public Vector3 lossyScale => up == null ? localScale : Vector3.Scale(up.lossyScale, localScale);

        public Quaternion rotation
        {
            get => up == null ? localRotation : up.rotation * localRotation;
            set => localRotation = up == null ? value : Quaternion.Inverse(up.rotation) * value;
        }

        public Vector3 position
        {
            get => up == null ? localPosition : up.position + up.rotation * Vector3.Scale(up.lossyScale, localPosition);
            set
            {
                if (up == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(up.rotation) * (value - up.position);
                Vector3 scale = up.lossyScale;
                localPosition = new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
            }
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 at = position;
            Quaternion turn = rotation;
            Attach(parent);
            if (worldPositionStays)
            {
                position = at;
                rotation = turn;
            }
            gameObject.Changed(was);
        }

        internal void Attach(Transform parent)
        {
            up?.children.Remove(this);
            up = parent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    // The host's frame driver: each frame advances the clock, runs Update and then OnGUI on every
    // active, enabled behaviour, then destroys what Destroy marked.
    public static class Frames
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        public static void Next(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Run("Update");
            GUILayout.Begin();
            Run("OnGUI");
            GUILayout.End();
            foreach (var one in doomed.ToList())
            {
                one.Kill();
            }
            doomed.Clear();
        }

        // Frames for this many seconds of game time.
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-4f; t += deltaTime)
            {
                Next(deltaTime);
            }
        }

        private static void Run(string message)
        {
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<Behaviour>()).ToList();
            foreach (var behaviour in live)
            {
                if (behaviour && behaviour.awake && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                {
                    Send(behaviour, message);
                }
            }
        }

        internal static void Wake(Component component)
        {
            if (!component.awake && component)
            {
                component.awake = true;
                Send(component, "Awake");
            }
        }

        // A message is a method found by name, whatever its access, also in a base class; an error
        // in it is logged and the frame goes on, as in the engine.
        internal static void Send(Component component, string message)
        {
            var key = (component.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (Type type = component.GetType(); method == null && type != typeof(Component); type = type.BaseType)
                {
                    method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine("[Error: Unity] " + component.name + "." + message + ": " + e.InnerException);
            }
        }
    }
}
