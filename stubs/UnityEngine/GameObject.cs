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

        /// <summary>
        /// Any int is kept here, whereas Unity accepts only layers 0 to 31 and logs an error for
        /// any other value.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is stored here, whereas Unity throws when the tag is not defined in its tag
        /// manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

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
            // A destroyed game object is ignored silently here, whereas Unity throws
            // MissingReferenceException when SetActive is called on one.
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

        /// <summary>
        /// A T that is neither a Component type nor an interface simply finds nothing here, whereas
        /// Unity throws an ArgumentException for it.
        /// </summary>
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component[] GetComponents(Type type) =>
            components.Where(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            Walk(includeInactive).SelectMany(go => go.GetComponents<T>()).ToArray();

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
