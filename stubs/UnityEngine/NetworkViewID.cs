// Stands in for the engine's NetworkViewID: scene ids are stable per object name, allocated ids come from one counter.
namespace UnityEngine
{
    public struct NetworkViewID
    {
        // 0 = unassigned; > 0 scene id (stable per scene object name); < 0 allocated id
        private int id;

        internal NetworkViewID(int id) { this.id = id; }

        public override bool Equals(object other)
        {
            return other is NetworkViewID && ((NetworkViewID)other).id == id;
        }

        public override int GetHashCode() { return id; }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.id == b.id; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return a.id != b.id; }

        public override string ToString()
        {
            if (id == 0) return "Unassigned";
            return id > 0 ? "SceneID: " + id : "AllocatedID: " + (-id);
        }
    }
}
