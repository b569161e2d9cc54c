// Plain stand-in for UnityEngine.Transform and RectTransform (UnityEngine): local values, world values through the parent chain.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        private Vector3 localPos;
        private Quaternion localRot = Quaternion.identity;
        private Vector3 scale = Vector3.one;

        public Vector3 localPosition { get => localPos; set => localPos = value; }

        public Quaternion localRotation { get => localRot; set => localRot = value; }

        public Vector3 localScale { get => scale; set => scale = value; }

        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRot = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? localPos : parentT.TransformPoint(localPos);
            set => localPos = parentT == null ? value : parentT.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRot = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 forward => rotation * Vector3.forward;

        public Vector3 right => rotation * Vector3.right;

        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => parentT; set => SetParent(value, true); }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public int GetSiblingIndex() => parentT == null ? 0 : parentT.children.IndexOf(this);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPos + localRot * Mul(scale, point);
            return parentT == null ? p : parentT.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = Quaternion.Inverse(localRot) * ((parentT == null ? point : parentT.InverseTransformPoint(point)) - localPos);
            return new Vector3(Div(p.x, scale.x), Div(p.y, scale.y), Div(p.z, scale.z));
        }

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (ReferenceEquals(parent, parentT)) return;
            Vector3 pos = position, lossy = LossyScale();
            Quaternion rot = rotation;
            bool was = owner.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 p = parent == null ? Vector3.one : parent.LossyScale();
                scale = new Vector3(Div(lossy.x, p.x), Div(lossy.y, p.y), Div(lossy.z, p.z));
            }
            if (parent != null && parent.owner.template && !owner.template) EngineHost.MakeTemplate(owner);
            EngineHost.ActiveChanged(owner, was);
        }

        internal Transform Root() => parentT == null ? this : parentT.Root();

        internal Vector3 LossyScale() => parentT == null ? scale : Mul(parentT.LossyScale(), scale);

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        static float Div(float a, float b) => b == 0 ? 0 : a / b;
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            // This maps straight onto localPosition's x and y and keeps z, ignoring anchors and
            // pivot. In Unity, anchoredPosition is the pivot's offset from the anchor reference
            // point.
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>
        /// The rect is always centred on the local origin, as if the pivot were (0.5, 0.5), and its
        /// size is sizeDelta alone. A 100 by 100 sizeDelta therefore always gives (-50, -50, 100,
        /// 100). Unity offsets the rect by the actual pivot and adds the anchors' span when anchors
        /// stretch.
        /// </summary>
        public Rect rect => new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y);
    }
}
