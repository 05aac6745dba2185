/*
 * Deforms pairs of deformers in one DeformerSystem that interpenetrate after the physics step.
 * Once per late fixed update, every pair with at least one awake member is tested collider against
 * collider. The deepest penetration becomes one energy value applied to both deformers in opposite
 * directions. A static set records collider pairs left out of this test, kept in step with
 * Physics.IgnoreCollision.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(DeformerSystem))]
public class DeformOnOverlap : MonoBehaviour
{
	private DeformerSystem system;
	static HashSet<UnorderedPair<Collider>> ignoredOverlaps = new HashSet<UnorderedPair<Collider>>();
	/// <summary>
	/// This is the set size at which pairs with destroyed colliders are purged. After a purge it
	/// becomes twice the surviving count and never shrinks: reaching 4 with 3 survivors raises it
	/// to 6.
	/// </summary>
	static int cleanupThreshold = 2;

    public static void IgnoreOverlap(Collider a, Collider b, bool ignore = true)
    {
        if (ignore)
        {
            ignoredOverlaps.Add(UnorderedPair.Create(a, b));
            if (ignoredOverlaps.Count >= cleanupThreshold)
            {
                // A pair whose collider was destroyed fails Unity's null check and is dropped.
                ignoredOverlaps.RemoveWhere(p => !p.Item1 || !p.Item2);
                cleanupThreshold = Math.Max(cleanupThreshold, ignoredOverlaps.Count * 2);
            }
        }
        else
        {
            ignoredOverlaps.Remove(UnorderedPair.Create(a, b));
        }

        // The physics engine is told too, so ignored pairs neither collide nor deform each other
        // here.
        Physics.IgnoreCollision(a, b, ignore);
    }

    public static bool GetIgnoreOverlap(Collider a, Collider b)
    {
        return ignoredOverlaps.Contains(UnorderedPair.Create(a, b));
    }

    void Start()
	{
		system = GetComponent<DeformerSystem>();
        system.body.maxDepenetrationVelocity = 1.0f;
    }

    void OnEnable()
    {
        // Priority -70 runs before the priority-0 handlers of OnLateFixedUpdate, which Updater
        // invokes after the physics step.
        Updater.Instance.OnLateFixedUpdate.Add(-70, LateFixedUpdate); // MUST be after contacts are resolved!
    }

	void OnDisable()
	{
        if (Updater.Instance)
        {
            Updater.Instance.OnLateFixedUpdate.Remove(LateFixedUpdate);
        }
    }

	void LateFixedUpdate()
	{
		var deformers = system.deformers;
		for (int i = 0; i < deformers.Count; ++i)
		{
			// The condition j < i visits each unordered pair once and never pairs a deformer with
			// itself.
			for (int j = 0; j < i; ++j)
			{
				if (deformers[i].awake || deformers[j].awake)
				{
					deformers[i].UpdateColliders();
					deformers[j].UpdateColliders();
					TryOverlapDeformers(deformers[i], deformers[j]);
				}
			}
		}
	}

	void TryOverlapDeformers(Deformer deformerA, Deformer deformerB)
	{
		float penetrationDistance = 0;
        Vector3 penetrationDirection = Vector3.zero;
        Collider worstColliderA = null;
        Collider worstColliderB = null;

		foreach (var a in deformerA.colliders)
		{
			if (!a.isTrigger)
			{
				foreach (var b in deformerB.colliders)
				{
					// Trigger, ignore and layer checks plus the bounds test all come before the
					// exact ComputePenetration query.
					if (!b.isTrigger && !GetIgnoreOverlap(a, b) && !Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer) && a.bounds.Intersects(b.bounds))
					{
						if (Physics.ComputePenetration(a, a.transform.position, a.transform.rotation, b, b.transform.position, b.transform.rotation, out var direction, out var distance))
						{
							// Only the deepest penetrating collider pair is kept; on a tie, the
							// first one found stays.
							if (distance > penetrationDistance)
							{
								penetrationDistance = distance;
								penetrationDirection = direction;
								worstColliderA = a;
								worstColliderB = b;
							}
						}
					}
				}
			}
		}

		if (penetrationDistance > 0)
		{
			var pointOfOverlap = PointOfOverlap.ComputePointOfOverlap(worstColliderA, worstColliderB, penetrationDirection, penetrationDistance);
            // The hardnesses combine like springs in series: hardness 2 and 2 give distance / (0.5
            // + 0.5) = distance.
            var energy = pointOfOverlap.distance / (1 / deformerA.hardness + 1 / deformerB.hardness);
            deformerA.DeformEnergy(pointOfOverlap.point, pointOfOverlap.direction, energy);
			// B is dented at the point shifted by the penetration depth along the direction, and
			// pushed the opposite way.
			deformerB.DeformEnergy(pointOfOverlap.point + pointOfOverlap.direction * pointOfOverlap.distance, -pointOfOverlap.direction, energy);
		}
	}
}
