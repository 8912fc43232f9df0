// Stand-in for Unity's Component: something attached to a GameObject, reaching its siblings through it.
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

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);

        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => gameObjectRef.GetComponentInParent<T>(includeInactive);

        internal void MarkDestroyed() => base.DestroyNow();

        // Destroying a component removes it from its game object (destroying a Transform destroys the game object).
        internal override void DestroyNow()
        {
            if (destroyed)
                return;
            // Unity never destroys a game object through its Transform: it refuses to destroy a
            // Transform component and logs an error instead.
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
