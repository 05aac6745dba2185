/*
 * Picks a point where two penetrating colliders meet. The two-argument overload asks
 * ComputePenetration and returns null when there is no overlap. The other overload takes the point
 * of B nearest a spot far along the penetration direction from A's pivot. It then returns the
 * point of A nearest a spot stepped back from that.
 */
using UnityEngine;

public class PointOfOverlap
{
	public struct OverlapPoint
	{
		public Vector3 point;
		public Vector3 direction;
        public float distance;
	}

	public static OverlapPoint? ComputePointOfOverlap (Collider a, Collider b)
	{
		var res = Physics.ComputePenetration(a, a.transform.position, a.transform.rotation, b, b.transform.position, b.transform.rotation, out var overlapDirection, out var overlapDistance);

		if (res)
		{
			return ComputePointOfOverlap(a, b, overlapDirection, overlapDistance);
		}

		return null;
    }

	public static OverlapPoint ComputePointOfOverlap (Collider a, Collider b, Vector3 penetrationDirection, float penetrationDistance)
	{
		var pointOnB = a.transform.position;
		pointOnB = b.ClosestPoint(pointOnB + penetrationDirection * 1000);
		var overlapPointOnA = a.ClosestPoint(pointOnB - penetrationDirection * 10);

		return new OverlapPoint { direction = penetrationDirection, distance = penetrationDistance, point = overlapPointOnA };
    }
}
