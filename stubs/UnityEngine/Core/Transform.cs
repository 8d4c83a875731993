// Stand-in for UnityEngine.Transform and Space: not the engine; only what the game calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    // A real hierarchy: local position, rotation and scale; world values composed through the parents.
    public class Transform : Component, IEnumerable
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        internal Transform parentT;
        internal readonly List<Transform> kids = new List<Transform>();

        internal Transform() { }

        public Vector3 localPosition { get => lp; set => lp = value; }
        public Quaternion localRotation { get => lr; set => lr = value; }
        public Vector3 localScale { get => ls; set => ls = value; }
        public Vector3 localEulerAngles { get => lr.eulerAngles; set => lr = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentT == null ? lp : parentT.TransformPoint(lp);
            set => lp = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? lr : parentT.rotation * lr;
            set => lr = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Parent and local scales are multiplied axis by axis, ignoring rotation. Unity takes the
        /// scale from the world matrix, so the two differ when a rotated child sits under a parent
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => parentT == null ? ls : Vector3.Scale(parentT.lossyScale, ls);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = lp + lr * Vector3.Scale(ls, p);
            return parentT == null ? v : parentT.TransformPoint(v);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentT == null ? p : parentT.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(lr) * (v - lp), ls);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        static Vector3 Divide(Vector3 v, Vector3 s) =>
            new Vector3(s.x == 0f ? 0f : v.x / s.x, s.y == 0f ? 0f : v.y / s.y, s.z == 0f ? 0f : v.z / s.z);

        public void Translate(Vector3 translation, Space relativeTo) =>
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) lr = lr * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo = Space.Self) =>
            Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);

        public Transform parent { get => parentT; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount => kids.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, while Unity
        /// throws a UnityException for it.
        /// </summary>
        public Transform GetChild(int index) => kids[index];
        // By child name, or a path such as "a/b"; inactive children too.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                t = t.kids.Find(k => k.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            for (Transform a = p; a != null; a = a.parentT)
                if (ReferenceEquals(a, this)) { Debug.LogError("Cannot make a transform a child of itself."); return; }
            bool was = go.activeInHierarchy;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                rotation = wr;
                position = wp;
                ls = p == null ? ws : Divide(ws, p.lossyScale);
            }
            World.ActivityChanged(go, was);
        }
        // Re-links without keeping world values or sending activation messages.
        internal void Attach(Transform p)
        {
            parentT?.kids.RemoveAll(k => ReferenceEquals(k, this));
            parentT = p;
            p?.kids.Add(this);
        }

        public void SetSiblingIndex(int index)
        {
            // A call on a root is ignored here, whereas Unity moves a root among the scene's root
            // objects.
            if (parentT == null) return;
            parentT.kids.RemoveAll(k => ReferenceEquals(k, this));
            parentT.kids.Insert(System.Math.Clamp(index, 0, parentT.kids.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        // foreach over the children present when it starts.
        public IEnumerator GetEnumerator() => kids.ToArray().GetEnumerator();

        // Used when a RectTransform replaces this one.
        internal void TakeOver(Transform old)
        {
            lp = old.lp; lr = old.lr; ls = old.ls;
            parentT = old.parentT;
            if (parentT != null) parentT.kids[parentT.kids.FindIndex(k => ReferenceEquals(k, old))] = this;
            kids.AddRange(old.kids);
            foreach (Transform k in kids) k.parentT = this;
        }
    }
}
