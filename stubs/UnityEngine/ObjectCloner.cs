// Stand-in part of Unity's Instantiate: copies a GameObject hierarchy with its components. Each copied
// component is constructed afresh (so its field initialisers run) and then gets the original's field values:
// serialized fields (public ones not marked [NonSerialized], and [SerializeField] ones) are copied as Unity's
// serializer copies them: arrays, lists and [Serializable] data classes/structs are copied rather than
// shared (their [NonSerialized] fields start empty), so changing a clone's item data does not change the
// prefab's. Other fields are copied when they hold a value, a string or an engine object; any other object
// (a dictionary, a ZDO, an event's handlers) is not shared with the copy, which keeps what its initialiser
// gave it. References to objects inside the copied hierarchy are re-pointed at their copies.
// The engine's own components here copy every field but their hierarchy links.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class ObjectCloner
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly MethodInfo MemberwiseCloneMethod =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        private static readonly Dictionary<Type, (FieldInfo field, bool serialized)[]> FieldsCache =
            new Dictionary<Type, (FieldInfo, bool)[]>();

        internal sealed class ReferenceComparer : IEqualityComparer<object>
        {
            internal static readonly ReferenceComparer Instance = new ReferenceComparer();
            public new bool Equals(object x, object y) => ReferenceEquals(x, y);
            public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
        }

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component original, Component copy)>();
            GameObject root = CloneObject(source, null, map, pairs);
            foreach (var (original, copy) in pairs)
            {
                foreach (var (f, serialized) in CopiedFields(copy.GetType()))
                {
                    object value = f.GetValue(original);
                    if (value == null || value is string || value.GetType().IsValueType)
                    {
                        f.SetValue(copy, serialized ? Remap(value, map) : value);
                    }
                    else if (value is Object engineObject)
                    {
                        f.SetValue(copy, map.TryGetValue(engineObject, out object mapped) ? mapped : value);
                    }
                    else if (serialized)
                    {
                        // Arrays, lists and [Serializable] data are copied; other objects are not serialized.
                        object copied = Remap(value, map);
                        if (!ReferenceEquals(copied, value))
                            f.SetValue(copy, copied);
                    }
                }
            }
            return root;
        }

        private static GameObject CloneObject(GameObject source, Transform parentClone, Dictionary<object, object> map,
            List<(Component, Component)> pairs)
        {
            var go = new GameObject(bare: true)
            {
                name = source.name,
                layer = source.layer,
                tag = source.tag,
                activeSelfRaw = source.activeSelf
            };
            map[source] = go;
            foreach (Component component in source.components)
            {
                if (component.destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.gameObjectRef = go;
                if (copy is Transform t)
                    go.AttachTransform(t);
                else
                    go.components.Add(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            if (parentClone != null)
                go.transform.SetParentInternal(parentClone);
            foreach (Transform child in source.transform.children)
                if (!child.destroyed)
                    CloneObject(child.gameObject, go.transform, map, pairs);
            return go;
        }

        // Awake (and OnEnable) for the behaviours of a new copy that is active, parents first.
        internal static void Awaken(GameObject root)
        {
            foreach (GameObject go in root.Walk(false).ToList())
                foreach (Component c in go.components.ToArray())
                    if (c is Behaviour b && !b.destroyed && go.activeInHierarchy)
                        b.Awaken();
        }

        // Fields of the engine's own base classes that are identity or hierarchy, never copied.
        private static bool IsLink(FieldInfo f) =>
            f.DeclaringType == typeof(Object) || f.DeclaringType == typeof(Component)
            || (f.DeclaringType == typeof(Behaviour) && f.Name != "isEnabled")
            || (f.DeclaringType == typeof(Transform) && (f.Name == "parentRef" || f.Name == "children"));

        // The fields a copy takes from its original, and whether each is serialized.
        private static (FieldInfo, bool)[] CopiedFields(Type type)
        {
            lock (FieldsCache)
            {
                if (FieldsCache.TryGetValue(type, out var cached))
                    return cached;
                var fields = new List<(FieldInfo, bool)>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    bool engine = t.Assembly == typeof(Object).Assembly;
                    foreach (FieldInfo f in t.GetFields(Declared))
                    {
                        if (f.IsLiteral || (engine && IsLink(f)))
                            continue;
                        bool serialized = engine || (f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), true);
                        fields.Add((f, serialized));
                    }
                }
                return FieldsCache[type] = fields.ToArray();
            }
        }

        private static bool IsSystemType(Type t) => t.Assembly == typeof(object).Assembly;

        // A copied data object's fields: re-pointed and copied in turn; [NonSerialized] ones start empty.
        private static void RemapDataFields(object target, Dictionary<object, object> map)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsLiteral)
                        continue;
                    if (f.IsNotSerialized)
                    {
                        f.SetValue(target, f.FieldType.IsValueType ? Activator.CreateInstance(f.FieldType) : null);
                        continue;
                    }
                    object value = f.GetValue(target);
                    object remapped = Remap(value, map);
                    if (!ReferenceEquals(value, remapped))
                        f.SetValue(target, remapped);
                }
            }
        }

        private static object Remap(object value, Dictionary<object, object> map)
        {
            if (value == null)
                return null;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate || value is Type)
                return value;
            if (value is Object engineObject)
                return map.TryGetValue(engineObject, out object mapped) ? mapped : value;
            if (type.IsValueType)
            {
                if (IsSystemType(type) || type.Assembly == typeof(Object).Assembly || !type.IsSerializable)
                    return value;
                object boxed = MemberwiseCloneMethod.Invoke(value, null);
                RemapDataFields(boxed, map);
                return boxed;
            }
            if (map.TryGetValue(value, out object done))
                return done;
            if (value is Array array)
            {
                var copy = (Array)array.Clone();
                map[value] = copy;
                if (array.Rank == 1)
                    for (int i = 0; i < copy.Length; i++)
                        copy.SetValue(Remap(array.GetValue(i), map), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                    copy.Add(Remap(item, map));
                return copy;
            }
            if (type.IsSerializable && !IsSystemType(type))
            {
                object copy = MemberwiseCloneMethod.Invoke(value, null);
                map[value] = copy;
                RemapDataFields(copy, map);
                return copy;
            }
            return value;
        }
    }
}
