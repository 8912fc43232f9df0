// Stand-in for Unity's GameObject: a named, activatable holder of components with a Transform in a hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool active = true;
        private bool dying;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            AttachTransform(new Transform());
            foreach (Type type in components ?? Type.EmptyTypes)
                AddComponent(type);
        }

        // For the cloner: a game object whose components it adds itself.
        internal GameObject(bool bare)
        {
        }

        public Transform transform => components.Count > 0 ? components[0] as Transform : null;

        public GameObject gameObject => this;

        public int layer { get; set; }

        public string tag { get; set; } = "Untagged";

        public bool CompareTag(string other) => tag == other;

        public bool activeSelf => active;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !active)
                    return false;
                Transform parent = transform?.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal bool activeSelfRaw
        {
            get => active;
            set => active = value;
        }

        public void SetActive(bool value)
        {
            if (active == value || destroyed)
                return;
            Behaviour.ChangeActivation(this, () => active = value);
        }

        internal void AttachTransform(Transform t)
        {
            t.gameObjectRef = this;
            if (components.Count > 0 && components[0] is Transform)
                components[0] = t;
            else
                components.Insert(0, t);
        }

        // --- Components ---

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
                throw new ArgumentException("AddComponent needs a concrete Component type, got " + componentType);
            if (destroyed)
                throw new InvalidOperationException("AddComponent on a destroyed GameObject " + name);

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // A game object has exactly one Transform; adding a RectTransform replaces the plain one.
                Transform current = transform;
                if (componentType.IsInstanceOfType(current))
                    return current;
                var replacement = (Transform)Activator.CreateInstance(componentType, true);
                AttachTransform(replacement);
                replacement.TakeOver(current);
                current.destroyed = true;
                Live.Remove(current);
                return replacement;
            }

            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObjectRef = this;
            components.Add(component);
            if (component is Behaviour behaviour && activeInHierarchy)
                behaviour.Awaken();
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public Component GetComponent(string type) =>
            components.FirstOrDefault(c => !c.destroyed && c.GetType().Name == type);

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public bool TryGetComponent(Type type, out Component component)
        {
            component = GetComponent(type);
            return component != null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponents<T>());
        }

        public Component[] GetComponents(Type type) =>
            components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public Component GetComponentInChildren(Type type) => GetComponentInChildren(type, false);

        public Component GetComponentInChildren(Type type, bool includeInactive) =>
            Walk(includeInactive).SelectMany(go => go.GetComponents(type)).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                if (t.gameObject.TryGetComponent(out T found))
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var found = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    found.AddRange(t.gameObject.GetComponents<T>());
            return found.ToArray();
        }

        // This object and its descendants, depth first; inactive ones (and what is under them) only when asked.
        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy))
                yield break;
            yield return this;
            foreach (Transform child in transform.children.ToArray())
                foreach (GameObject go in child.gameObject.Walk(includeInactive))
                    yield return go;
        }

        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            if (name.Contains("/"))
            {
                string[] parts = name.Trim('/').Split('/');
                foreach (Object o in Live.ToArray())
                {
                    if (o is GameObject root && !root.destroyed && root.activeInHierarchy && root.transform.parent == null && root.name == parts[0])
                    {
                        Transform found = parts.Length == 1 ? root.transform : root.transform.Find(string.Join("/", parts.Skip(1)));
                        if (found != null && found.gameObject.activeInHierarchy)
                            return found.gameObject;
                    }
                }
                return null;
            }
            foreach (Object o in Live.ToArray())
                if (o is GameObject go && !go.destroyed && go.activeInHierarchy && go.name == name)
                    return go;
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed || dying)
                return;
            dying = true;
            Transform t = transform;
            foreach (Transform child in t.children.ToArray())
                child.gameObject.DestroyNow();
            bool wasActive = activeInHierarchy;
            foreach (Component c in components.ToArray())
            {
                if (c is Behaviour b)
                    b.Dying(wasActive);
            }
            foreach (Component c in components.ToArray())
                c.MarkDestroyed();
            t.parent?.children.Remove(t);
            t.parentRef = null;
            base.DestroyNow();
        }
    }
}
