// Stand-in for Unity's Object: the base of every engine object. A destroyed object compares equal to null,
// as in Unity; Destroy/Instantiate/FindObjectsByType work over the objects this stand-in keeps alive.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;

        // Every live object (game objects, components, textures, fonts ...), in creation order.
        internal static readonly List<Object> Live = new List<Object>();

        // Destroy takes effect at the end of the frame, as in Unity (after its delay): a call made between frames,
        // by the host, at the start of the next one. Until then the object is alive.
        internal static readonly List<(Object obj, float at)> PendingDestroy = new List<(Object, float)>();

        private string objectName = "";
        internal int instanceId;
        internal bool destroyed;
        internal bool dontDestroyOnLoad;

        public Object()
        {
            instanceId = ++nextId;
            Live.Add(this);
        }

        public virtual string name
        {
            get => objectName;
            set => objectName = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => instanceId;

        internal static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
                return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => !IsNull(exists);

        // --- Destroy ---

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
                return;
            PendingDestroy.Add((obj, Time.time + Math.Max(0f, t)));
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored, and the object is always destroyed at once. Unity
        /// refuses to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj))
                obj.DestroyNow();
        }

        // Runs the destroys whose time has come, including those that OnDestroy asks for meanwhile.
        internal static void FlushPendingDestroys()
        {
            for (int i = 0; i < PendingDestroy.Count; i++)
            {
                var (obj, at) = PendingDestroy[i];
                if (at > Time.time)
                    continue;
                PendingDestroy.RemoveAt(i--);
                if (!IsNull(obj))
                    obj.DestroyNow();
                i = -1;
            }
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            Live.Remove(this);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target))
                return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.dontDestroyOnLoad = true;
            else
                target.dontDestroyOnLoad = true;
        }

        // --- Instantiate ---

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiate((Object)original, position, rotation);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            Clone(original, parent, instantiateInWorldSpace, null);

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) =>
            Clone(original, null, true, (position, rotation));

        private static Object Clone(Object original, Transform parent, bool worldPositionStays, (Vector3 position, Quaternion rotation)? place)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // A plain asset (texture, sprite, font ...): a shallow copy with its own identity.
                Object copy = original.ShallowCopy();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<object, object>(ObjectCloner.ReferenceComparer.Instance);
            GameObject clone = ObjectCloner.CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            if (place.HasValue)
            {
                if (parent != null)
                    t.SetParentInternal(parent);
                t.position = place.Value.position;
                t.rotation = place.Value.rotation;
            }
            else if (parent != null)
            {
                if (worldPositionStays)
                {
                    Vector3 pos = t.position;
                    Quaternion rot = t.rotation;
                    t.SetParentInternal(parent);
                    t.position = pos;
                    t.rotation = rot;
                }
                else
                {
                    t.SetParentInternal(parent);
                }
            }
            ObjectCloner.Awaken(clone);
            return original is Component ? (Object)map[original] : clone;
        }

        /// <summary>
        /// MemberwiseClone leaves every reference field shared with the original. An asset copied
        /// by Unity's Instantiate owns its data.
        /// </summary>
        internal Object ShallowCopy()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.destroyed = false;
            copy.dontDestroyOnLoad = false;
            Live.Add(copy);
            return copy;
        }

        // --- Finding objects ---

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// Unity leaves out assets and objects whose hideFlags include DontSave. This stub returns
        /// every live object of the type, textures and the like included. With
        /// FindObjectsSortMode.None the order here is creation order, where Unity promises none.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            IEnumerable<T> found = Find(typeof(T), findObjectsInactive == FindObjectsInactive.Include).Cast<T>();
            if (sortMode == FindObjectsSortMode.InstanceID)
                found = found.OrderBy(o => o.instanceId);
            return found.ToArray();
        }

        // Live objects of a type; game objects and components only when in an active hierarchy unless asked.
        internal static IEnumerable<Object> Find(Type type, bool includeInactive)
        {
            foreach (Object o in Live.ToArray())
            {
                if (o.destroyed || !type.IsInstanceOfType(o))
                    continue;
                if (!includeInactive)
                {
                    GameObject go = o as GameObject ?? (o as Component)?.gameObject;
                    if (go != null && !go.activeInHierarchy)
                        continue;
                }
                yield return o;
            }
        }
    }

    public enum FindObjectsSortMode
    {
        None = 0,
        InstanceID = 1
    }

    public enum FindObjectsInactive
    {
        Exclude = 0,
        Include = 1
    }

    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61
    }
}
