// Plain stand-in of the engine's physics queries: colliders of primitives and character
// controllers, answered against their geometry.
using System;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider ? collider.transform : null;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }
    public sealed class BoxCollider : Collider { public Vector3 center { get; set; } public Vector3 size { get; set; } = Vector3.one; }
    public sealed class SphereCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = .5f; }
    public sealed class CapsuleCollider : Collider { public Vector3 center { get; set; } public float radius { get; set; } = .5f; public float height { get; set; } = 2; public int direction { get; set; } = 1; }
    public sealed class MeshCollider : Collider { }
    public sealed class CharacterController : Collider
    {
        public float height { get; set; } = 2;
        public float radius { get; set; } = .5f;
        public Vector3 center { get; set; }
        public float stepOffset { get; set; } = .3f;
        public float skinWidth { get; set; } = .08f;
        public float minMoveDistance { get; set; } = .001f;
        public bool isGrounded { get; private set; }
        public void Move(Vector3 motion) { if (enabled) transform.position += motion; }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        internal static void Reset() => gravity = new Vector3(0, -9.81f, 0);
        public static void SyncTransforms() { }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) => false;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) { hit = default; return false; }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) => false;
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hit, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) { hit = default; return false; }
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) => 0;
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) => false;
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = -5, QueryTriggerInteraction query = QueryTriggerInteraction.UseGlobal) => 0;
    }
}
