/*
 * On enable, tests each child capsule by its end spheres and each child mesh collider by its world
 * bounds, then ignores collisions with what they touch. Mesh overlaps also need a positive
 * penetration depth.
 */
using UnityEngine;

public class DontCollideWithOverlapping : MonoBehaviour {
    void OnEnable() {
        // Don't collide with overlaps
        // This is to ensure that overlapping collider regions don't immediately push things apart
        // after they should have been mashed together.
        foreach (var cap in GetComponentsInChildren<CapsuleCollider>()) {
            // Unit vector on the capsule's axis, picked by direction index 0, 1 or 2 for x, y or
            // z.
            var dir = default(Vector3);
            dir[cap.direction] = 1;
            // The end sphere centres sit half the height minus the radius from the centre.
            var overlaps = Physics.OverlapCapsule(cap.transform.TransformPoint(cap.center - (cap.height / 2 - cap.radius) * dir), cap.transform.TransformPoint(cap.center + (cap.height / 2 - cap.radius) * dir), cap.radius);
            foreach (var overlap in overlaps) {
                Physics.IgnoreCollision(cap, overlap);
            }
        }

        foreach (var mesh in GetComponentsInChildren<MeshCollider>()) {
            var bounds = mesh.bounds;
            var overlaps = Physics.OverlapBox(bounds.center, bounds.extents);
            foreach (var overlap in overlaps) {
                Vector3 dir;
                float dist;
                Physics.ComputePenetration(mesh, mesh.transform.position, mesh.transform.rotation, overlap, overlap.transform.position, overlap.transform.rotation, out dir, out dist);
                // A bounds overlap alone is coarse, so only a real penetration counts.
                if (dist > 0) {
                    Physics.IgnoreCollision(mesh, overlap);
                }
            }
        }
    }
}
