// Stand-in for the Unity engine's Rigidbody (not the engine itself): a plain rigid body that Physics.Simulate integrates each
// fixed step (forces by ForceMode, torque through a box inertia tensor, gravity, drag, constraints, sleeping).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public class Rigidbody : Component
    {
        Vector3 v, w, accel, dv, angAccel, angDv;
        /// <summary>
        /// A body goes to sleep here only through Sleep(), and a non-zero velocity, angular
        /// velocity, force or torque wakes it. Unity also puts a body to sleep by itself once its
        /// energy stays below sleepThreshold.
        /// </summary>
        bool sleeping;

        public float mass = 1f;
        public float drag;
        public float angularDrag = 0.05f;
        /// <summary>
        /// The spin cap is fixed at 7 rad/s. Unity's default is also 7, but Unity lets it be
        /// changed through maxAngularVelocity.
        /// </summary>
        const float MaxAngularVelocity = 7f;
        public bool useGravity = true;
        public bool isKinematic;
        public bool detectCollisions = true;
        public RigidbodyConstraints constraints;
        public RigidbodyInterpolation interpolation;

        public Vector3 velocity { get => v; set { v = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 angularVelocity { get => w; set { w = value; if (value != Vector3.zero) sleeping = false; } }

        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }

        /// <summary>
        /// This is read-only here and always equals the Transform's position; in Unity,
        /// Rigidbody.position can also be set to move the body.
        /// </summary>
        public Vector3 position => transform.position;

        /// <summary>Local centre of mass: the centre of the attached colliders' box.</summary>
        public Vector3 centerOfMass { get { Bounds? b = LocalBounds(); return b.HasValue ? b.Value.center : Vector3.zero; } }

        public Vector3 worldCenterOfMass => transform.position + transform.rotation * centerOfMass;

        /// <summary>Diagonal inertia tensor: that of a solid box the size of the attached colliders.</summary>
        public Vector3 inertiaTensor
        {
            // Unity builds the tensor from each collider's shape and lets it be assigned. Here it
            // is always a solid box as large as the colliders' combined bounds, or a unit box when
            // there are no colliders. For example, mass 12 and a 1×2×3 box give (13, 10, 5).
            get
            {
                Bounds? b = LocalBounds();
                Vector3 s = b.HasValue ? b.Value.size : Vector3.one;
                float k = mass / 12f;
                return Vector3.Max(new Vector3(k * (s.y * s.y + s.z * s.z), k * (s.x * s.x + s.z * s.z), k * (s.x * s.x + s.y * s.y)), Vector3.one * 1e-4f);
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (force != Vector3.zero) sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: accel += force / mass; break;
                case ForceMode.Acceleration: accel += force; break;
                case ForceMode.Impulse: dv += force / mass; break;
                default: dv += force; break;
            }
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic) return;
            if (torque != Vector3.zero) sleeping = false;
            switch (mode)
            {
                case ForceMode.Force: angAccel += InverseInertia(torque); break;
                case ForceMode.Acceleration: angAccel += torque; break;
                case ForceMode.Impulse: angDv += InverseInertia(torque); break;
                default: angDv += torque; break;
            }
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => v + Vector3.Cross(w, worldPoint - worldCenterOfMass);

        public void Sleep() { sleeping = true; v = w = Vector3.zero; ClearForces(); }
        public bool IsSleeping() => sleeping;

        /// <summary>World torque to angular acceleration through the local diagonal inertia tensor.</summary>
        Vector3 InverseInertia(Vector3 torque)
        {
            Quaternion r = transform.rotation;
            Vector3 l = Quaternion.Inverse(r) * torque, i = inertiaTensor;
            return r * new Vector3(l.x / i.x, l.y / i.y, l.z / i.z);
        }

        void ClearForces() { accel = dv = angAccel = angDv = Vector3.zero; }

        internal List<Collider> Colliders()
        {
            var list = new List<Collider>();
            foreach (Collider c in GetComponentsInChildren<Collider>())
                if (c.enabled && !c.isTrigger && c.attachedRigidbody == this) list.Add(c);
            return list;
        }

        /// <summary>The attached colliders' box in this body's own frame (colliders taken as turned with the body).</summary>
        Bounds? LocalBounds()
        {
            Bounds? all = null;
            Quaternion inv = Quaternion.Inverse(transform.rotation);
            foreach (Collider c in Colliders())
            {
                var b = new Bounds(inv * (c.bounds.center - transform.position), c.ScaledExtents * 2f);
                if (all.HasValue) { b.Encapsulate(all.Value); }
                all = b;
            }
            return all;
        }

        /// <summary>One fixed step: velocities from the gathered forces and gravity, drag, constraints, then the pose.</summary>
        internal void Integrate(float dt)
        {
            if (isKinematic || sleeping) { ClearForces(); return; }
            v += (accel + (useGravity ? Physics.gravity : Vector3.zero)) * dt + dv;
            w += angAccel * dt + angDv;
            ClearForces();
            v *= Mathf.Clamp01(1f - drag * dt);
            w *= Mathf.Clamp01(1f - angularDrag * dt);
            if (w.magnitude > MaxAngularVelocity) w = w.normalized * MaxAngularVelocity;
            RigidbodyConstraints c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) w.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) w.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) w.z = 0f;
            Transform t = transform;
            if (v != Vector3.zero) t.position += v * dt;
            float ang = w.magnitude * dt * Mathf.Rad2Deg;
            if (ang <= 0f) return;
            // the body turns about its centre of mass
            Vector3 c0 = worldCenterOfMass;
            Quaternion q = Quaternion.AngleAxis(ang, w);
            t.rotation = Quaternion.Normalize(q * t.rotation);
            t.position = c0 + q * (t.position - c0);
        }
    }
}
