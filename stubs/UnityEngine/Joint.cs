// Stand-in for the Unity engine's joints (not the engine itself): Joint, FixedJoint, CharacterJoint. Plainly, a joint
// holds its own Rigidbody at the offset from connectedBody (or from the world) it had when connected; a FixedJoint also
// keeps the relative rotation, a CharacterJoint leaves the rotation free.
namespace UnityEngine
{
    public class Joint : Component
    {
        [SerializeField] Rigidbody connected;
        bool dirty = true;
        Vector3 offset;
        Quaternion relRot;

        public Rigidbody connectedBody { get => connected; set { connected = value; dirty = true; } }

        protected virtual bool HoldsRotation => true;

        /// <summary>Records the pose relative to the connected body (first step after connecting).</summary>
        internal void Prepare()
        {
            if (!dirty) return;
            dirty = false;
            Transform t = transform;
            if (connected != null)
            {
                Quaternion inv = Quaternion.Inverse(connected.transform.rotation);
                offset = inv * (t.position - connected.transform.position);
                relRot = inv * t.rotation;
            }
            else { offset = t.position; relRot = t.rotation; }
        }

        internal void Apply()
        {
            Rigidbody own = GetComponent<Rigidbody>();
            if (own == null || own.isKinematic) return;
            Transform t = transform;
            if (connected != null)
            {
                Transform c = connected.transform;
                t.position = c.position + c.rotation * offset;
                if (HoldsRotation) t.rotation = c.rotation * relRot;
                own.velocity = connected.isKinematic ? Vector3.zero : connected.velocity;
            }
            else
            {
                t.position = offset;
                if (HoldsRotation) t.rotation = relRot;
                own.velocity = Vector3.zero;
            }
            if (HoldsRotation) own.angularVelocity = connected != null && !connected.isKinematic ? connected.angularVelocity : Vector3.zero;
        }

        /// <summary>Chain depth, so a joint is applied after the joint that moves its connected body.</summary>
        internal int Depth(int guard = 0)
        {
            if (connected == null || guard > 64) return 0;
            Joint up = connected.GetComponent<Joint>();
            return up == null || up == this ? 0 : 1 + up.Depth(guard + 1);
        }
    }

    public class FixedJoint : Joint { }

    public class CharacterJoint : Joint
    {
        protected override bool HoldsRotation => false;
    }
}
