// Stand-in for Unity's engine (UnityEngine, UnityEngine.AI, UnityEngine.Events): not Unity, only the
// members that the game, its start and its tests call. Vectors, colliders on flat ground, a
// navigation agent that walks straight, events and attributes; the rest is plain state.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0f, 0f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1E-05f ? this * (1f / magnitude) : zero;
        public void Normalize() => this = normalized;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        // Approximate, as Unity compares vectors.
        public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1E-05f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object o) => o is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
    }

    public struct Quaternion
    {
        private System.Numerics.Quaternion m_q;
        private Quaternion(System.Numerics.Quaternion q) { m_q = q; }

        public static Quaternion identity => new Quaternion(System.Numerics.Quaternion.Identity);
        public static Quaternion Inverse(Quaternion q) => new Quaternion(System.Numerics.Quaternion.Inverse(q.m_q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.m_q * b.m_q);

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            var vResult = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(v.x, v.y, v.z), q.m_q);
            return new Vector3(vResult.X, vResult.Y, vResult.Z);
        }

        // The rotation whose forward (Z) is vForward and whose up (Y) leans toward vUp.
        public static Quaternion LookRotation(Vector3 vForward, Vector3 vUp)
        {
            Vector3 f = vForward.normalized, r = Vector3.Cross(vUp, f).normalized, u = Vector3.Cross(f, r);
            return new Quaternion(System.Numerics.Quaternion.CreateFromRotationMatrix(new System.Numerics.Matrix4x4(
                r.x, r.y, r.z, 0f, u.x, u.y, u.z, 0f, f.x, f.y, f.z, 0f, 0f, 0f, 0f, 1f)));
        }

        public static Quaternion LookRotation(Vector3 vForward) => LookRotation(vForward, Vector3.up);
    }

    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        // World-axis bounds, as (min, max).
        internal abstract (Vector3, Vector3) Bounds();

        internal bool Overlaps(Collider hOther)
        {
            var (vMin, vMax) = Bounds();
            var (vOtherMin, vOtherMax) = hOther.Bounds();
            return vMin.x <= vOtherMax.x && vOtherMin.x <= vMax.x && vMin.y <= vOtherMax.y && vOtherMin.y <= vMax.y
                && vMin.z <= vOtherMax.z && vOtherMin.z <= vMax.z;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        // The box turns with its object; its bounds are those of the turned box.
        internal override (Vector3, Vector3) Bounds()
        {
            Quaternion q = transform.rotation;
            Vector3 vCenter = transform.position + q * center, r = q * Vector3.right, u = q * Vector3.up, f = q * Vector3.forward;
            var vExtent = new Vector3(Extent(r.x, u.x, f.x), Extent(r.y, u.y, f.y), Extent(r.z, u.z, f.z));
            return (vCenter - vExtent, vCenter + vExtent);
        }

        private float Extent(float r, float u, float f) => (Math.Abs(r) * size.x + Math.Abs(u) * size.y + Math.Abs(f) * size.z) / 2f;
    }

    /// <summary>
    /// A capsule standing on its transform (the feet), on flat ground at y = 0.
    /// </summary>
    public class CharacterController : Collider
    {
        public float radius = 0.5f, height = 2f;
        public bool isGrounded { get; private set; }

        /// <summary>
        /// Move here only stops at the plane y = 0 and passes through every collider, while Unity's
        /// CharacterController is stopped by the colliders it runs into.
        /// </summary>
        public void Move(Vector3 vMotion)
        {
            Vector3 vPosition = transform.position + vMotion;
            isGrounded = vPosition.y <= 0f;
            if (isGrounded) vPosition.y = 0f;
            transform.position = vPosition;
        }

        /// <summary>
        /// The capsule is tested here as its upright bounding box, while Unity tests the capsule's
        /// own shape.
        /// </summary>
        internal override (Vector3, Vector3) Bounds()
        {
            Vector3 v = transform.position;
            return (new Vector3(v.x - radius, v.y, v.z - radius), new Vector3(v.x + radius, v.y + height, v.z + radius));
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        // The first enabled camera tagged "MainCamera".
        public static Camera main => EngineHost.s_lstComponent.Find(h => h is Camera hCamera && hCamera.enabled
            && h.gameObject.activeInHierarchy && h.gameObject.tag == "MainCamera") as Camera;
    }

    public class Light : Behaviour { }

    public class Material : Object
    {
        public Material(string strName) { name = strName; }
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class SkinnedMeshRenderer : Renderer { }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> m_dicParameter = new Dictionary<string, object>();
        /// <summary>
        /// Any name can be set here, and a name never set reads as false or 0, while Unity warns
        /// about a parameter that its animator controller does not define.
        /// </summary>
        public void SetBool(string strName, bool bValue) => m_dicParameter[strName] = bValue;
        public void SetFloat(string strName, float fValue) => m_dicParameter[strName] = fValue;
        public bool GetBool(string strName) => m_dicParameter.TryGetValue(strName, out var hValue) && (bool)hValue;
        public float GetFloat(string strName) => m_dicParameter.TryGetValue(strName, out var hValue) ? (float)hValue : 0f;
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class MinAttribute : Attribute
    {
        public MinAttribute(float min) { }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType { get; }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { this.loadType = loadType; }
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// No navigation mesh: each frame the engine walks the agent straight toward its destination.
    /// </summary>
    public class NavMeshAgent : Behaviour
    {
        public float speed = 3.5f;
        public float stoppingDistance = 0f;
        public Vector3 destination { get; private set; }
        public bool pathPending { get; private set; }
        private bool m_bHasPath;

        public float remainingDistance => m_bHasPath ? Vector3.Distance(transform.position, destination) : 0f;

        /// <summary>
        /// SetDestination always succeeds here, while Unity returns false when the destination
        /// cannot be requested.
        /// </summary>
        public bool SetDestination(Vector3 vTarget)
        {
            destination = vTarget;
            m_bHasPath = true;
            // The path is found at the agent's next step.
            pathPending = true;
            return true;
        }

        /// <summary>
        /// The agent walks at full speed from its first step, turns at once and goes all the way to
        /// the destination, ignoring stoppingDistance, while Unity's agent accelerates, turns at
        /// its angular speed and stops within stoppingDistance.
        /// </summary>
        internal void Step()
        {
            if (!m_bHasPath) return;
            pathPending = false;
            Vector3 vLeft = destination - transform.position;
            float fStep = speed * Time.deltaTime;
            if (vLeft.magnitude <= fStep)
            {
                transform.position = destination;
                return;
            }
            transform.position += vLeft.normalized * fStep;
            // The agent turns to face where it walks.
            vLeft.y = 0f;
            if (vLeft != Vector3.zero) transform.rotation = Quaternion.LookRotation(vLeft, Vector3.up);
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public bool carving;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private UnityAction m_hCalls;
        public void AddListener(UnityAction hCall) => m_hCalls += hCall;
        public void Invoke() => m_hCalls?.Invoke();
    }

    public class UnityEvent<T0>
    {
        private UnityAction<T0> m_hCalls;
        public void AddListener(UnityAction<T0> hCall) => m_hCalls += hCall;
        public void Invoke(T0 arg0) => m_hCalls?.Invoke(arg0);
    }
}
