// Stand-in for the engine's GameObject (plain, no rendering): components, activation, Find, SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A GameObject without rendering: components sit in a list, lookups skip those flagged
    /// destroyed, each change bumps Engine.changes, and an object that is not an asset joins
    /// Engine.live when it is constructed.
    /// </summary>
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform trans;
        internal bool isActive = true, isAsset, keep;
        public int layer;

        public GameObject(string name) : this(name, false) { AddComponent(typeof(Transform)); }
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            objectName = name;
            isAsset = asset;
            if (!asset) Engine.live.Add(this);
            Engine.changes++;
        }

        internal bool IsLive { get { return !isAsset && !destroyed; } }

        public Transform transform { get { return trans; } }
        public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }
        public Collider collider { get { return (Collider)GetComponent(typeof(Collider)); } }
        public Rigidbody rigidbody { get { return (Rigidbody)GetComponent(typeof(Rigidbody)); } }
        public NetworkView networkView { get { return (NetworkView)GetComponent(typeof(NetworkView)); } }
        public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
        public AudioSource audio { get { return (AudioSource)GetComponent(typeof(AudioSource)); } }
        public ParticleEmitter particleEmitter { get { return (ParticleEmitter)GetComponent(typeof(ParticleEmitter)); } }
        public GameObject gameObject { get { return this; } }

        /// <summary>The object's own flag (children keep theirs, as in the engine's 3.x API).</summary>
        public bool active
        {
            get { return isActive; }
            set
            {
                if (isActive == value) return;
                isActive = value;
                if (IsLive) Engine.ActiveChanged(this, value);
            }
        }

        public void SetActiveRecursively(bool state)
        {
            active = state;
            foreach (Transform child in trans.kids.ToArray()) child.gameObject.SetActiveRecursively(state);
        }

        public Component AddComponent(Type componentType)
        {
            // Only the first type named by each RequireComponent is added here; Unity adds every
            // type the attribute lists.
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && !req.m_Type0.IsAbstract && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            Engine.changes++;
            if (c is Transform) trans = (Transform)c;
            if (IsLive) Engine.BecameLive(new List<Component> { c });
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public Component[] GetComponents(Type type)
        {
            return components.FindAll(c => !c.destroyed && type.IsInstanceOfType(c)).ToArray();
        }

        /// <summary>Calls the method on every script of the object (not when inactive), private ones too.</summary>
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (!isActive) return;
            bool received = false;
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour && !c.destroyed && Engine.Send(c, methodName, value)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>First live, active object with this name; "a/b" walks down from a root named a.</summary>
        public static GameObject Find(string name)
        {
            string[] path = name.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (GameObject g in Engine.live)
            {
                if (g.destroyed || !g.isActive || g.name != path[0]) continue;
                if (path.Length == 1) return g;
                if (g.trans.parent != null) continue;
                Transform t = g.trans.Find(path[1]);
                if (t != null && t.gameObject.isActive) return t.gameObject;
            }
            return null;
        }
    }
}
