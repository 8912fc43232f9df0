// Stand-in for Unity's Component: something attached to a GameObject, reaching its siblings through it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;

        public Transform transform => gameObjectRef?.transform;

        public override string name
        {
            get => gameObjectRef != null ? gameObjectRef.name : base.name;
            set
            {
                if (gameObjectRef != null)
                    gameObjectRef.name = value;
                else
                    base.name = value;
            }
        }

        public string tag
        {
            get => gameObjectRef.tag;
            set => gameObjectRef.tag = value;
        }

        public bool CompareTag(string tag) => gameObjectRef.CompareTag(tag);

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();

        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);

        public bool TryGetComponent(Type type, out Component component) => gameObjectRef.TryGetComponent(type, out component);

        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();

        public Component[] GetComponents(Type type) => gameObjectRef.GetComponents(type);

        public void GetComponents<T>(List<T> results) => gameObjectRef.GetComponents(results);

        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);

        public Component GetComponentInChildren(Type type) => gameObjectRef.GetComponentInChildren(type);

        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) =>
            gameObjectRef.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => gameObjectRef.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>() => gameObjectRef.GetComponentsInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObjectRef.GetComponentsInParent<T>(includeInactive);

        internal void MarkDestroyed() => base.DestroyNow();

        // Destroying a component removes it from its game object (destroying a Transform destroys the game object).
        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            if (this is Transform)
            {
                gameObjectRef?.DestroyNow();
                return;
            }
            if (this is Behaviour b)
            {
                b.Dying(gameObjectRef != null && gameObjectRef.activeInHierarchy);
                if (destroyed)
                    return;
            }
            gameObjectRef?.components.Remove(this);
            base.DestroyNow();
        }
    }
}
