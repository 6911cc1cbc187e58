// Stand-in for the Unity engine's colliders (not the engine itself): Collider, BoxCollider, SphereCollider, CapsuleCollider
// and PhysicMaterial. Every shape is treated as its world axis-aligned bounds by Physics.
using System;

namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average = 0, Minimum = 2, Multiply = 1, Maximum = 3 }

    public class PhysicMaterial : Object
    {
        public float staticFriction = 0.6f, dynamicFriction = 0.6f;
        public PhysicMaterialCombine frictionCombine;
    }

    public abstract class Collider : Component
    {
        PhysicMaterial mat;

        public bool enabled = true;
        public bool isTrigger;

        /// <summary>This collider's own material (friction settings are held, not simulated).</summary>
        public PhysicMaterial material => mat ??= new PhysicMaterial();

        /// <summary>The Rigidbody on this object or the nearest parent with one.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody r = t.GetComponent<Rigidbody>();
                    if (r != null) return r;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned bounds of the shape.</summary>
        public virtual Bounds bounds => WorldBounds(LocalCenter, LocalExtents);

        protected abstract Vector3 LocalCenter { get; }
        protected abstract Vector3 LocalExtents { get; }

        /// <summary>Half size in world units along the collider's own axes.</summary>
        internal virtual Vector3 ScaledExtents => Vector3.Scale(LocalExtents, LossyScale());

        internal Vector3 LossyScale()
        {
            Vector3 s = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent) s = Vector3.Scale(s, t.localScale);
            return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z));
        }

        protected Bounds WorldBounds(Vector3 center, Vector3 ext)
        {
            Transform t = transform;
            Vector3 s = LossyScale();
            Quaternion r = t.rotation;
            Vector3 e = Vector3.Scale(ext, s);
            Vector3 ax = r * new Vector3(e.x, 0f, 0f), ay = r * new Vector3(0f, e.y, 0f), az = r * new Vector3(0f, 0f, e.z);
            Vector3 we = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y),
                Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
            return new Bounds(t.position + r * Vector3.Scale(center, s), we * 2f);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        protected override Vector3 LocalCenter => center;
        protected override Vector3 LocalExtents => size * 0.5f;
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        protected override Vector3 LocalCenter => center;
        protected override Vector3 LocalExtents => Vector3.one * radius;
        internal override Vector3 ScaledExtents { get { Vector3 s = LossyScale(); return Vector3.one * (radius * Math.Max(s.x, Math.Max(s.y, s.z))); } }

        /// <summary>A sphere scales by its largest axis and keeps its bounds under rotation.</summary>
        public override Bounds bounds
        {
            get
            {
                Bounds b = WorldBounds(center, Vector3.zero);
                b.extents = ScaledExtents;
                return b;
            }
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction = 1;
        protected override Vector3 LocalCenter => center;
        protected override Vector3 LocalExtents
        {
            get { Vector3 e = Vector3.one * radius; e[direction] = Math.Max(height * 0.5f, radius); return e; }
        }
    }
}
