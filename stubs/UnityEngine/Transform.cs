// Stand-in for Unity's Transform: position, rotation and scale of a GameObject in a parent/child hierarchy.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        private Vector3 localPos = Vector3.zero;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 localScl = Vector3.one;

        protected internal Transform()
        {
        }

        // Copies place and hierarchy from the transform this one replaces (a RectTransform added to a game object).
        internal void TakeOver(Transform old)
        {
            localRot = old.localRot;
            localScl = old.localScl;
            parentRef = old.parentRef;
            children = old.children;
            old.children = new List<Transform>();
            foreach (Transform child in children)
                child.parentRef = this;
            if (parentRef != null)
            {
                int index = parentRef.children.IndexOf(old);
                if (index >= 0)
                    parentRef.children[index] = this;
            }
            old.parentRef = null;
            localPosition = old.localPosition;
        }

        public virtual Vector3 localPosition
        {
            get => localPos;
            set => localPos = value;
        }

        public virtual Vector3 localScale
        {
            get => localScl;
            set => localScl = value;
        }

        public Vector3 position
        {
            get => parentRef != null ? parentRef.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentRef != null ? parentRef.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentRef != null ? parentRef.rotation * localRot : localRot;
            set => localRot = parentRef != null ? Quaternion.Inverse(parentRef.rotation) * value : value;
        }

        public Vector3 lossyScale => parentRef != null ? Vector3.Scale(parentRef.lossyScale, localScale) : localScale;

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + localRot * Vector3.Scale(localScale, point);
            return parentRef != null ? parentRef.TransformPoint(p) : p;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = parentRef != null ? parentRef.InverseTransformPoint(point) : point;
            Vector3 r = Quaternion.Inverse(localRot) * (p - localPosition);
            Vector3 s = localScale;
            return new Vector3(Div(r.x, s.x), Div(r.y, s.y), Div(r.z, s.z));
        }

        private static float Div(float a, float b) => b != 0f ? a / b : 0f;

        // --- Hierarchy ---

        public Transform parent
        {
            get => parentRef;
            set => SetParent(value, true);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentRef != null)
                    t = t.parentRef;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == parentRef)
                return;
            for (Transform t = parent; t != null; t = t.parentRef)
                if (t == this)
                {
                    Debug.LogError("SetParent: a transform cannot become its own descendant.");
                    return;
                }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            ChangeActivation(() => SetParentInternal(parent));
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 parentScale = parentRef != null ? parentRef.lossyScale : Vector3.one;
                localScale = new Vector3(Div(scale.x, parentScale.x), Div(scale.y, parentScale.y), Div(scale.z, parentScale.z));
            }
        }

        private void ChangeActivation(System.Action change) => Behaviour.ChangeActivation(gameObject, change);

        internal void SetParentInternal(Transform parent)
        {
            parentRef?.children.Remove(this);
            parentRef = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// A transform with no parent gives 0 here, while Unity gives its index among the scene's
        /// root objects.
        /// </summary>
        public int GetSiblingIndex() => parentRef != null ? parentRef.children.IndexOf(this) : 0;

        public void SetSiblingIndex(int index)
        {
            // Without a parent this does nothing, while Unity moves the transform among the
            // scene's root objects.
            if (parentRef == null)
                return;
            List<Transform> list = parentRef.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }
    }
}
