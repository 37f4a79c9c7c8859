// Stand-in for Unity's physics queries (Physics.Raycast, RaycastCommand batches) and the job-system
// containers they use (NativeArray, JobHandle). Rays are tested against the box colliders of the
// scene, on the masked layers, at once; "scheduling" a batch just runs it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collision { }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        /// <summary>
        /// Only BoxCollider overrides this, so this stub never hits colliders of any other type,
        /// which Unity does test.
        /// </summary>
        internal virtual bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit) { hit = default; return false; }
    }

    /// <summary>An axis-aligned box around the transform's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var c = transform.position + center;
            float tMin = 0f, tMax = maxDistance, side = 0f;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float lo = c[i] - size[i] / 2f, hi = c[i] + size[i] / 2f, o = origin[i], d = direction[i];
                if (Math.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi) return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d, s = -1f;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1f; }
                if (t1 > tMin) { tMin = t1; axis = i; side = s; }
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax) return false;
            }
            if (axis < 0) return false;
            hit = new RaycastHit
            {
                point = origin + direction * tMin,
                normal = new Vector3(axis == 0 ? side : 0, axis == 1 ? side : 0, axis == 2 ? side : 0),
                distance = tMin,
                collider = this,
            };
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public struct QueryParameters
    {
        public int layerMask;
        public QueryTriggerInteraction hitTriggers;
        public static QueryParameters Default => new() { layerMask = -5, hitTriggers = QueryTriggerInteraction.UseGlobal };
    }

    public struct RaycastCommand
    {
        public Vector3 from, direction;
        public float distance;
        public QueryParameters queryParameters;

        public RaycastCommand(Vector3 from, Vector3 direction, QueryParameters queryParameters, float distance = float.MaxValue)
        {
            this.from = from; this.direction = direction; this.queryParameters = queryParameters; this.distance = distance;
        }

        /// <summary>
        /// Runs every ray at once and fills results before returning, ignoring minCommandsPerJob;
        /// Unity only schedules a job, whose results are ready after Complete, and Complete is
        /// empty here.
        /// </summary>
        public static Unity.Jobs.JobHandle ScheduleBatch(Unity.Collections.NativeArray<RaycastCommand> commands,
            Unity.Collections.NativeArray<RaycastHit> results, int minCommandsPerJob)
        {
            var colliders = Physics.Colliders();
            for (int i = 0; i < commands.Length; i++)
            {
                var cmd = commands[i];
                Physics.Cast(colliders, cmd.from, cmd.direction, out var hit, cmd.distance, cmd.queryParameters.layerMask, cmd.queryParameters.hitTriggers);
                results[i] = hit;
            }
            return default;
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Empty here, unlike Unity, which pushes transform changes to the physics scene; the casts
        /// read positions when they run.
        /// </summary>
        public static void SyncTransforms() { }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) =>
            Cast(Colliders(), origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);

        internal static List<Collider> Colliders() =>
            Object.live.OfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy).ToList();

        internal static bool Cast(List<Collider> colliders, Vector3 origin, Vector3 direction, out RaycastHit hitInfo,
            float maxDistance, int layerMask, QueryTriggerInteraction triggers)
        {
            hitInfo = default;
            var dir = direction.normalized;
            bool found = false;
            foreach (var c in colliders)
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0 || (c.isTrigger && triggers == QueryTriggerInteraction.Ignore)) continue;
                if (c.Raycast(origin, dir, maxDistance, out var hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;
        /// <summary>
        /// The allocator is ignored; items live in a managed array.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public void Dispose() { items = null; }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle { public void Complete() { } }
}
