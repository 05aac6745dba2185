/*
 * On start, collider pairs of child deformers that already interpenetrate deeper than the mean of
 * their deformationThreshhold values are marked ignored, so they never deform or collide. With
 * thresholds 0.1 and 0.3, only penetrations beyond 0.2 are ignored.
 */
using UnityEngine;

[RequireComponent(typeof(DeformOnOverlap))]
public class IgnoreAlreadyOverlappingDeformers : MonoBehaviour
{
	void Start()
	{
		var deformers = GetComponentsInChildren<Deformer>();
		for (int i = 0; i < deformers.Length; ++i)
		{
			for (int j = 0; j < i; ++j)
			{
				var a = deformers[i];
				var b = deformers[j];
				var threshold = (a.deformationThreshhold + b.deformationThreshhold) / 2;
				foreach (var ca in a.colliders)
				{
					foreach (var cb in b.colliders)
					{
						if (Physics.ComputePenetration(ca, ca.transform.position, ca.transform.rotation, cb, cb.transform.position, cb.transform.rotation, out var d, out var distance))
						{
							if (distance > threshold)
							{
								DeformOnOverlap.IgnoreOverlap(ca, cb);
							}
						}
					}
				}
			}
		}
	}
}
