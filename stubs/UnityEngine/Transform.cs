// Stand-in for the engine's Transform (plain, no rendering): hierarchy and real position/rotation/scale math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Vector3 lp;
        internal Quaternion lr = Quaternion.identity;
        internal Vector3 ls = Vector3.one;
        [NonSerialized] internal Transform par;
        [NonSerialized] internal List<Transform> kids = new List<Transform>();

        public Vector3 localPosition { get { return lp; } set { lp = value; } }
        public Quaternion localRotation { get { return lr; } set { lr = value; } }
        public Vector3 localScale { get { return ls; } set { ls = value; } }

        public Vector3 position
        {
            get { return par == null ? lp : par.TransformPoint(lp); }
            set { lp = par == null ? value : par.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return par == null ? lr : par.rotation * lr; }
            set { lr = par == null ? value : Quaternion.Inverse(par.rotation) * value; }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } }
        internal Vector3 lossyScale { get { return par == null ? ls : Vector3.Scale(par.lossyScale, ls); } }

        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        /// <summary>Setting the parent keeps the world pose, as in the engine; parenting under an asset makes an asset.</summary>
        public Transform parent
        {
            get { return par; }
            set
            {
                if (ReferenceEquals(par, value)) return;
                Vector3 p = position, s = lossyScale;
                Quaternion r = rotation;
                if (par != null) par.kids.Remove(this);
                par = value;
                if (value != null)
                {
                    value.kids.Add(this);
                    if (value.go.isAsset && !go.isAsset) Engine.MakeAsset(go);
                    Vector3 ps = value.lossyScale;
                    ls = new Vector3(Div(s.x, ps.x), Div(s.y, ps.y), Div(s.z, ps.z));
                }
                else ls = s;
                position = p;
                rotation = r;
            }
        }
        internal Transform root { get { return par == null ? this : par.root; } }

        /// <summary>A child by name; "a/b" walks down.</summary>
        public Transform Find(string name)
        {
            string[] path = name.Split(new[] { '/' }, 2);
            foreach (Transform t in kids)
                if (t.go.name == path[0])
                {
                    if (path.Length == 1) return t;
                    Transform found = t.Find(path[1]);
                    if (found != null) return found;
                }
            return null;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 q = lr * Vector3.Scale(ls, p) + lp;
            return par == null ? q : par.TransformPoint(q);
        }
        internal Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 q = Quaternion.Inverse(lr) * ((par == null ? p : par.InverseTransformPoint(p)) - lp);
            return new Vector3(Div(q.x, ls.x), Div(q.y, ls.y), Div(q.z, ls.z));
        }
        internal Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(float x, float y, float z) { position += TransformDirection(new Vector3(x, y, z)); }
        /// <summary>Turns around the object's own axes.</summary>
        public void Rotate(float x, float y, float z) { lr = lr * Quaternion.Euler(x, y, z); }

        public void LookAt(Transform target) { LookAt(target, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp)
        {
            Vector3 d = target.position - position;
            if (d.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(d, worldUp);
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }
    }
}
