// Stand-in for the engine's Object (plain, no rendering): destroyed objects equal null; Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Destroyed objects compare equal to null through ==, Equals and the bool conversion, as in
    /// the engine. Instance ids come from one static counter, and Duplicate gives each copy a new
    /// one.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;
        [NonSerialized] int id = ++lastId;
        static int lastId;
        internal string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }
        public HideFlags hideFlags;

        public int GetInstanceID() { return id; }

        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>Plain copy for objects that are not part of a scene tree (materials, textures, clips).</summary>
        internal virtual Object Duplicate() { Object o = (Object)MemberwiseClone(); o.destroyed = false; o.id = ++lastId; return o; }

        public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, null); }
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, position, rotation); }

        public static void Destroy(Object obj) { Engine.Destroy(obj); }
        public static void DestroyObject(Object obj) { Engine.Destroy(obj); }
        public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object target) { Engine.Keep(target); }

        public static Object[] FindObjectsOfType(Type type) { return Engine.FindAll(type, false).ToArray(); }
        public static Object FindObjectOfType(Type type) { List<Object> all = Engine.FindAll(type, true); return all.Count > 0 ? all[0] : null; }
    }

    public enum HideFlags { HideAndDontSave = 13 }
}
