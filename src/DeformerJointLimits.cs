/*
 * Serializable copy of Unity's JointLimits, with an implicit conversion that copies each field
 * into a JointLimits value.
 */
using System;
using UnityEngine;

[Serializable]
public struct DeformerJointLimits
{
	public float min;

	public float max;

	public float bounciness;

	public float bounceMinVelocity;

	public float contactDistance;

	public static implicit operator JointLimits(DeformerJointLimits l)
	{
		return new JointLimits
		{
			min = l.min,
			max = l.max,
			bounciness = l.bounciness,
			bounceMinVelocity = l.bounceMinVelocity,
			contactDistance = l.contactDistance
		};
	}
}
