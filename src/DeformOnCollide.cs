/*
 * Turns rigid-body contacts into deformation. On each contact callback, CollisionEnergy estimates
 * the energy lost in the collision. If that energy exceeds energyThreshhold, the Deformer above
 * this collider is dented at the first contact point. The other side's hardness decides what share
 * of the energy this side takes.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class DeformOnCollide : MonoBehaviour
{
	void OnCollisionEnter(Collision collision)
	{
		ImpulseBasedResponse(collision);
	}

	void OnCollisionStay(Collision collision)
	{
		// Persistent contacts are handled as new impacts every physics step, so a resting contact
		// keeps deforming while its energy stays above the threshold.
		OnCollisionEnter(collision);
	}

	void ImpulseBasedResponse(Collision collision)
	{
		var energy = CollisionEnergy(collision);
		if (energy > energyThreshhold)
		{
			var contact = collision.contacts[0];
			var deformable = contact.thisCollider.GetComponentInParent<Deformer>();
			var otherDeformable = contact.otherCollider.GetComponentInParent<DeformerBase>();
			// This is the share of the energy this side absorbs: with hardness 3 here and 1 on the
			// other side, it is 1 / (3 + 1) = 0.25. Without a DeformerBase on the other side, or
			// with infinite hardness there, this side takes all of it.
			var energyRatio = otherDeformable && otherDeformable.hardness != Mathf.Infinity ? otherDeformable.hardness / (deformable.hardness + otherDeformable.hardness) : 1f;
			// The point is pushed back along the normal by the separation. The direction is the
			// impulse direction, flipped when needed so that it points with the contact normal.
			deformable.DeformEnergy(contact.point + contact.separation * contact.normal, collision.impulse.normalized * (Vector3.Dot(collision.impulse, contact.normal) > 0 ? 1 : -1), energy * energyRatio * energyMultiplier, -1f);
			Debug.DrawRay(contact.point, contact.normal * energy / collision.contacts.Length / 1000f, Color.black, 1f);
		}
	}

	public static float CollisionEnergy(Collision collision)
	{
		var bounciness = CombinedBounciness(collision.contacts[0].thisCollider, collision.contacts[0].otherCollider);
		// Bounciness e gives (1 - e) / (1 + e), which is squared below: e = 0 keeps the full
		// value, e = 0.5 gives (0.5 / 1.5)^2, about 0.11, and e = 1 gives zero.
		var factor = (1 - bounciness) / (1 + bounciness);
		var v1 = collision.contacts[0].thisCollider.attachedRigidbody.velocity;
		var v2 = collision.rigidbody ? collision.rigidbody.velocity : Vector3.zero;
		var velocityDifference = v2 - v1 - collision.relativeVelocity;
		var energy = Mathf.Abs(Vector3.Dot(collision.impulse, velocityDifference)) * factor * factor;
		return energy;
	}

	private static float CombinedBounciness(Collider c1, Collider c2)
	{
		// A collider without a shared material is treated as having a fresh PhysicMaterial with
		// its default values.
		if (!defaultMaterial)
		{
			defaultMaterial = new PhysicMaterial();
		}

		var m1 = c1.sharedMaterial ? c1.sharedMaterial : defaultMaterial;
		var m2 = c2.sharedMaterial ? c2.sharedMaterial : defaultMaterial;

		// The combine mode with the larger enum value decides for both materials; Average falls
		// through to the default branch.
		switch (Mathf.Max((int)m1.bounceCombine, (int)m2.bounceCombine))
		{
			case (int)PhysicMaterialCombine.Maximum: return Mathf.Max(m1.bounciness, m2.bounciness);
			case (int)PhysicMaterialCombine.Multiply: return m1.bounciness * m2.bounciness;
			case (int)PhysicMaterialCombine.Minimum: return Mathf.Min(m1.bounciness, m2.bounciness);
			case (int)PhysicMaterialCombine.Average:
			default: return (m1.bounciness + m2.bounciness) / 2;
		}
	}

	static PhysicMaterial defaultMaterial;

	public float energyThreshhold = 10;
	private static float energyMultiplier = 1.0f;
}
