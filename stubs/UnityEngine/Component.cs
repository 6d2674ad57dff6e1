// Stand-in for the engine's Component and Behaviour (plain, no rendering).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;
        [NonSerialized] internal bool awoken;

        public GameObject gameObject { get { return go; } }
        public Transform transform { get { return go.trans; } }
        public override string name { get { return go.name; } set { go.name = value; } }

        public Renderer renderer { get { return go.renderer; } }
        public Collider collider { get { return go.collider; } }
        public Rigidbody rigidbody { get { return go.rigidbody; } }
        public NetworkView networkView { get { return go.networkView; } }
        public AudioSource audio { get { return go.audio; } }

        public Component GetComponent(Type type) { return go.GetComponent(type); }

        /// <summary>Called by the stand-in when the component becomes live (scene build or Instantiate), before Awake.</summary>
        public virtual void OnStandInCreated() { }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (awoken && go.isActive && go.IsLive && !destroyed)
                    Engine.Send(this, value ? "OnEnable" : "OnDisable", null);
            }
        }
    }
}
